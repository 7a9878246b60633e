// Stand-in for AtxCmsEnvelopedData of the native crypto toolkit LORLEMEXLib: PKCS#7
// EnvelopedData to certificates (RSA key transport), opened by a PFX or a token's key.
using System;
using System.Collections.Generic;
using System.IO;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using Org.BouncyCastle.Cms;
using Org.BouncyCastle.Security;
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
            byte[] env = Envelope(File.ReadAllBytes(inputFile), secretKeyAlg);
            if (cmsDataType != 0)
            {
                env = System.Text.Encoding.ASCII.GetBytes(Convert.ToBase64String(env));
            }
            File.WriteAllBytes(outputFile, env);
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

        /// <summary>The content, its key decrypted by the card's private key whose certificate is a recipient.</summary>
        public object Decode(AtxToken token)
        {
            return Variant.FromBytes(DecodeByToken(token.Session));
        }

        /// <summary>Opens an enveloped file (DER, or its Base64 text) by the card and writes the content.</summary>
        public void DecodeFile(AtxToken token, string inputFile, string outputFile)
        {
            byte[] env = File.ReadAllBytes(inputFile);
            InitDecode(env[0] == 0x30 ? env : Convert.FromBase64String(System.Text.Encoding.ASCII.GetString(env)));
            File.WriteAllBytes(outputFile, DecodeByToken(token.Session));
        }

        public void Final()
        {
            content = null;
            recipients.Clear();
            envelope = null;
        }

        private byte[] DecodeByToken(ISession session)
        {
            EnvelopedData enveloped = EnvelopedData.GetInstance(envelope.ContentInfo.Content);
            foreach (IObjectHandle handle in AtxTokenFuncs.Find(session, CKO.CKO_CERTIFICATE, null, null))
            {
                X509Certificate cert = new X509Certificate(AtxTokenFuncs.Attribute(session, handle, CKA.CKA_VALUE));
                foreach (Asn1Encodable info in enveloped.RecipientInfos)
                {
                    KeyTransRecipientInfo recipient = RecipientInfo.GetInstance(info).Info as KeyTransRecipientInfo;
                    IssuerAndSerialNumber rid = recipient == null ? null : recipient.RecipientIdentifier.ID as IssuerAndSerialNumber;
                    if (rid != null && rid.Name.Equivalent(cert.IssuerDN) && rid.SerialNumber.Value.Equals(cert.SerialNumber))
                    {
                        IObjectHandle key = AtxTokenFuncs.PrivateKey(session, null, AtxTokenFuncs.Attribute(session, handle, CKA.CKA_ID));
                        byte[] contentKey = AtxTokenFuncs.Decrypt(session, key, recipient.EncryptedKey.GetOctets());
                        EncryptedContentInfo content = enveloped.EncryptedContentInfo;
                        string cipherOid = content.ContentEncryptionAlgorithm.Algorithm.Id;
                        IBufferedCipher cipher = CipherUtilities.GetCipher(cipherOid);
                        cipher.Init(false, ParameterUtilities.GetCipherParameters(cipherOid,
                            ParameterUtilities.CreateKeyParameter(cipherOid, contentKey), content.ContentEncryptionAlgorithm.Parameters.ToAsn1Object()));
                        return cipher.DoFinal(content.EncryptedContent.GetOctets());
                    }
                }
            }
            throw new CmsException("No certificate on the card is a recipient");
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
