// Stand-in for AtxCmsEnvelopedData of the native crypto toolkit LORLEMEXLib: PKCS#7
// EnvelopedData to certificates (RSA key transport), opened by a PFX or a token's key.
using System;
using System.Collections.Generic;
using System.IO;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.X509;

namespace LORLEMEXLib
{
    public class AtxCmsEnvelopedData
    {
        /// <summary>Content cipher when the caller names none: code 1, Triple DES.</summary>
        private const int DefaultSecretKeyAlg = 1;

        private byte[] content;
        private readonly List<X509Certificate> recipients = new List<X509Certificate>();
        private CmsEnvelopedData envelope;

        public void InitEncode(object content, object certificate)
        {
            this.content = Variant.ToBytes(content);
            recipients.Clear();
            AddCertificate(certificate);
        }

        public void AddCertificate(object certificate)
        {
            recipients.Add(new X509Certificate(Variant.ToBytes(certificate)));
        }

        /// <summary>The content enveloped to every certificate added so far, DER.</summary>
        public object[] Encode()
        {
            return Variant.FromBytes(Envelope(content, DefaultSecretKeyAlg));
        }

        /// <summary>Envelopes a file: cmsDataType 0 writes DER, any other Base64 text.</summary>
        public void EncodeFile(int cmsDataType, int secretKeyAlg, string inputFile, string outputFile)
        {
            byte[] env = Envelope(File.ReadAllBytes(Variant.LocalPath(inputFile)), secretKeyAlg);
            if (cmsDataType != 0)
            {
                env = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(env));
            }
            File.WriteAllBytes(Variant.LocalPath(outputFile), env);
        }

        public void InitDecode(object envData)
        {
            envelope = new CmsEnvelopedData(Variant.ToBytes(envData));
        }

        /// <summary>The content, opened by the private key of a PFX given as its bytes.</summary>
        public object DecodeByPFX(object pfx, string password)
        {
            AsymmetricKeyParameter key;
            X509Certificate cert;
            Crypto.ReadPfx(Variant.ToBytes(pfx), password, out key, out cert);
            RecipientInformation recipient = envelope.GetRecipientInfos().GetFirstRecipient(new RecipientID
            {
                Issuer = cert.IssuerDN,
                SerialNumber = cert.SerialNumber
            });
            if (recipient == null)
            {
                throw new CmsException("The PFX's certificate is not a recipient");
            }
            return Variant.FromBytes(recipient.GetContent(key));
        }

        public object Decode(AtxToken token)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void DecodeFile(AtxToken token, string inputFile, string outputFile)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void Final()
        {
            content = null;
            recipients.Clear();
            envelope = null;
        }

        private byte[] Envelope(byte[] data, int secretKeyAlg)
        {
            CmsEnvelopedDataGenerator gen = new CmsEnvelopedDataGenerator();
            foreach (X509Certificate cert in recipients)
            {
                gen.AddKeyTransRecipient(cert);
            }
            return gen.Generate(new CmsProcessableByteArray(data), AtxPassbased.CipherOf(secretKeyAlg)).GetEncoded();
        }
    }
}
