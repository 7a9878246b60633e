// Stand-in for AtxTokenFuncs of the native crypto toolkit LORLEMEXLib: the objects on a token,
// signatures by its keys, key generation and certificate requests.
using System;

namespace LORLEMEXLib
{
    public class AtxTokenFuncs
    {
        public int RSASignAlg { get; set; } = 203;

        public void Init(AtxToken token)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void Final()
        {
        }

        public object FindCertificateObjs(string label, object id)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object FindSignCertificateObjs(string label, object id)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object FindDecCertificateObjs(string label, object id)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object[] FindRSAPrivateKeyObjs(string label, object id)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object[] FindRSAPublicKeyObjs(string label, object id)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public object ExportCertificate(int handle)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object GetCertificateID(int handle)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object GetKeyID(int handle)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public string GetLabel(int handle)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public object MakeRSASignature(string label, object id, object data)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object MakeFileRSASignature(string label, object id, string filePath)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object RSAPKCSSign(int keyHandle, object digest)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void ImportCertificate(string label, object id, object certificate)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void DeleteObj(int handle)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void GenerateRSAKeyPair(string label, object id, int bToken, int bPrivateKey, int bPublicKey, int bSensitive)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public object GenCSRFromPrivateKey(int keyHandle, string subjectDN, object keyUsage)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public object GetEncodeRSAPubKey(int keyHandle)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }
    }
}
