/*
 * Tests signing, PKCS#7, certificate reads, selection dialogs and card-removal protection on a
 * simulated card. There is no constructor; each test lays out its own tokens, sometimes two tokens
 * or two certificates, to reach the selection paths. Dialog tests register a handler with
 * Dialogs.Answer before the call that opens the form. The handler then picks an entry and clicks
 * OK while that call is still running. Verifies checks the raw signatures the card returns, and
 * the assert on each call's result code or errorMessage shows which path was taken.
 */
using System;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using JalmeRo;
using LorleMex;
using Org.BouncyCastle.Security;
using Xunit;

namespace LorleMex.Tests
{
    public class CardTests : IDisposable
    {
        private readonly AtxClient client = new AtxClient();

        public void Dispose()
        {
            client.Finalize();
        }

        /// <summary>
        /// Checks a raw PKCS#1 v1.5 signature, made with SHA-1 and RSA, against the public key in
        /// the signer's certificate. It returns false, rather than throwing, when the signature is
        /// not over these bytes; it is internal so that other test classes can use it.
        /// </summary>
        internal static bool Verifies(TestPki.Issued signer, byte[] signature, byte[] data)
        {
            var verifier = SignerUtilities.GetSigner("SHA-1withRSA");
            verifier.Init(false, signer.Cert.GetPublicKey());
            verifier.BlockUpdate(data, 0, data.Length);
            return verifier.VerifySignature(signature);
        }

