/*
 * Tests the client's card operations against a simulated card. The constructor lays the card out
 * fresh before every test with one token holding TestPki.Alice's certificate, and Dispose calls
 * Finalize afterwards. Most tests run a feature twice. The first run uses Init and Login and then
 * the plain methods. After a Finalize, the second run uses the Service methods, which take
 * TestCard.Driver and the PIN on each call. Results come back through BRAMERO_ properties. Each
 * assert passes errorMessage as its failure text, so a failing call reports the client's own
 * reason.
 */
using System;
using System.IO;
using JalmeRo;
using LorleMex;
using Org.BouncyCastle.Pkcs;
using Xunit;

namespace LorleMex.Tests
{
    public class CardObjectTests : IDisposable
    {
        /// <summary>
        /// xUnit builds a new instance for each test method, so every test gets its own client and
        /// its own run of the constructor's card layout.
        /// </summary>
        private readonly AtxClient client = new AtxClient();

        public CardObjectTests()
        {
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice));
        }

        public void Dispose()
        {
            // Tests that already called Finalize partway through get a second call here.
            client.Finalize();
        }

        /// <summary>
        /// Init comes before Login, and both must return 0; the PIN defaults to the one the test
        /// card is laid out with.
        /// </summary>
        private void InitAndLogin(string pin = TestCard.Pin)
        {
            Assert.Equal(0, client.Init());
            Assert.Equal(0, client.Login(pin));
        }

        [Fact]
        public void EnvelopeToTheCardOpensOnTheCard()
        {
            InitAndLogin();
            Assert.True(client.EncodeByToken("card secret", "1"), client.errorMessage);
            // Opens the envelope that EncodeByToken left in BRAMERO_envEncodedData, using the same
            // PIN and the same "1" argument.
            Assert.True(client.DecodeByToken(client.BRAMERO_envEncodedData, TestCard.Pin, "1"), client.errorMessage);
            // PasswordTests.BigFive turns the decoded data into the string compared here.
            Assert.Equal("card secret", PasswordTests.BigFive(client.BRAMERO_envDecodedData));
            // Finalize comes before the service calls, so they must open the card themselves from
            // the driver path and the PIN they are given.
            client.Finalize();

            Assert.True(client.ServiceEncodeByToken(TestCard.Driver, TestCard.Pin, "service secret", 1), client.errorMessage);
            // The envelope comes back untyped, and the service decoder takes it as a string.
            Assert.True(client.ServiceDecodeByToken(TestCard.Driver, TestCard.Pin, (string)client.BRAMERO_envEncodedData, 1), client.errorMessage);
            Assert.Equal("service secret", PasswordTests.BigFive(client.BRAMERO_envDecodedData));
        }

        [Fact]
        public void FileEnvelopedToTheCardsCertificateOpensOnTheCard()
        {
            string input = Path.Combine(TestPki.Folder, "card-file.txt"), sealedFile = input + ".p7e", output = input + ".out";
            string cert = Path.Combine(TestPki.Folder, "alice.cer");
            File.WriteAllText(input, "card file content");
            File.WriteAllBytes(cert, TestPki.Alice.Der);
            Assert.True(client.EncodeFileByCert(input, cert, sealedFile), client.errorMessage);
            InitAndLogin();
            Assert.True(client.DecodeFileByToken(sealedFile, output, TestCard.Pin), client.errorMessage);
            Assert.Equal("card file content", File.ReadAllText(output));
            client.Finalize();

            File.Delete(output);
            Assert.True(client.ServiceDecodeFileByToken(TestCard.Driver, sealedFile, output, TestCard.Pin), client.errorMessage);
            Assert.Equal("card file content", File.ReadAllText(output));
        }

        [Fact]
        public void ImportedPfxIsFoundBySerialAndDeleted()
        {
            // The lookup key is the serial number in uppercase hex, as BigInteger.ToString(16)
            // gives it, with no leading zeros.
            string serial = TestPki.Bob.Cert.SerialNumber.ToString(16).ToUpperInvariant();
            InitAndLogin();
            // ImportPFXToToken reports success as an int 0, unlike the bool methods around it; the
            // label and id given here are the ones read back below.
            Assert.Equal(0, client.ImportPFXToToken(TestPki.Bob.PfxPath, "BobLabel", "07", TestPki.Password));
            string label = "", id = "";
            Assert.True(client.GetCertLabelID(serial, ref label, ref id), client.errorMessage);
            Assert.Equal("BobLabel", label);
            Assert.Equal("07", id);
            Assert.True(client.DelTokenObj("0", serial), client.errorMessage);
            // After deletion the lookup is still expected to return true, now with an empty label.
            label = id = "";
            Assert.True(client.GetCertLabelID(serial, ref label, ref id), client.errorMessage);
            Assert.Equal("", label);
            // A certificate imported without its key must also be found and removed by the same
            // serial through DelTokenObj("0", ...).
            Assert.True(client.ImportCert("BobCertOnly", "05", TestPki.Bob.Base64), client.errorMessage);
            Assert.True(client.DelTokenObj("0", serial), client.errorMessage);
            Assert.True(client.GetCertLabelID(serial, ref label, ref id), client.errorMessage);
            Assert.Equal("", label);
            client.Finalize();

            // The service import takes the PFX as base64 data, not as a file path.
            string pfx = Convert.ToBase64String(File.ReadAllBytes(TestPki.Bob.PfxPath));
            Assert.True(client.ServiceImportPFXDataToToken(TestCard.Driver, TestCard.Pin, pfx, TestPki.Password, "BobData", "08"), client.errorMessage);
            // With -1 as the second argument the result is an array of certificates, so the test
            // checks that the array contains Bob's certificate; CardTests gets a single string
            // when it passes 0.
            Assert.True(client.ServiceGetCertFromTokenWithoutPincode(TestCard.Driver, 0, -1, 1), client.errorMessage);
            Assert.Contains(TestPki.Bob.Base64, (object[])client.BRAMERO_certificates);
        }

        [Fact]
        public void GeneratedKeyGivesAVerifiableRequest()
        {
            InitAndLogin();
            // The key pair is created under id "09", and GenCSR names that same id so that the
            // request is signed with the new key.
            Assert.True(client.GenKeyPair("Generated", "09", 1, 1, 0, 1), client.errorMessage);
            string csr = "";
            Assert.True(client.GenCSR("CN=Generated,O=Lorle,C=TW", "", ref csr, "09"), client.errorMessage);
            // The request comes back as base64 DER. Verify checks its signature against the public
            // key inside the request, which shows that the card's new private key and public key
            // match.
            Pkcs10CertificationRequest request = new Pkcs10CertificationRequest(Convert.FromBase64String(csr));
            Assert.True(request.Verify());
            Assert.Equal("CN=Generated,O=Lorle,C=TW", request.GetCertificationRequestInfo().Subject.ToString());
            string publicKey = "";
            // Only success is checked here; the encoded public key is not inspected.
            Assert.True(client.EncodeRSAPublicKey(ref publicKey), client.errorMessage);
        }

        [Fact]
        public void ChangedPinReplacesTheOldOne()
        {
            // No Login is needed, because ChangePin receives the old PIN itself.
            Assert.Equal(0, client.Init());
            Assert.True(client.ChangePin(TestCard.Pin, "654321"), client.errorMessage);
            // Login returns 1 when the card rejects the PIN.
            Assert.Equal(1, client.Login(TestCard.Pin));
            Assert.Equal(0, client.Login("654321"));
        }

        [Fact]
        public void SecurityOfficerSetsANewUserPin()
        {
            Assert.Equal(0, client.Init());
            // The security officer's PIN sets a new user PIN without the old one.
            Assert.True(client.UnblockPin(TestCard.SoPin, "111111"), client.errorMessage);
            Assert.Equal(0, client.Login("111111"));
        }

        [Fact]
        public void UnblockKeyThatIsNoEnvelopeIsRefused()
        {
            Assert.Equal(0, client.Init());
            // Text that is not an envelope must be refused with a message. The card was laid out
            // anew by the constructor, so "111111" is not its PIN and Login gives 1.
            Assert.False(client.UnblockPin_client("not an unlock key"));
            Assert.NotEqual("", client.errorMessage);
            Assert.Equal(1, client.Login("111111"));
        }
    }
}
