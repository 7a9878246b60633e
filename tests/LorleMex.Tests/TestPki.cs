/*
 * Builds a small RSA certificate hierarchy with Bouncy Castle once per test run. Static fields
 * create two self-signed roots and two end-entity certificates signed by the first root. Each one
 * is saved with its key as a PFX in a fresh temporary folder, all under one shared password.
 * Bytes, Hex and Boxed convert between the byte forms the client returns and the forms the tests
 * compare.
 */
using System;
using System.IO;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Generators;
using Org.BouncyCastle.Crypto.Operators;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace LorleMex.Tests
{
    /// <summary>Certificates and PFX files made once for the tests: two roots and two users of the first.</summary>
    public static class TestPki
    {
        public const string Password = "1234";
        /// <summary>
        /// A new folder name on every run, so runs don't share files.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "lorlemex-tests-" + Guid.NewGuid().ToString("N"));
        /// <summary>
        /// Static initializers run in text order. Folder is set before Make writes into it, and
        /// Root exists before Alice and Bob are signed with it; reordering these lines breaks that.
        /// </summary>
        public static readonly Issued Root = Make("Test Root CA", null, true);
        public static readonly Issued OtherRoot = Make("Other Root CA", null, true);
        public static readonly Issued Alice = Make("Alice", Root, false);
        public static readonly Issued Bob = Make("Bob", Root, false);

        public class Issued
        {
            public AsymmetricCipherKeyPair Keys;
            public X509Certificate Cert;
            public string PfxPath;
            /// <summary>
            /// The certificate is encoded afresh on each read.
            /// </summary>
            public byte[] Der { get { return Cert.GetEncoded(); } }
            public string Base64 { get { return Convert.ToBase64String(Der); } }
        }

        private static Issued Make(string name, Issued issuer, bool ca)
        {
            RsaKeyPairGenerator generator = new RsaKeyPairGenerator();
            generator.Init(new KeyGenerationParameters(new SecureRandom(), 2048));
            Issued issued = new Issued { Keys = generator.GenerateKeyPair() };
            X509V3CertificateGenerator cert = new X509V3CertificateGenerator();
            X509Name subject = new X509Name("C=TW,O=Lorle,CN=" + name);
            // The serial is a 64-bit probable prime drawn from System.Random.
            cert.SetSerialNumber(BigInteger.ProbablePrime(64, new Random()));
            cert.SetSubjectDN(subject);
            // A root is its own issuer, and below it signs with its own key.
            cert.SetIssuerDN(issuer == null ? subject : issuer.Cert.SubjectDN);
            // Valid from a day back, so it is valid at once, until a year ahead.
            cert.SetNotBefore(DateTime.UtcNow.AddDays(-1));
            cert.SetNotAfter(DateTime.UtcNow.AddYears(1));
            cert.SetPublicKey(issued.Keys.Public);
            // Basic constraints are marked critical, and only the roots are CAs.
            cert.AddExtension(X509Extensions.BasicConstraints, true, new BasicConstraints(ca));
            if (!ca)
            {
                cert.AddExtension(X509Extensions.SubjectDirectoryAttributes, false, new DerSequence(
                    new AttributeX509(new DerObjectIdentifier("2.16.886.1.100.2.101"), new DerSet(new DerUtf8String("20873360"))),
                    new AttributeX509(new DerObjectIdentifier("2.16.886.1.100.2.51"), new DerSet(new DerUtf8String("1234")))));
            }
            issued.Cert = cert.Generate(new Asn1SignatureFactory("SHA256WITHRSA", (issuer ?? issued).Keys.Private));
            Directory.CreateDirectory(Folder);
            // Spaces are dropped from the name, so "Test Root CA" gives TestRootCA.pfx.
            issued.PfxPath = Path.Combine(Folder, name.Replace(" ", "") + ".pfx");
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            // The alias is the name, and the chain holds only the certificate itself, not its
            // issuer.
            store.SetKeyEntry(name, new AsymmetricKeyEntry(issued.Keys.Private), new[] { new X509CertificateEntry(issued.Cert) });
            using (FileStream file = File.Create(issued.PfxPath))
            {
                store.Save(file, Password.ToCharArray(), new SecureRandom());
            }
            return issued;
        }

        public static byte[] Bytes(object boxed)
        {
            // Takes a byte array as it is, or an array of boxed bytes. Any other element type
            // fails when it is unboxed.
            return boxed as byte[] ?? Array.ConvertAll((object[])boxed, b => (byte)b);
        }

        public static byte[] Hex(string hex)
        {
            // Two hex digits make one byte, so "0A1B" gives 0x0A, 0x1B. An odd last digit is
            // dropped.
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            return bytes;
        }

        public static object[] Boxed(byte[] bytes)
        {
            return Array.ConvertAll(bytes, b => (object)b);
        }
    }
}
