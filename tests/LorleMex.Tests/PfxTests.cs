/*
 * Checks that AtxClient signs, envelopes and reads certificates from PFX files and from PFX data
 * given as Base64, using the files TestPki makes. Plain signatures are checked separately with
 * Bouncy Castle against the certificate of TestPki.Alice. PKCS#7 data is decoded and verified by
 * the client itself. The last two tests cover where the password comes from when it is empty: a
 * kept password, or the PincodeForm answered through Dialogs.
 */
using System;
using System.IO;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using LorleMex;
using Org.BouncyCastle.Security;
using Xunit;

namespace LorleMex.Tests
{
    public class PfxTests
    {
        /// <summary>
        /// Checks an RSA signature over the ASCII bytes of data against TestPki.Alice's public key
        /// only, so it fits only her signatures. The default hash makes the algorithm name
        /// "SHA-1withRSA".
        /// </summary>
        private static bool Verifies(byte[] signature, string data, string hash = "SHA-1")
        {
            var verifier = SignerUtilities.GetSigner(hash + "withRSA");
            verifier.Init(false, TestPki.Alice.Cert.GetPublicKey());
            byte[] bytes = Encoding.ASCII.GetBytes(data);
            verifier.BlockUpdate(bytes, 0, bytes.Length);
            return verifier.VerifySignature(signature);
        }

        [Fact]
        public void SignDataByPfxGivesASignatureTheCertificateVerifies()
        {
            AtxClient client = new AtxClient();
            // With "1", the signature comes back as a Base64 string and the certificate as DER
            // bytes.
            Assert.True(client.SignDataByPFX("ticket", TestPki.Alice.PfxPath, TestPki.Password, "1"), client.errorMessage);
            Assert.True(Verifies(Convert.FromBase64String((string)client.BRAMERO_signature), "ticket"));
            Assert.Equal(TestPki.Alice.Der, (byte[])client.BRAMERO_certificates);

            string pfx = Convert.ToBase64String(File.ReadAllBytes(TestPki.Alice.PfxPath));
            // The service call takes the whole PFX as Base64 and gives the signature as binary in
            // BRAMERO_binSignature.
            Assert.True(client.ServiceSignDataByPFXData(pfx, TestPki.Password, "service ticket"), client.errorMessage);
            Assert.True(Verifies(client.BRAMERO_binSignature, "service ticket"));
        }

        [Fact]
        public void WrongPfxPasswordFails()
        {
            AtxClient client = new AtxClient();
            // A wrong PFX password fails with a message that contains "wrong password".
            Assert.False(client.ServiceSignDataByPFX(TestPki.Alice.PfxPath, "wrong", "ticket"));
            Assert.Contains("wrong password", client.errorMessage);
        }

        [Fact]
        public void P7SignedByPfxTakesASecondSigner()
        {
            AtxClient client = new AtxClient();
            Assert.True(client.EncodeP7SignedDataByPFX(TestPki.Alice.PfxPath, TestPki.Password, "two signers"), client.errorMessage);
            string newP7 = "";
            // The second signer's signature is added to the data the first signed, and the
            // combined result comes back through newP7.
            Assert.True(client.AddP7SignedDataByPFX(TestPki.Bob.PfxPath, TestPki.Password, (string)client.BRAMERO_p7SignedData, ref newP7), client.errorMessage);
            Assert.True(client.DecodeP7(newP7, "0"), client.errorMessage);
            Assert.Equal("two signers", client.BRAMERO_contentToWideChar);
            // Two signers give two certificates.
            Assert.Equal(2, ((object[])client.BRAMERO_certificates).Length);
            Assert.True(client.VerifyP7(newP7, false, "", "0"), client.errorMessage);
            // Verified once without a trust anchor and once with the root given as Base64. Both
            // signers are issued by that root.
            Assert.True(client.VerifyP7(newP7, true, TestPki.Root.Base64, "0"), client.errorMessage);

            // The service variants repeat the two-signer case with the signers in the other order
            // and with flag 1.
            Assert.True(client.ServiceEncodeP7SignedDataByPFX(TestPki.Bob.PfxPath, TestPki.Password, "service", 1), client.errorMessage);
            Assert.True(client.ServiceAddP7SignedDataByPfx(TestPki.Alice.PfxPath, TestPki.Password, (string)client.BRAMERO_p7SignedData, 1, 1), client.errorMessage);
            Assert.True(client.DecodeP7(client.BRAMERO_p7SignedData, "1"), client.errorMessage);
            Assert.Equal(2, ((object[])client.BRAMERO_certificates).Length);
            Assert.True(client.VerifyP7(client.BRAMERO_p7SignedData, false, "", "1"), client.errorMessage);
        }

