/*
 * Works with PFX certificate files. It writes a base64 PFX to a temporary file and deletes it
 * again, encrypts data as CMS to the PFX's certificates and decrypts with the PFX, reads out its
 * certificates and signs data. Most methods go through two static library objects, _aresPfx and
 * _cmsEnv. Each call sets these up with Init, InitEncode or InitDecode and releases them with
 * Final in a finally block, so all callers share the same instances. GetCertFromPFX2 and the
 * byte[] SignDataByPFX use the .NET X509 and SignedCms classes instead. Both SignDataByPFX
 * overloads read the algorithm index in _RSASignAlg, which RSASignAlg changes.
 */
using System;
using JalmeRo.helper;
using System.IO;
using Scripting;
using LORLEMEXLib;
using JalmeRo.common;
using JalmeRo.view;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography.Pkcs;

namespace JalmeRo.helper
{
    class PfxHelper
    {

        /// <summary>
        /// Shared by every call in this class. Each use is bracketed by Init and Final, so one
        /// call's setup does not carry over to the next.
        /// </summary>
        private static LORLEMEXLib.AtxPfx _aresPfx = new LORLEMEXLib.AtxPfx();
        private static LORLEMEXLib.AtxCmsEnvelopedData _cmsEnv = new LORLEMEXLib.AtxCmsEnvelopedData();


        //RSASignAlg index
        private static int _RSASignAlg = 203;

        internal static void isUsingPFX(bool isUsing)
        {
            // Only forwards the flag to PincodeForm; nothing in this class reads it.
            PincodeForm.isUsingPFX(isUsing);
        }

        internal static string SaveTempPFX(string pfx)
        {
            AtxUtility atxUTL = new AtxUtility();
            //get temp path
            FileSystemObject fso = new FileSystemObject();

            //This will get the temporary folder path (full path)
            Folder tempFolder = fso.GetSpecialFolder(SpecialFolderConst.TemporaryFolder);

            //call random function.
            String filename = "";
            RandomUtility randomUtility = new RandomUtility();
            try
            {
                // GenRandom(8) supplies the file name, which is used as returned with nothing
                // appended and placed directly in the temporary folder.
                filename = randomUtility.GenRandom(8);
            }
            finally
            {
                randomUtility = null;
            }
            String path = tempFolder.Path + @"\" + filename;

            dynamic result;

            // The base64 text is decoded to binary before writing. WriteFile must return 1 for
            // success; any other value throws ERROR_WRITE_TEMP_PFX.
            result = atxUTL.WriteFile(path, atxUTL.BSTR_B64ToBin(pfx));

            if (!result.Equals(1))
            {
                throw new Exception(MessageResource.ERROR_WRITE_TEMP_PFX);
            }
            // The file holds the PFX contents, and the caller passes this path to DeleteTempPFX
            // once it is done with it.
            return path;
        }

        internal static void DeleteTempPFX(string pfxPath)
        {
            FileSystemObject fso = new FileSystemObject();
            Folder tempFolder = fso.GetSpecialFolder(SpecialFolderConst.TemporaryFolder);
            // Deletes the file at the given path, such as one returned by SaveTempPFX.
            fso.DeleteFile(pfxPath);
        }



        /// <summary>
        /// ฟังก์ชันสำหรับเข้ารหัสข้อความ โดยใช้ certificate ในไฟล์ pfx 
        /// </summary>
        /// <param name="data">ข้อความที่ต้องการเข้า</param>
        /// <param name="pfxPath">พาธของไฟล์ pfx ที่ใช้เพื่อรับ certificates เพื่อนำไปเข้ารหัสข้อความ</param>
        /// <param name="pincode">รหัสผ่านของไฟล์ pfx</param>
        /// <returns>array ของ byte ที่ถูกเข้ารหัสแล้ว</returns>
        internal static byte[] EncodeByPfx(String data, String pfxPath, String pincode)
        {
            // The two flags record which library object has been initialised, so the finally block
            // calls Final only on those. If GetCertificates fails or returns null, only _aresPfx
            // is finalised.
            byte[] returnValue = null;
            Boolean initPFXdone = false;
            Boolean initCMSdone = false;
            try
            {
                // Inputs are checked in the order path, pincode, data, so when several are missing
                // the path error is reported first.
                if (String.IsNullOrEmpty(pfxPath))
                {
                    throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
                }
                if (String.IsNullOrEmpty(pincode))
                {
                    throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
                }
                if (String.IsNullOrEmpty(data))
                {
                    throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
                }

                //Init pfx file.
                _aresPfx.Init(pfxPath);
                initPFXdone = true;

                //Get Cert From Pfx and set as Recipient.
                object[] candidateCerts = _aresPfx.GetCertificates(pincode);
                // The certificates unlocked by the pincode become the recipients for the enveloped
                // data built by InitEncode and Encode.
                if (candidateCerts == null)
                {
                    throw new BrameroException(MessageResource.ERROR_CERTIFICATE_NULL);
                }
                //Init Encode
                _cmsEnv.InitEncode(data, candidateCerts);
                initCMSdone = true;

                //Encode
                object[] enData = _cmsEnv.Encode();

                //Convert object (byte form ) to Byte.
                returnValue = JalmeRo.common.BrameroUtility.ObjectToByte(enData);
            }
            finally
            {
                if (initPFXdone)
                {
                    _aresPfx.Final();
                }
                if (initCMSdone)
                {
                    _cmsEnv.Final();
                }
            }
            return returnValue;
        }

