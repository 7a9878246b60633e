// Stand-in for AtxPfx of the native crypto toolkit LORLEMEXLib: a PFX (PKCS#12) file, its
// certificate, signatures by its key, and its import to a token.
using System;

namespace LORLEMEXLib
{
    public class AtxPfx
    {
        public int RSASignAlg { get; set; } = 203;

        public int Init(string pfxPath)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object[] GetCertificates(string password)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public object Sign(object data, string password)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public void ImportToken(AtxToken token, string label, string id, string password)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void Final()
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }
    }
}
