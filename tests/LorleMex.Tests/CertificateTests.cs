/*
 * Tests certificate decoding, PKCS#7 building and checking, and enveloping to certificates, all
 * without a card. Each test makes its own client and uses TestPki's keys, certificates and PFX
 * files. Sign produces a raw signature with Alice's private key, which EncodeP7 then wraps
 * together with her certificate. Values are passed in and out through object arrays boxed by
 * TestPki.Boxed, and the client's BRAMERO_ properties carry each result on to the next call.
 */
using System;
using System.IO;
using LorleMex;
using Org.BouncyCastle.Security;
using Xunit;

namespace LorleMex.Tests
{
    public class CertificateTests
    {
        [Fact]
        public void DecodeCertificateGivesItsFields()
        {
            AtxClient client = new AtxClient();
            // After a successful decode, the getters below read fields of the decoded certificate;
            // dates use the "yyyy/MM/dd HH:mm:ss" format.
            Assert.Equal(0, client.DecodeCertificate(TestPki.Alice.Base64, "1"));
            Assert.Equal("Alice", client.GetCertSubjectCN());
            Assert.Equal("C=TW,O=Lorle,CN=Alice", client.GetCertSubjectName());
            Assert.Equal(TestPki.Alice.Cert.SerialNumber.ToString(16).ToUpperInvariant(), client.GetCertSubjectSN());
            Assert.Equal("C=TW,O=Lorle,CN=Test Root CA", client.GetCertIssuerName());
            // GetCertSubjectO is expected to return the same value as GetGCAOrganizationID, not
            // the O value in the subject name above.
            Assert.Equal("20873360", client.GetCertSubjectO());
            Assert.Equal("20873360", client.GetGCAOrganizationID());
            Assert.Equal("1234", client.GetGCAOID());
            Assert.Equal(TestPki.Alice.Cert.NotBefore.ToString("yyyy/MM/dd HH:mm:ss"), client.GetCertBeginDate());
            Assert.Equal(TestPki.Alice.Cert.NotAfter.ToString("yyyy/MM/dd HH:mm:ss"), client.GetCertEndDate());

            // DER bytes are accepted as well as base64. The root has no organization ID, so the
            // getter gives "". Text that is no certificate returns 1.
            Assert.Equal(0, client.DecodeCertificate(TestPki.Root.Der, "2"));
            Assert.Equal("", client.GetGCAOrganizationID());
            Assert.Equal(1, client.DecodeCertificate("not a certificate", "0"));
        }

        [Fact]
        public void GetCertificateAtReadsTheDecodedList()
        {
            AtxClient client = new AtxClient();
            Assert.True(client.EncodeP7(
                "content", Sign("content"), TestPki.Boxed(TestPki.Alice.Der)), client.errorMessage);
            Assert.True(client.DecodeP7(client.BRAMERO_p7SignedData), client.errorMessage);
            // Entries come back as lowercase hex of the DER, and an index past the end gives null
            // rather than an error.
            Assert.Equal(BitConverter.ToString(TestPki.Alice.Der).Replace("-", "").ToLower(), client.GetCertificateAt(0));
            Assert.Null(client.GetCertificateAt(1));
        }

        /// <summary>
        /// Makes a raw SHA-1 with RSA signature of the ASCII text with Alice's private key, boxed
        /// the way EncodeP7 takes it.
        /// </summary>
        private static object[] Sign(string content)
        {
            var signer = SignerUtilities.GetSigner("SHA-1withRSA");
            signer.Init(true, TestPki.Alice.Keys.Private);
            byte[] bytes = System.Text.Encoding.ASCII.GetBytes(content);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return TestPki.Boxed(signer.GenerateSignature());
        }

        [Fact]
        public void P7FromASignatureVerifiesAndNamesItsRoot()
        {
            AtxClient client = new AtxClient();
            object[] cert = TestPki.Boxed(TestPki.Alice.Der);
            Assert.True(client.EncodeP7("content", Sign("content"), cert, "1"), client.errorMessage);
            string p7 = (string)client.BRAMERO_p7SignedData;
            Assert.True(client.VerifyP7(p7, false, "", "1"), client.errorMessage);
            Assert.True(client.VerifyP7(p7, true, TestPki.Root.Base64, "1"), client.errorMessage);
            // A root that did not issue Alice's certificate makes the chain check fail.
            Assert.False(client.VerifyP7(p7, true, TestPki.OtherRoot.Base64, "1"));

            // A signature over "content" is packed with the content "changed". EncodeP7 still
            // succeeds, but verification must then fail.
            Assert.True(client.EncodeP7("changed", Sign("content"), cert, "1"), client.errorMessage);
            client.errorMessage = "";
            Assert.False(client.VerifyP7(client.BRAMERO_p7SignedData, false, "", "1"));
            Assert.NotEqual("", client.errorMessage);
        }

        [Fact]
        public void EnvelopesToCertificatesOpenWithEachPfx()
        {
            AtxClient client = new AtxClient();
            // Recipients are given as base64 certificates separated by ';', and the envelope must
            // open with either one's PFX.
            string certs = TestPki.Alice.Base64 + ";" + TestPki.Bob.Base64;
            Assert.True(client.EncodeByCert("to both", certs, "1", 1), client.errorMessage);
            object envelope = client.BRAMERO_envEncodedData;
            Assert.True(client.DecodeByPfx(envelope, TestPki.Alice.PfxPath, TestPki.Password, "1"), client.errorMessage);
            Assert.Equal("to both", PasswordTests.BigFive(client.BRAMERO_envDecodedData));
            Assert.True(client.DecodeByPfx(envelope, TestPki.Bob.PfxPath, TestPki.Password, "1"), client.errorMessage);

            string input = Path.Combine(TestPki.Folder, "plain.txt"), output = Path.Combine(TestPki.Folder, "plain.p7e");
            string certFile = Path.Combine(TestPki.Folder, "bob.cer"), aliceFile = Path.Combine(TestPki.Folder, "alice.cer");
            File.WriteAllText(input, "file content");
            File.WriteAllBytes(certFile, TestPki.Bob.Der);
            File.WriteAllBytes(aliceFile, TestPki.Alice.Der);
            Assert.True(client.EncodeFileByCert(input, aliceFile + ";" + certFile, output), client.errorMessage);
            // The sealed file is read back and boxed so the byte-array form of DecodeByPfx can
            // open it; only the last decode's text is checked.
            Assert.True(client.DecodeByPfx(TestPki.Boxed(File.ReadAllBytes(output)), TestPki.Alice.PfxPath, TestPki.Password), client.errorMessage);
            Assert.True(client.DecodeByPfx(TestPki.Boxed(File.ReadAllBytes(output)), TestPki.Bob.PfxPath, TestPki.Password), client.errorMessage);
            Assert.Equal("file content", PasswordTests.BigFive(client.BRAMERO_envDecodedData));

            // A list that fails on a missing file leaves no recipient behind for the next file.
            Assert.False(client.EncodeFileByCert(input, aliceFile + ";" + Path.Combine(TestPki.Folder, "none.cer"), output));
            // After the failed list, sealing to Bob alone must give a file that Alice's PFX cannot
            // open.
            Assert.True(client.EncodeFileByCert(input, certFile, output), client.errorMessage);
            Assert.False(client.DecodeByPfx(TestPki.Boxed(File.ReadAllBytes(output)), TestPki.Alice.PfxPath, TestPki.Password));
        }
    }
}
