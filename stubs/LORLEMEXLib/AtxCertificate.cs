// Stand-in for AtxCertificate of the native crypto toolkit LORLEMEXLib: one X.509 certificate,
// its fields, its validation against a root and signature checks by its key.
using System;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.X509;
using Org.BouncyCastle.X509.Extension;

namespace LORLEMEXLib
{
    public class AtxCertificate
    {
        private const string OrganizationIdOid = "2.16.886.1.100.2.101";
        private const string CitizenIdOid = "2.16.886.1.100.2.51";
        private const string DateFormat = "yyyy/MM/dd HH:mm:ss";

        private X509Certificate cert;

        public object BinaryCert
        {
            set { cert = new X509Certificate(Variant.ToBytes(value)); }
        }

        public string B64Cert
        {
            set { cert = new X509Certificate(Convert.FromBase64String(value)); }
        }

        public string HexCert
        {
            set { cert = new X509Certificate(Variant.FromHex(value)); }
        }

        public string CommonName
        {
            get { return string.Join(" ", cert.SubjectDN.GetValueList(X509Name.CN)); }
        }

        public string SubjectString
        {
            get { return cert.SubjectDN.ToString(); }
        }

        public string SerialNumber
        {
            get { return cert.SerialNumber.ToString(16).ToUpperInvariant(); }
        }

        public string IssuerString
        {
            get { return cert.IssuerDN.ToString(); }
        }

        public string OrganizationID
        {
            get { return DirectoryAttribute(OrganizationIdOid); }
        }

        public string CitizenID
        {
            get { return DirectoryAttribute(CitizenIdOid); }
        }

        public string FromDate
        {
            get { return cert.NotBefore.ToString(DateFormat); }
        }

        public string ToDate
        {
            get { return cert.NotAfter.ToString(DateFormat); }
        }

        /// <summary>1 when the certificate is signed by the root's key and valid now, else 0.</summary>
        public int validate(object rootCert)
        {
            try
            {
                cert.Verify(new X509Certificate(Variant.ToBytes(rootCert)).GetPublicKey());
                return cert.IsValidNow ? 1 : 0;
            }
            catch (Exception)
            {
                return 0;
            }
        }

        /// <summary>1 when the signature over the data verifies with the certificate's key, else 0.</summary>
        public int verifyDataSignature(AtxCommonEnum alg, object signature, string data)
        {
            string name = alg == AtxCommonEnum.E_PKCS1_MD5_WITH_RSA_ENCRYPTION ? "MD5" : Crypto.HashName((int)alg);
            var verifier = SignerUtilities.GetSigner(name + "withRSA");
            verifier.Init(false, cert.GetPublicKey());
            byte[] bytes = Variant.ToBytes(data);
            verifier.BlockUpdate(bytes, 0, bytes.Length);
            return verifier.VerifySignature(Variant.ToBytes(signature)) ? 1 : 0;
        }

        /// <summary>The value of a subject directory attribute, "" where absent.</summary>
        private string DirectoryAttribute(string oid)
        {
            Asn1OctetString extension = cert.GetExtensionValue(X509Extensions.SubjectDirectoryAttributes);
            if (extension == null)
            {
                return "";
            }
            Asn1Sequence attributes = Asn1Sequence.GetInstance(X509ExtensionUtilities.FromExtensionValue(extension));
            foreach (Asn1Encodable item in attributes)
            {
                AttributeX509 attribute = AttributeX509.GetInstance(item);
                if (attribute.AttrType.Id == oid)
                {
                    return ((IAsn1String)attribute.AttrValues[0]).GetString();
                }
            }
            return "";
        }
    }
}
