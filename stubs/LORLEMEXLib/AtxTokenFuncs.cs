// Stand-in for AtxTokenFuncs of the native crypto toolkit LORLEMEXLib: the objects on a token,
// signatures by its keys, key generation and certificate requests, through Pkcs11Interop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Security;
using X509Certificate = Org.BouncyCastle.X509.X509Certificate;

namespace LORLEMEXLib
{
    public class AtxTokenFuncs
    {
        private ISession session;

        public int RSASignAlg { get; set; } = 203;

        public void Init(AtxToken token)
        {
            session = token.Session;
        }

        public void Final()
        {
            session = null;
        }

        public object FindCertificateObjs(string label, object id)
        {
            return Handles(Find(CKO.CKO_CERTIFICATE, label, id));
        }

        /// <summary>The certificates whose key usage allows signing (or that name none).</summary>
        public object FindSignCertificateObjs(string label, object id)
        {
            return Handles(Find(CKO.CKO_CERTIFICATE, label, id).Where(h => Usage(h, 0, 1)));
        }

        /// <summary>The certificates whose key usage allows encryption (or that name none).</summary>
        public object FindDecCertificateObjs(string label, object id)
        {
            return Handles(Find(CKO.CKO_CERTIFICATE, label, id).Where(h => Usage(h, 2, 3)));
        }

        public object[] FindRSAPrivateKeyObjs(string label, object id)
        {
            return Handles(Find(CKO.CKO_PRIVATE_KEY, label, id));
        }

        public object[] FindRSAPublicKeyObjs(string label, object id)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public object ExportCertificate(int handle)
        {
            return Variant.FromBytes(Attribute(handle, CKA.CKA_VALUE));
        }

        public object GetCertificateID(int handle)
        {
            return Variant.FromBytes(Attribute(handle, CKA.CKA_ID));
        }

        public object GetKeyID(int handle)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public string GetLabel(int handle)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        /// <summary>Signs the data with the private key whose ID is given, hashed as RSASignAlg says.</summary>
        public object MakeRSASignature(string label, object id, object data)
        {
            CKM mechanism = RSASignAlg == 208 ? CKM.CKM_SHA256_RSA_PKCS : CKM.CKM_SHA1_RSA_PKCS;
            return Sign(mechanism, PrivateKey(label, id), Variant.ToBytes(data));
        }

        public object MakeFileRSASignature(string label, object id, string filePath)
        {
            return MakeRSASignature(label, id, File.ReadAllBytes(Variant.LocalPath(filePath)));
        }

        /// <summary>Signs a digest: PKCS#1 v1.5 over its DigestInfo for RSASignAlg's hash.</summary>
        public object RSAPKCSSign(int keyHandle, object digest)
        {
            DigestInfo info = new DigestInfo(
                new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(Crypto.HashName(RSASignAlg)), DerNull.Instance),
                Variant.ToBytes(digest));
            return Sign(CKM.CKM_RSA_PKCS, Handle(keyHandle), info.GetDerEncoded());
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

        /// <summary>The objects of a class, narrowed by label and ID where these are given.</summary>
        private List<IObjectHandle> Find(CKO objectClass, string label, object id)
        {
            var factory = session.Factories.ObjectAttributeFactory;
            List<IObjectAttribute> template = new List<IObjectAttribute> { factory.Create(CKA.CKA_CLASS, objectClass) };
            if (!string.IsNullOrEmpty(label))
            {
                template.Add(factory.Create(CKA.CKA_LABEL, label));
            }
            if (id != null && !"".Equals(id))
            {
                template.Add(factory.Create(CKA.CKA_ID, Variant.ToBytes(id)));
            }
            List<IObjectHandle> found = null;
            AtxToken.Call("C_FindObjects", () => found = session.FindAllObjects(template));
            return found;
        }

        private IObjectHandle PrivateKey(string label, object id)
        {
            List<IObjectHandle> keys = Find(CKO.CKO_PRIVATE_KEY, label, id);
            if (keys.Count == 0)
            {
                throw new InvalidOperationException("C_FindObjects found no private key, CKR 0x" + ((uint)CKR.CKR_KEY_HANDLE_INVALID).ToString("X8"));
            }
            return keys[0];
        }

        private object[] Sign(CKM mechanism, IObjectHandle key, byte[] data)
        {
            byte[] signature = null;
            AtxToken.Call("C_Sign", () => signature = session.Sign(session.Factories.MechanismFactory.Create(mechanism), key, data));
            return Variant.FromBytes(signature);
        }

        private byte[] Attribute(int handle, CKA attribute)
        {
            byte[] value = null;
            AtxToken.Call("C_GetAttributeValue", () => value = session.GetAttributeValue(Handle(handle), new List<CKA> { attribute })[0].GetValueAsByteArray());
            return value;
        }

        private IObjectHandle Handle(int handle)
        {
            return session.Factories.ObjectHandleFactory.Create((ulong)handle);
        }

        private static object[] Handles(IEnumerable<IObjectHandle> handles)
        {
            return handles.Select(h => (object)(int)h.ObjectId).ToArray();
        }

        /// <summary>Whether the certificate's key usage has either bit, or names no usage.</summary>
        private bool Usage(IObjectHandle handle, int bit1, int bit2)
        {
            bool[] usage = new X509Certificate(Attribute((int)handle.ObjectId, CKA.CKA_VALUE)).GetKeyUsage();
            return usage == null || usage[bit1] || usage[bit2];
        }
    }
}
