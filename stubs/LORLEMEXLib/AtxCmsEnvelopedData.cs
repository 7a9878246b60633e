// Stand-in for AtxCmsEnvelopedData of the native crypto toolkit LORLEMEXLib: PKCS#7
// EnvelopedData to certificates (RSA key transport), opened by a PFX or a token's key.
using System;

namespace LORLEMEXLib
{
    public class AtxCmsEnvelopedData
    {
        public void InitEncode(object content, object certificate)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void AddCertificate(object certificate)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object[] Encode()
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void EncodeFile(int cmsDataType, int secretKeyAlg, string inputFile, string outputFile)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void InitDecode(object envData)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object DecodeByPFX(object pfx, string password)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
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
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }
    }
}
