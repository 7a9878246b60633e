// Stand-in for AtxPfx of the native crypto toolkit LORLEMEXLib: a PFX (PKCS#12) file, its
// certificate, signatures by its key, and its import to a token.
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;

namespace LORLEMEXLib
{
    public class AtxPfx
    {
        private byte[] pfx;

        public int RSASignAlg { get; set; } = 203;

        /// <summary>Reads the PFX file: 1 when it could be read, 0 otherwise.</summary>
        public int Init(string pfxPath)
        {
            try
            {
                pfx = File.ReadAllBytes(Variant.LocalPath(pfxPath));
                return 1;
            }
            catch (Exception)
            {
                pfx = null;
                return 0;
            }
        }

        /// <summary>The end-entity certificate of the PFX, DER.</summary>
        public object[] GetCertificates(string password)
        {
            AsymmetricKeyParameter key;
            X509Certificate cert;
            Crypto.ReadPfx(pfx, password, out key, out cert);
            return Variant.FromBytes(cert.GetEncoded());
        }

        /// <summary>PKCS#1 v1.5 signature over the data, hashed as RSASignAlg says.</summary>
        public object Sign(object data, string password)
        {
            AsymmetricKeyParameter key;
            X509Certificate cert;
            Crypto.ReadPfx(pfx, password, out key, out cert);
            ISigner signer = SignerUtilities.GetSigner(Crypto.HashName(RSASignAlg) + "withRSA");
            signer.Init(true, key);
            byte[] bytes = Variant.ToBytes(data);
            signer.BlockUpdate(bytes, 0, bytes.Length);
            return Variant.FromBytes(signer.GenerateSignature());
        }

        public void ImportToken(AtxToken token, string label, string id, string password)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void Final()
        {
            pfx = null;
        }
    }
}