        /// <summary>
        /// Lays out a card with a single token and certificate, so Init finds it without opening a
        /// selector.
        /// </summary>
        private void InitAliceCard()
        {
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice));
            Assert.Equal(0, client.Init());
        }

        [Fact]
        public void InitThenSignDataWithTheCardsKey()
        {
            InitAliceCard();
            object signature = null;
            // The signature comes back through the ref object as a base64 string.
            Assert.Equal(0, client.SignData("card text", ref signature, TestCard.Pin, "1"));
            Assert.True(Verifies(TestPki.Alice, Convert.FromBase64String((string)signature), Encoding.ASCII.GetBytes("card text")));
            // After signing, BRAMERO_certificates holds the signing certificate, which
            // TestPki.Bytes turns back into DER.
            Assert.Equal(TestPki.Alice.Der, TestPki.Bytes(client.BRAMERO_certificates));

            // SignDigest receives the 20-byte SHA-1 of "digest text". Verifying it against the
            // text itself shows that the card wraps the digest exactly as SignData would sign the
            // text.
            byte[] digest = DigestUtilities.CalculateDigest("SHA-1", Encoding.ASCII.GetBytes("digest text"));
            Assert.Equal(0, client.SignDigest(digest, ref signature, TestCard.Pin, "1"));
            Assert.True(Verifies(TestPki.Alice, Convert.FromBase64String((string)signature), Encoding.ASCII.GetBytes("digest text")));

            string file = Path.Combine(TestPki.Folder, "to-sign.txt");
            File.WriteAllText(file, "file text");
            // SignFile signs the file's bytes, so the signature verifies against "file text".
            Assert.Equal(0, client.SignFile(file, ref signature, TestCard.Pin, "1"));
            Assert.True(Verifies(TestPki.Alice, Convert.FromBase64String((string)signature), Encoding.ASCII.GetBytes("file text")));
        }

        [Fact]
        public void CardP7VerifiesAndJoinsAPfxSignedP7()
        {
            InitAliceCard();
            string p7 = "";
            Assert.Equal(0, client.EncodeP7SignedData("card p7", "", ref p7, TestCard.Pin));
            // Passing true with TestPki.Root's certificate also checks that the signer chains to
            // that root.
            Assert.True(client.VerifyP7(p7, true, TestPki.Root.Base64, "0"), client.errorMessage);

            // The PFX-signed PKCS#7 over "both" is left in BRAMERO_p7SignedData. AddP7SignedData
            // adds the card's signature to it, so the decoded result carries 2 certificates and
            // must still verify.
            Assert.True(client.EncodeP7SignedDataByPFX(TestPki.Bob.PfxPath, TestPki.Password, "both"), client.errorMessage);
            string joined = "";
            Assert.Equal(0, client.AddP7SignedData((string)client.BRAMERO_p7SignedData, ref joined, TestCard.Pin));
            Assert.True(client.DecodeP7(joined, "0"), client.errorMessage);
            Assert.Equal(2, ((object[])client.BRAMERO_certificates).Length);
            Assert.True(client.VerifyP7(joined, false, "", "0"), client.errorMessage);
        }

        [Fact]
        public void CardCertificatesAndSerialReadBack()
        {
            InitAliceCard();
            // Passing -1 gives an array, which must hold exactly Alice's certificate.
            Assert.True(client.GetCertFromToken("0", -1, "1"), client.errorMessage);
            Assert.Equal(new object[] { TestPki.Alice.Base64 }, (object[])client.BRAMERO_certificates);
            // With a PIN and index 0 the result is a single base64 string, not an array.
            Assert.True(client.GetUserCertFromToken(TestCard.Pin, "1", 0, "1"), client.errorMessage);
            Assert.Equal(TestPki.Alice.Base64, client.BRAMERO_certificates);
            object hex = null;
            // The result lands in BRAMERO_certificates as lowercase hex of the DER, not in the ref
            // argument; for example, the bytes 0x30 0x82 become "3082".
            Assert.Equal(0, client.GetSignCertificate(0, ref hex));
            Assert.Equal(BitConverter.ToString(TestPki.Alice.Der).Replace("-", "").ToLower(), client.BRAMERO_certificates);

            string serial = "";
            // The card serial is 16 characters long and matches GetCardID.
            Assert.True(client.GetTokenInfo("serialNumber", ref serial), client.errorMessage);
            Assert.Equal(16, serial.Length);
            Assert.Equal(serial, client.GetCardID());
        }

        [Fact]
        public void ServiceModeSignsWithTheDriversPath()
        {
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice));
            // No Init is called here; the service call opens the card itself. It leaves the
            // signature as bytes in BRAMERO_binSignature rather than as base64.
            Assert.True(client.ServiceSignData(TestCard.Driver, "service text", TestCard.Pin), client.errorMessage);
            Assert.True(Verifies(TestPki.Alice, client.BRAMERO_binSignature, Encoding.ASCII.GetBytes("service text")));
            Assert.True(client.ServiceEncodeP7SignedData(TestCard.Driver, "ticket", TestCard.Pin), client.errorMessage);
            // Adds a second card signature to the service PKCS#7, which must verify without a root
            // check.
            Assert.True(client.ServiceAddP7SignedData(TestCard.Driver, TestCard.Pin, (string)client.BRAMERO_p7SignedData), client.errorMessage);
            Assert.True(client.VerifyP7(client.BRAMERO_p7SignedData, false, "", "0"), client.errorMessage);

            // With and without a PIN, index 0 gives the same single certificate.
            Assert.True(client.ServiceGetCertFromToken(TestCard.Driver, TestCard.Pin, 0, 0, 1), client.errorMessage);
            Assert.Equal(TestPki.Alice.Base64, client.BRAMERO_certificates);
            Assert.True(client.ServiceGetCertFromTokenWithoutPincode(TestCard.Driver, 0, 0, 1), client.errorMessage);
            Assert.Equal(TestPki.Alice.Base64, client.BRAMERO_certificates);
            Assert.True(client.ServiceGetSlotInfo(TestCard.Driver), client.errorMessage);
            Assert.True(client.ServiceGetHandleInfo(TestCard.Driver), client.errorMessage);
            Assert.Equal(16, client.ServiceGetCardID(TestCard.Driver).Length);
        }

        [Fact]
        public void WrongPinAndMissingInitAreReported()
        {
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice));
            object signature = null;
            // Without Init, SignData returns 1 with ERROR_CARD_NO_INITIALIZE. The service path
            // opens the card itself, so it gets as far as rejecting the wrong PIN.
            Assert.Equal(1, client.SignData("text", ref signature, TestCard.Pin));
            Assert.Equal(MessageResource.ERROR_CARD_NO_INITIALIZE, client.errorMessage);

            Assert.False(client.ServiceSignData(TestCard.Driver, "text", "000000"));
            Assert.Equal(MessageResource.ERROR_PINCODE, client.errorMessage);
        }

        [Fact]
        public void TwoSigningCertificatesAskTheCertSelector()
        {
            // Both entries share the token name, and the second carries Bob's certificate under id
            // "02". This gives one card two signing certificates, so SignData must ask which one
            // to use.
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice), TestCard.Token("Alice", TestPki.Bob, "02"));
            Assert.Equal(0, client.Init());
            bool openAfterEnter = false;
            Dialogs.Answer("CertSelector", form =>
            {
                ListBox certs = Dialogs.Find<ListBox>(form);
                // Enter with no certificate selected, as the list box raises it (SendKeys reaches no
                // window under Xvfb), leaves the dialog open for the choice.
                typeof(Control).GetMethod("OnKeyDown", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(certs, new object[] { new KeyEventArgs(Keys.Enter) });
                openAfterEnter = form.Visible;
                // The entry is chosen by its text containing "Bob"; if no entry matched, FindIndex
                // would give -1 and leave nothing selected.
                certs.SelectedIndex = certs.Items.Cast<object>().ToList().FindIndex(c => c.ToString().Contains("Bob"));
                Dialogs.Find<Button>(form, "OK").PerformClick();
            });
            object signature = null;
            Assert.Equal(0, client.SignData("chosen", ref signature, TestCard.Pin, "1"));
            Assert.True(openAfterEnter);
            // Verifying with Bob's key shows that the certificate picked in the dialog is the one
            // that signed.
            Assert.True(Verifies(TestPki.Bob, Convert.FromBase64String((string)signature), Encoding.ASCII.GetBytes("chosen")));
        }

        [Fact]
        public void TwoTokensAskTheSlotSelector()
        {
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice), TestCard.Token("Bob", TestPki.Bob));
            // Registered before Init, which is where the SlotSelector opens; its items are
            // SlotInfo objects, and the handler picks the one whose first certificate names Bob.
            Dialogs.Answer("SlotSelector", form =>
            {
                ComboBox slots = Dialogs.Find<ComboBox>(form);
                slots.SelectedItem = slots.Items.Cast<JalmeRo.model.SlotInfo>().First(slot => slot.CertList[0].Subject.Contains("CN=Bob"));
                Dialogs.Find<Button>(form, "OK").PerformClick();
            });
            Assert.Equal(0, client.Init());
            Assert.True(client.GetCertFromToken("0", -1, "1"), client.errorMessage);
            // After the choice, only the chosen token's certificate is read.
            Assert.Equal(new object[] { TestPki.Bob.Base64 }, (object[])client.BRAMERO_certificates);
        }

        [Fact]
        public void TwoTokensInServiceModeTakeTheSlotThePageSets()
        {
            TestCard.LayOut(TestCard.Token("Alice", TestPki.Alice), TestCard.Token("Bob", TestPki.Bob));
            // Service mode shows no selector: with two tokens it fails with ERROR_MULTI_SLOT until
            // the page sets BRAMERO_tokenSlot.
            Assert.False(client.ServiceSignData(TestCard.Driver, "text", TestCard.Pin));
            Assert.Equal(MessageResource.ERROR_MULTI_SLOT, client.errorMessage);
            client.BRAMERO_tokenSlot = 1;
            Assert.True(client.ServiceSignData(TestCard.Driver, "text", TestCard.Pin), client.errorMessage);
            // The test does not fix which token is slot 1, so it finds the signer by comparing the
            // returned certificate with Alice's DER.
            TestPki.Issued signer = TestPki.Bytes(client.BRAMERO_certificates).SequenceEqual(TestPki.Alice.Der) ? TestPki.Alice : TestPki.Bob;
            Assert.True(Verifies(signer, client.BRAMERO_binSignature, Encoding.ASCII.GetBytes("text")));
        }

        /// <summary>
        /// Win32 calls used to watch the window that Protect shows and hides.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern bool IsWindowVisible(IntPtr window);

        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();

        [Fact]
        public void ProtectHidesTheWindowWhileTheCardIsOut()
        {
            InitAliceCard();
            string reader = File.ReadAllText(Path.Combine(TestCard.Folder, "readers.txt")).Trim();
            bool protectResult = false;
            Thread protect = new Thread(() => protectResult = client.Protect("0"));
            protect.Start();
            IntPtr window = GetFocus();
            // The one-second wait gives Protect time to show its window before it is checked.
            Thread.Sleep(1000);
            Assert.True(IsWindowVisible(window));

            // Rewrites the reader list so the card appears to be out; the window must then hide
            // within 10 seconds, and show again once the saved list is restored.
            ReaderTests.Readers("Alice Reader||");
            Assert.True(SpinWait.SpinUntil(() => !IsWindowVisible(window), 10000));
            ReaderTests.Readers(reader);
            Assert.True(SpinWait.SpinUntil(() => IsWindowVisible(window), 10000));

            // Ends protection; the thread must finish within 10 seconds and Protect must have
            // returned true.
            client.DisableProtect();
            Assert.True(protect.Join(10000));
            Assert.True(protectResult, client.errorMessage);
        }
    }
}
