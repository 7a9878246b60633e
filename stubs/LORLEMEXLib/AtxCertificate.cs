// Stand-in for AtxCertificate of the native crypto toolkit LORLEMEXLib: one X.509 certificate,
// its fields, its validation against a root and signature checks by its key.
using System;

namespace LORLEMEXLib
{
    public class AtxCertificate
    {
        public object BinaryCert { set { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string B64Cert { set { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string HexCert { set { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string CommonName { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string SubjectString { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string SerialNumber { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string IssuerString { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string OrganizationID { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string CitizenID { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string FromDate { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }
        public string ToDate { get { throw new NotImplementedException(Issues.SoftwareCrypto); } }

        public int validate(object rootCert)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }

        public int verifyDataSignature(AtxCommonEnum alg, object signature, string data)
        {
            throw new NotImplementedException(Issues.SoftwareCrypto);
        }
    }
}
