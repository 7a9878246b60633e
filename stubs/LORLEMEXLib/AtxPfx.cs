// Stand-in for AtxPfx of the native crypto toolkit LORLEMEXLib: a PFX (PKCS#12) file, its
// certificate, signatures by its key, and its import to a token.
using System;
using System.Collections.Generic;
using System.IO;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Crypto.Parameters;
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
                pfx = File.ReadAllBytes(pfxPath);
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

        /// <summary>Writes the PFX's private key, public key and certificate to the token under the label and ID.</summary>
        public void ImportToken(AtxToken token, string label, string id, string password)
        {
            AsymmetricKeyParameter key;
            X509Certificate cert;
            Crypto.ReadPfx(pfx, password, out key, out cert);
            RsaPrivateCrtKeyParameters rsa = (RsaPrivateCrtKeyParameters)key;
            byte[] keyId = Variant.ToBytes(id);
            var factory = token.Session.Factories.ObjectAttributeFactory;
            List<IObjectAttribute> privateKey = new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_CLASS, CKO.CKO_PRIVATE_KEY), factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
                factory.Create(CKA.CKA_TOKEN, true), factory.Create(CKA.CKA_PRIVATE, true), factory.Create(CKA.CKA_SENSITIVE, true),
                factory.Create(CKA.CKA_LABEL, label), factory.Create(CKA.CKA_ID, keyId),
                factory.Create(CKA.CKA_SIGN, true), factory.Create(CKA.CKA_DECRYPT, true),
                factory.Create(CKA.CKA_MODULUS, rsa.Modulus.ToByteArrayUnsigned()),
                factory.Create(CKA.CKA_PUBLIC_EXPONENT, rsa.PublicExponent.ToByteArrayUnsigned()),
                factory.Create(CKA.CKA_PRIVATE_EXPONENT, rsa.Exponent.ToByteArrayUnsigned()),
                factory.Create(CKA.CKA_PRIME_1, rsa.P.ToByteArrayUnsigned()), factory.Create(CKA.CKA_PRIME_2, rsa.Q.ToByteArrayUnsigned()),
                factory.Create(CKA.CKA_EXPONENT_1, rsa.DP.ToByteArrayUnsigned()), factory.Create(CKA.CKA_EXPONENT_2, rsa.DQ.ToByteArrayUnsigned()),
                factory.Create(CKA.CKA_COEFFICIENT, rsa.QInv.ToByteArrayUnsigned())
            };
            List<IObjectAttribute> publicKey = new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_CLASS, CKO.CKO_PUBLIC_KEY), factory.Create(CKA.CKA_KEY_TYPE, CKK.CKK_RSA),
                factory.Create(CKA.CKA_TOKEN, true), factory.Create(CKA.CKA_LABEL, label), factory.Create(CKA.CKA_ID, keyId),
                factory.Create(CKA.CKA_VERIFY, true), factory.Create(CKA.CKA_ENCRYPT, true),
                factory.Create(CKA.CKA_MODULUS, rsa.Modulus.ToByteArrayUnsigned()),
                factory.Create(CKA.CKA_PUBLIC_EXPONENT, rsa.PublicExponent.ToByteArrayUnsigned())
            };
            AtxToken.Call("C_CreateObject", () => token.Session.CreateObject(privateKey));
            AtxToken.Call("C_CreateObject", () => token.Session.CreateObject(publicKey));
            AtxTokenFuncs.CreateCertificate(token.Session, label, keyId, cert);
        }

        public void Final()
        {
            pfx = null;
        }
    }
}