        internal static object DecodeByPfx(byte[] envData, String pfxPath, String pincode)
        {
            if (String.IsNullOrEmpty(pfxPath))
            {
                throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
            }
            if (envData == null)
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }
            if (String.IsNullOrEmpty(pincode))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }


            // The PFX file and the enveloped data are both converted into the object arrays the
            // library takes. The PFX is passed as its bytes rather than as a path.
            byte[] pfxBytes = JalmeRo.common.BrameroUtility.ReadFile(pfxPath);
            object[] objpfxBytes = JalmeRo.common.BrameroUtility.ByteToObject(pfxBytes);
            object[] objenvData = JalmeRo.common.BrameroUtility.ByteToObject(envData);
            // InitDecode runs before the try, so the Final in the finally block always follows a
            // decode that has been set up.
            _cmsEnv.InitDecode(objenvData);
            try
            {
                // The decrypted content comes back as an object array, although the method's
                // return type is object.
                return (object[])_cmsEnv.DecodeByPFX(objpfxBytes, pincode);
            }
            finally
            {
                _cmsEnv.Final();
            }
        }

        internal static object[] GetCertFromPFX(String pfxPath, String pincode)
        {
            if (String.IsNullOrEmpty(pfxPath))
            {
                throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
            }
            if (String.IsNullOrEmpty(pincode))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            // Unlike EncodeByPfx, this method checks Init's result. A return of 0 throws
            // ERROR_INPUT_PFXPATH before the try, so Final is not called.
            if (_aresPfx.Init(pfxPath).Equals(0))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PFXPATH);
            }

            try
            {

                //Get Cert From Pfx and set as Recipient.
                object[] candidateCerts = _aresPfx.GetCertificates(pincode);
                if (candidateCerts == null)
                {
                    throw new BrameroException(MessageResource.ERROR_CERTIFICATE_NULL);
                }
                return candidateCerts;
            }
            finally
            {
                _aresPfx.Final();
            }
        }

        internal static byte[] GetCertFromPFX2(String pfxPath, String pfxPwd)
        {
            if (String.IsNullOrEmpty(pfxPath))
            {
                throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
            }
            if (String.IsNullOrEmpty(pfxPwd))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            X509Certificate2Collection pfxList = new X509Certificate2Collection();
            // PersistKeySet keeps the imported private keys in the key store rather than removing
            // them when the certificate objects are released.
            pfxList.Import(pfxPath, pfxPwd, X509KeyStorageFlags.PersistKeySet);
            // Returns the first certificate, in file order, that is not a CA and has a private
            // key, exported as DER without the key. A certificate with no basic constraints
            // extension counts as non-CA, because X509CertHelper defaults to false.
            foreach (X509Certificate2 cert in pfxList)
            {
                X509CertHelper certHelper = new X509CertHelper();
                certHelper.DecodeExtension(cert);
                if (certHelper.IsCaCert == false)
                {
                    if (cert.HasPrivateKey)
                    {
                        return cert.Export(X509ContentType.Cert);
                    }
                }
            }
            // Reached when every certificate is a CA or lacks a private key, and also when the
            // file holds none.
            throw new Exception(MessageResource.ERROR_CERTIFICATE_NULL);
        }

        internal static object[] SignDataByPFX(object data, String pfxPath, String pincode)
        {
            if (String.IsNullOrEmpty(pfxPath))
            {
                throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
            }
            if (String.IsNullOrEmpty(pincode))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            // The algorithm index is set before Init, so Sign uses the current _RSASignAlg.
            _aresPfx.RSASignAlg = _RSASignAlg;
            _aresPfx.Init(pfxPath);
            try
            {
                // Sign receives the data and the pincode together. Final still runs if signing
                // throws.
                return (object[])_aresPfx.Sign(data, pincode);
            }
            finally
            {
                _aresPfx.Final();
            }
        }

        internal static byte[] SignDataByPFX(byte[] msg, String pfxPath, String pfxPwd)
        {
            if (String.IsNullOrEmpty(pfxPath))
            {
                throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
            }
            if (String.IsNullOrEmpty(pfxPwd))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            X509Certificate2Collection pfxList = new X509Certificate2Collection();
            pfxList.Import(pfxPath, pfxPwd, X509KeyStorageFlags.PersistKeySet);
            // The signer certificate is loaded from the same file with the password, which gives
            // ComputeSignature access to its private key.
            X509Certificate2 cert = new X509Certificate2(pfxPath, pfxPwd);

            ContentInfo contentInfo = new ContentInfo(msg);
            SignedCms signedCms = new SignedCms(contentInfo);
            CmsSigner signer = new CmsSigner(cert);
            // EndCertOnly embeds only the signer's certificate, not its chain, in the signed
            // message.
            signer.IncludeOption = X509IncludeOption.EndCertOnly;

            //Set Hash Algorithm
            signer = JalmeRo.common.BrameroUtility.SetCmsHashAlg(signer, _RSASignAlg);

            // The content is attached rather than detached, so the CMS message returned by Encode
            // carries msg together with its signature.
            signedCms.ComputeSignature(signer);
            return signedCms.Encode();
        }

        #region C-Function

        /// <summary>
        /// ฟังก์ชันสำหรับเลือก hash algorithm ของการเซ็น
        /// </summary>
        /// <param name="index">ค่าของ RSASignAlg index</param>
        internal static void RSASignAlg(int index)
        {
            // Changes the index for every later call of either SignDataByPFX overload, since the
            // field is static.
            _RSASignAlg = index;
        }
        #endregion
    }
}
