/*
 * Builds a PKCS#7 signed message with a COM signer and reads one back with .NET SignedCms.
 * DecodePKCS7 fills the content and certificate fields that the three getters return. Until it
 * runs they hold empty strings and null, and afterwards they keep the last decoded message. The
 * digest setting is static, so DigestAlg changes it for every instance.
 */
namespace JalmeRo.helper {
using System;
using JalmeRo.common;

	internal class BrameroPKCS7Helper
	{

        internal Object[] PKCS7_CERT_ARRAY;

        private LORLEMEXLib.AtxCmsSignedData _cmsSig = new LORLEMEXLib.AtxCmsSignedData();
        internal string PKCS7_CONTENT = "";
        internal string PKCS7_CONTENT_WIDECHAR = "";

        /// <summary>
        /// Shared by all instances; EncodePKCS7 copies it into the signer on each call.
        /// </summary>
        private static int _DigestAlg = 203;

		// the signature and content should be encoded in DER
		internal byte[] EncodePKCS7(object dataString, byte[] byteSig, byte[] byteCert)
		{
			if ((dataString == null) || (byteSig == null) || (byteCert == null)) throw new BrameroException(JalmeRo.MessageResource.ERROR_INPUT_PARAMETER_NULL);


			_cmsSig.DigestAlg = _DigestAlg;
			_cmsSig.InitEncode(dataString , BrameroUtility.ByteToObject(byteSig), BrameroUtility.ByteToObject(byteCert));


			_cmsSig.Encode();
            return BrameroUtility.ObjectToByte((object[])_cmsSig.FinalEncode());
		}

		internal void DecodePKCS7(byte[] byteP7)
		{
            System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
            signedCms.Decode(byteP7);

            byte[] content = signedCms.ContentInfo.Content;
            PKCS7_CONTENT = BrameroUtility.PrintVar(BrameroUtility.ByteToObject(content));
            PKCS7_CONTENT_WIDECHAR = BrameroUtility.MultiByteToWideChar(PKCS7_CONTENT);


            var certs = signedCms.Certificates;
            var certArray = new object[certs.Count];
            for (int i = 0; i < certs.Count; i++) {
                var cert = certs[i];
                // Each certificate is exported as DER bytes, so the array holds byte[] items boxed
                // as objects; a message with no certificates gives an empty array.
                certArray[i] = cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);
            }
            PKCS7_CERT_ARRAY = certArray;
		}

		internal void VerifyP7(byte[] byteP7)
		{
            System.Security.Cryptography.Pkcs.SignedCms signedCms = new System.Security.Cryptography.Pkcs.SignedCms();
            signedCms.Decode(byteP7);
            // Passing true checks only the signature values, not the certificate chains; a failure
            // throws instead of returning a flag.
            signedCms.CheckSignature(true);
		}

		internal string GetPKCS7Content()
		{
			return PKCS7_CONTENT;
		}

		internal string GetPKCS7WideCharContent()
		{
			return PKCS7_CONTENT_WIDECHAR;
		}

		internal Object[] GetPKCS7Certs()
		{
			return PKCS7_CERT_ARRAY;
		}

		internal static void DigestAlg(int index)
		{
			_DigestAlg = index;
		}

	}
}
