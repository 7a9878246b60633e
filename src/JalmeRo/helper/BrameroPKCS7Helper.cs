namespace JalmeRo.helper {
using System;
using JalmeRo.common;

	internal class BrameroPKCS7Helper
	{

        internal Object[] PKCS7_CERT_ARRAY;

        private LORLEMEXLib.AtxCmsSignedData _cmsSig = new LORLEMEXLib.AtxCmsSignedData();
        internal string PKCS7_CONTENT = "";
        internal string PKCS7_CONTENT_WIDECHAR = "";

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
            System.Security.Cryptography.Pkcs.SignedCms _cms = new System.Security.Cryptography.Pkcs.SignedCms();
            _cms.Decode(byteP7);

            byte[] _content = _cms.ContentInfo.Content;
            PKCS7_CONTENT = BrameroUtility.PrintVar(BrameroUtility.ByteToObject(_content));
            PKCS7_CONTENT_WIDECHAR = BrameroUtility.MultiByteToWideChar(PKCS7_CONTENT);


            var _certCol = _cms.Certificates;
            var _certArray = new object[_certCol.Count];
            for (int i = 0; i < _certCol.Count; i++) {
                var _cert = _certCol[i];
                _certArray[i] = _cert.Export(System.Security.Cryptography.X509Certificates.X509ContentType.Cert);
            }
            PKCS7_CERT_ARRAY = _certArray;
		}

		internal void VerifyP7(byte[] byteP7)
		{
            System.Security.Cryptography.Pkcs.SignedCms _cms = new System.Security.Cryptography.Pkcs.SignedCms();
            _cms.Decode(byteP7);
            _cms.CheckSignature(true);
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
