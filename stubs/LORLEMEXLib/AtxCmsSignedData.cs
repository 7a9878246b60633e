// Stand-in for AtxCmsSignedData of the native crypto toolkit LORLEMEXLib: PKCS#7 SignedData built
// from a content, a signature and a certificate, more signers added, content extracted. The
// signers carry no signed attributes, so each signature covers the content itself.
using System;
using System.Collections.Generic;
using System.Linq;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Cms;
using PkcsObjectIdentifiers = Org.BouncyCastle.Asn1.Pkcs.PkcsObjectIdentifiers;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace LORLEMEXLib
{
    public class AtxCmsSignedData
    {
        private byte[] content;
        private List<Asn1Encodable> digestAlgorithms;
        private List<Asn1Encodable> certificates;
        private List<Asn1Encodable> signerInfos;
        private byte[] encoded;

        public int DigestAlg { get; set; } = 203;

        public void InitEncode(object content, object signature, object certificate)
        {
            this.content = Variant.ToBytes(content);
            digestAlgorithms = new List<Asn1Encodable>();
            certificates = new List<Asn1Encodable>();
            signerInfos = new List<Asn1Encodable>();
            AddSigner(signature, certificate);
        }

        public void Encode()
        {
            encoded = Build();
        }

        public object FinalEncode()
        {
            return Variant.FromBytes(encoded);
        }

        public object ExtractContent(object p7)
        {
            return Variant.FromBytes(((Asn1OctetString)Parse(p7).EncapContentInfo.Content).GetOctets());
        }

        public void InitAddSigner(object p7)
        {
            SignedData signedData = Parse(p7);
            content = ((Asn1OctetString)signedData.EncapContentInfo.Content).GetOctets();
            digestAlgorithms = signedData.DigestAlgorithms.Cast<Asn1Encodable>().ToList();
            certificates = signedData.Certificates.Cast<Asn1Encodable>().ToList();
            signerInfos = signedData.SignerInfos.Cast<Asn1Encodable>().ToList();
        }

        /// <summary>One more SignerInfo, its digest algorithm and its certificate.</summary>
        public void AddSigner(object signature, object certificate)
        {
            X509Certificate cert = new X509Certificate(Variant.ToBytes(certificate));
            AlgorithmIdentifier digest = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(Crypto.HashName(DigestAlg)), DerNull.Instance);
            if (!digestAlgorithms.Contains(digest))
            {
                digestAlgorithms.Add(digest);
            }
            certificates.Add(cert.CertificateStructure);
            signerInfos.Add(new SignerInfo(
                new SignerIdentifier(new IssuerAndSerialNumber(cert.IssuerDN, cert.SerialNumber)),
                digest, (Asn1Set)null,
                new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new DerOctetString(Variant.ToBytes(signature)), (Asn1Set)null));
        }

        public object FinalAddSigner()
        {
            return Variant.FromBytes(Build());
        }

        private byte[] Build()
        {
            SignedData signedData = new SignedData(
                new DerSet(digestAlgorithms.ToArray()),
                new ContentInfo(CmsObjectIdentifiers.Data, new DerOctetString(content)),
                new DerSet(certificates.ToArray()), null,
                new DerSet(signerInfos.ToArray()));
            return new ContentInfo(CmsObjectIdentifiers.SignedData, signedData).GetDerEncoded();
        }

        private static SignedData Parse(object p7)
        {
            return SignedData.GetInstance(ContentInfo.GetInstance(Asn1Object.FromByteArray(Variant.ToBytes(p7))).Content);
        }
    }
}
