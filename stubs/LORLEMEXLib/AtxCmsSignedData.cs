// Stand-in for AtxCmsSignedData of the native crypto toolkit LORLEMEXLib: PKCS#7 SignedData built
// from a content, a signature and a certificate, more signers added, content extracted.
using System;

namespace LORLEMEXLib
{
    public class AtxCmsSignedData
    {
        public int DigestAlg { get; set; } = 203;

        public void InitEncode(object content, object signature, object certificate)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void Encode()
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object FinalEncode()
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object ExtractContent(object p7)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void InitAddSigner(object p7)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void AddSigner(object signature, object certificate)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object FinalAddSigner()
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }
    }
}
