// Stand-in for AtxPassbased of the native crypto toolkit LORLEMEXLib: password-based encryption
// as CMS EnvelopedData with a password recipient (PBKDF2), through BouncyCastle. The output names
// its own content cipher and key derivation, so decryption needs only the password.
using System;
using System.Collections.Generic;
using Org.BouncyCastle.Cms;

namespace LORLEMEXLib
{
    public class AtxPassbased
    {
        /// <summary>Content ciphers by algorithm code; 7, the callers' default, is AES-256.</summary>
        internal static readonly Dictionary<int, string> Ciphers = new Dictionary<int, string>
        {
            { 1, CmsEnvelopedGenerator.DesEde3Cbc },
            { 2, CmsEnvelopedGenerator.RC2Cbc },
            { 5, CmsEnvelopedGenerator.Aes128Cbc },
            { 6, CmsEnvelopedGenerator.Aes192Cbc },
            { 7, CmsEnvelopedGenerator.Aes256Cbc },
        };

        private const int Iterations = 2048;

        public int AlgID { get; set; } = 7;

        internal static string CipherOf(int algId)
        {
            string oid;
            if (!Ciphers.TryGetValue(algId, out oid))
            {
                throw new ArgumentException("Unsupported algorithm " + algId);
            }
            return oid;
        }

        public object EncryptData(object data, string password)
        {
            byte[] salt = new byte[16];
            new Org.BouncyCastle.Security.SecureRandom().NextBytes(salt);
            CmsEnvelopedDataGenerator gen = new CmsEnvelopedDataGenerator();
            gen.AddPasswordRecipient(new Pkcs5Scheme2Utf8PbeKey(password.ToCharArray(), salt, Iterations), CmsEnvelopedGenerator.Aes256Cbc);
            CmsEnvelopedData env = gen.Generate(new CmsProcessableByteArray(Variant.ToBytes(data)), CipherOf(AlgID));
            return Variant.FromBytes(env.GetEncoded());
        }

        public object DecryptData(object envData, string password)
        {
            CmsEnvelopedData env = new CmsEnvelopedData(Variant.ToBytes(envData));
            foreach (RecipientInformation recipient in env.GetRecipientInfos().GetRecipients())
            {
                PasswordRecipientInformation pwri = recipient as PasswordRecipientInformation;
                if (pwri != null)
                {
                    return Variant.FromBytes(pwri.GetContent(new Pkcs5Scheme2Utf8PbeKey(password.ToCharArray(), pwri.KeyDerivationAlgorithm)));
                }
            }
            throw new CmsException("No password recipient");
        }
    }
}