        [Fact]
        public void EnvelopeByPfxOpensWithThePfx()
        {
            AtxClient client = new AtxClient();
            Assert.True(client.GetCertFromPFX(TestPki.Alice.PfxPath, TestPki.Password, "1"), client.errorMessage);
            Assert.Equal(TestPki.Alice.Base64, client.BRAMERO_certificates);
            // The text is enveloped for TestPki.Alice's certificate. Her PFX opens it, and
            // TestPki.Bob's PFX fails to.
            Assert.True(client.EncodeByPfx("enveloped text", TestPki.Alice.PfxPath, TestPki.Password, "1"), client.errorMessage);
            Assert.True(client.DecodeByPfx(client.BRAMERO_envEncodedData, TestPki.Alice.PfxPath, TestPki.Password, "1"), client.errorMessage);
            // As in PasswordTests, the decoded data is hex of the Big5 bytes.
            Assert.Equal("enveloped text", PasswordTests.BigFive(client.BRAMERO_envDecodedData));
            Assert.False(client.DecodeByPfx(client.BRAMERO_envEncodedData, TestPki.Bob.PfxPath, TestPki.Password, "1"));

            AtxClient byData = new AtxClient();
            string pfx = Convert.ToBase64String(File.ReadAllBytes(TestPki.Alice.PfxPath));
            // A second client opens the same envelope from Base64 PFX data, without any state from
            // the first client.
            Assert.True(byData.DecodeByPFXData(client.BRAMERO_envEncodedData, pfx, TestPki.Password, "1"), byData.errorMessage);
            Assert.Equal("enveloped text", PasswordTests.BigFive(byData.BRAMERO_envDecodedData));
            Assert.True(byData.GetCertFromPFXData(pfx, TestPki.Password, "1"), byData.errorMessage);
            Assert.Equal(TestPki.Alice.Base64, byData.BRAMERO_certificates);
        }

        [Fact]
        public void KeptPinServesTheNextPfxJob()
        {
            AtxClient client = new AtxClient();
            try
            {
                // Keeping is switched on, but nothing is kept until a job has taken a password, so
                // isPasswordKeep reads 0 and then 1.
                client.KeepPassword(5);
                Assert.Equal(0, client.isPasswordKeep());
                Assert.True(client.SignDataByPFX("first", TestPki.Alice.PfxPath, TestPki.Password), client.errorMessage);
                Assert.Equal(1, client.isPasswordKeep());
                // The empty password is filled from the kept one.
                Assert.True(client.SignDataByPFX("second", TestPki.Alice.PfxPath, "", "1"), client.errorMessage);
                Assert.True(Verifies(Convert.FromBase64String((string)client.BRAMERO_signature), "second"));
            }
            finally
            {
                // In finally, keeping is switched off even when an assertion throws, and
                // afterwards isPasswordKeep reads 0 again.
                client.KeepPassword(0);
            }
            Assert.Equal(0, client.isPasswordKeep());
        }

        [Fact]
        public void EmptyPfxPasswordAsksThePincodeForm()
        {
            AtxClient client = new AtxClient();
            // Registered before the signing call, which blocks while the form is open. The answer
            // types the password into the form's first TextBox and clicks the button whose text is
            // OK.
            Dialogs.Answer("PincodeForm", form =>
            {
                Dialogs.Find<TextBox>(form).Text = TestPki.Password;
                Dialogs.Find<Button>(form, "OK").PerformClick();
            });
            Assert.True(client.SignDataByPFX("typed", TestPki.Alice.PfxPath, "", "1"), client.errorMessage);
            Assert.True(Verifies(Convert.FromBase64String((string)client.BRAMERO_signature), "typed"));
        }
    }
}
