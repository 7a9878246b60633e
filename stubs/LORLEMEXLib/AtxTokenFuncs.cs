// Stand-in for AtxTokenFuncs of the native crypto toolkit LORLEMEXLib: the objects on a token,
// signatures by its keys, key generation and certificate requests, through Pkcs11Interop.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;
using Org.BouncyCastle.Asn1;
using Org.BouncyCastle.Asn1.Pkcs;
using Org.BouncyCastle.Asn1.X509;
using Org.BouncyCastle.Math;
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
            return Handles(Find(session, CKO.CKO_CERTIFICATE, label, id));
        }

        /// <summary>The certificates whose key usage allows signing (or that name none).</summary>
        public object FindSignCertificateObjs(string label, object id)
        {
            return Handles(Find(session, CKO.CKO_CERTIFICATE, label, id).Where(h => Usage(h, 0, 1)));
        }

        /// <summary>The certificates whose key usage allows encryption (or that name none).</summary>
        public object FindDecCertificateObjs(string label, object id)
        {
            return Handles(Find(session, CKO.CKO_CERTIFICATE, label, id).Where(h => Usage(h, 2, 3)));
        }

        public object[] FindRSAPrivateKeyObjs(string label, object id)
        {
            return Handles(Find(session, CKO.CKO_PRIVATE_KEY, label, id));
        }

        public object[] FindRSAPublicKeyObjs(string label, object id)
        {
            return Handles(Find(session, CKO.CKO_PUBLIC_KEY, label, id));
        }

        public object ExportCertificate(int handle)
        {
            return Variant.FromBytes(Attribute(session, Handle(handle), CKA.CKA_VALUE));
        }

        public object GetCertificateID(int handle)
        {
            return Variant.FromBytes(Attribute(session, Handle(handle), CKA.CKA_ID));
        }

        public object GetKeyID(int handle)
        {
            return GetCertificateID(handle);
        }

        public string GetLabel(int handle)
        {
            return System.Text.Encoding.UTF8.GetString(Attribute(session, Handle(handle), CKA.CKA_LABEL));
        }

        /// <summary>Signs the data with the private key whose ID is given, hashed as RSASignAlg says.</summary>
        public object MakeRSASignature(string label, object id, object data)
        {
            return Variant.FromBytes(Sign(HashedMechanism(), PrivateKey(session, label, id), Variant.ToBytes(data)));
        }

        public object MakeFileRSASignature(string label, object id, string filePath)
        {
            return MakeRSASignature(label, id, File.ReadAllBytes(filePath));
        }

        /// <summary>Signs a digest: PKCS#1 v1.5 over its DigestInfo for RSASignAlg's hash.</summary>
        public object RSAPKCSSign(int keyHandle, object digest)
        {
            return Variant.FromBytes(Sign(CKM.CKM_RSA_PKCS, Handle(keyHandle), DigestInfo(Variant.ToBytes(digest))));
        }

        public void ImportCertificate(string label, object id, object certificate)
        {
            CreateCertificate(session, label, Variant.ToBytes(id), new X509Certificate(Variant.ToBytes(certificate)));
        }

        public void DeleteObj(int handle)
        {
            AtxToken.Call("C_DestroyObject", () => session.DestroyObject(Handle(handle)));
        }

        /// <summary>A 2048-bit RSA key pair with the label and ID given; the flags set CKA_TOKEN on both
        /// keys, CKA_PRIVATE on the private and on the public key, and CKA_SENSITIVE on the private key.</summary>
        public void GenerateRSAKeyPair(string label, object id, int bToken, int bPrivateKey, int bPublicKey, int bSensitive)
        {
            var factory = session.Factories.ObjectAttributeFactory;
            byte[] keyId = Variant.ToBytes(id);
            List<IObjectAttribute> publicTemplate = new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_TOKEN, bToken != 0), factory.Create(CKA.CKA_PRIVATE, bPublicKey != 0),
                factory.Create(CKA.CKA_LABEL, label), factory.Create(CKA.CKA_ID, keyId),
                factory.Create(CKA.CKA_ENCRYPT, true), factory.Create(CKA.CKA_VERIFY, true),
                factory.Create(CKA.CKA_MODULUS_BITS, 2048UL), factory.Create(CKA.CKA_PUBLIC_EXPONENT, new byte[] { 1, 0, 1 })
            };
            List<IObjectAttribute> privateTemplate = new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_TOKEN, bToken != 0), factory.Create(CKA.CKA_PRIVATE, bPrivateKey != 0),
                factory.Create(CKA.CKA_SENSITIVE, bSensitive != 0), factory.Create(CKA.CKA_LABEL, label),
                factory.Create(CKA.CKA_ID, keyId), factory.Create(CKA.CKA_DECRYPT, true), factory.Create(CKA.CKA_SIGN, true)
            };
            IObjectHandle publicKey, privateKey;
            AtxToken.Call("C_GenerateKeyPair", () => session.GenerateKeyPair(
                session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS_KEY_PAIR_GEN), publicTemplate, privateTemplate, out publicKey, out privateKey));
        }

        /// <summary>A PKCS#10 request for the subject and key usage given, signed on the card by the private key.</summary>
        public object GenCSRFromPrivateKey(int keyHandle, string subjectDN, object keyUsage)
        {
            IObjectHandle key = Handle(keyHandle);
            byte[] usage = Variant.ToBytes(keyUsage);
            X509Extensions extensions = new X509Extensions(new Dictionary<DerObjectIdentifier, X509Extension>
            {
                { X509Extensions.KeyUsage, new X509Extension(true, new DerOctetString(new DerBitString(usage, 0))) }
            });
            CertificationRequestInfo info = new CertificationRequestInfo(new X509Name(subjectDN), PublicKeyInfo(key),
                new DerSet(new AttributePkcs(PkcsObjectIdentifiers.Pkcs9AtExtensionRequest, new DerSet(extensions))));
            AlgorithmIdentifier algorithm = new AlgorithmIdentifier(
                Crypto.HashName(RSASignAlg) == "SHA-256" ? PkcsObjectIdentifiers.Sha256WithRsaEncryption : PkcsObjectIdentifiers.Sha1WithRsaEncryption, DerNull.Instance);
            byte[] signature = Sign(HashedMechanism(), key, info.GetDerEncoded());
            return Variant.FromBytes(new CertificationRequest(info, algorithm, new DerBitString(signature)).GetDerEncoded());
        }

        /// <summary>The RSA public key, DER (PKCS#1 RSAPublicKey).</summary>
        public object GetEncodeRSAPubKey(int keyHandle)
        {
            return Variant.FromBytes(PublicKeyInfo(Handle(keyHandle)).ParsePublicKey().GetDerEncoded());
        }

        /// <summary>The objects of a class, narrowed by label and ID where these are given.</summary>
        internal static List<IObjectHandle> Find(ISession session, CKO objectClass, string label, object id)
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

        internal static IObjectHandle PrivateKey(ISession session, string label, object id)
        {
            List<IObjectHandle> keys = Find(session, CKO.CKO_PRIVATE_KEY, label, id);
            if (keys.Count == 0)
            {
                throw new InvalidOperationException("C_FindObjects found no private key, CKR 0x" + ((uint)CKR.CKR_KEY_HANDLE_INVALID).ToString("X8"));
            }
            return keys[0];
        }

        internal static byte[] Attribute(ISession session, IObjectHandle handle, CKA attribute)
        {
            byte[] value = null;
            AtxToken.Call("C_GetAttributeValue", () => value = session.GetAttributeValue(handle, new List<CKA> { attribute })[0].GetValueAsByteArray());
            return value;
        }

        /// <summary>Decrypts with CKM_RSA_PKCS by a private key on the card.</summary>
        internal static byte[] Decrypt(ISession session, IObjectHandle key, byte[] data)
        {
            byte[] plain = null;
            AtxToken.Call("C_Decrypt", () => plain = session.Decrypt(session.Factories.MechanismFactory.Create(CKM.CKM_RSA_PKCS), key, data));
            return plain;
        }

        /// <summary>Writes a certificate object to the token under the label and ID.</summary>
        internal static void CreateCertificate(ISession session, string label, byte[] id, X509Certificate cert)
        {
            var factory = session.Factories.ObjectAttributeFactory;
            List<IObjectAttribute> template = new List<IObjectAttribute>
            {
                factory.Create(CKA.CKA_CLASS, CKO.CKO_CERTIFICATE), factory.Create(CKA.CKA_CERTIFICATE_TYPE, CKC.CKC_X_509),
                factory.Create(CKA.CKA_TOKEN, true), factory.Create(CKA.CKA_LABEL, label), factory.Create(CKA.CKA_ID, id),
                factory.Create(CKA.CKA_SUBJECT, cert.SubjectDN.GetDerEncoded()), factory.Create(CKA.CKA_ISSUER, cert.IssuerDN.GetDerEncoded()),
                factory.Create(CKA.CKA_SERIAL_NUMBER, new DerInteger(cert.SerialNumber).GetDerEncoded()), factory.Create(CKA.CKA_VALUE, cert.GetEncoded())
            };
            AtxToken.Call("C_CreateObject", () => session.CreateObject(template));
        }

        /// <summary>RSA PKCS#1 v1.5 with RSASignAlg's hash: 208 SHA-256, any other SHA-1, as Crypto.HashName.</summary>
        private CKM HashedMechanism()
        {
            return Crypto.HashName(RSASignAlg) == "SHA-256" ? CKM.CKM_SHA256_RSA_PKCS : CKM.CKM_SHA1_RSA_PKCS;
        }

        private byte[] Sign(CKM mechanism, IObjectHandle key, byte[] data)
        {
            byte[] signature = null;
            AtxToken.Call("C_Sign", () => signature = session.Sign(session.Factories.MechanismFactory.Create(mechanism), key, data));
            return signature;
        }

        private byte[] DigestInfo(byte[] digest)
        {
            AlgorithmIdentifier algorithm = new AlgorithmIdentifier(DigestUtilities.GetObjectIdentifier(Crypto.HashName(RSASignAlg)), DerNull.Instance);
            return new DigestInfo(algorithm, digest).GetDerEncoded();
        }

        private SubjectPublicKeyInfo PublicKeyInfo(IObjectHandle key)
        {
            BigInteger modulus = new BigInteger(1, Attribute(session, key, CKA.CKA_MODULUS));
            BigInteger exponent = new BigInteger(1, Attribute(session, key, CKA.CKA_PUBLIC_EXPONENT));
            return new SubjectPublicKeyInfo(new AlgorithmIdentifier(PkcsObjectIdentifiers.RsaEncryption, DerNull.Instance),
                new RsaPublicKeyStructure(modulus, exponent));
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
            bool[] usage = new X509Certificate(Attribute(session, handle, CKA.CKA_VALUE)).GetKeyUsage();
            return usage == null || usage[bit1] || usage[bit2];
        }
    }
}
