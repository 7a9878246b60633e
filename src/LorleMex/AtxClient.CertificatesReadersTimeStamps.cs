/*
 * Wraps signing, certificate decoding, encryption, card-reader and timestamp operations as public
 * methods. Almost all of them catch their own exceptions, copy the message into both errorMessage
 * and kernelErrorMessage, and report the outcome as a bool, or as an int where 0 means success and
 * 1 means failure. Results are cached in shared fields that later calls read. Bramero_cert must be
 * set by DecodeCertificate before any GetCert* getter works. BRAMERO_certificates is filled by the
 * signing methods and read by GetCertificateAt. BRAMERO_CardATRs is filled by GetAtrs and read by
 * GetCardAtrAt. The timestamp methods pass Base64 strings from one to the next, and
 * encodeAndVerifyTS runs that whole chain in a single call.
 */
using System;
using System.Windows.Forms;
using Microsoft.Win32;
using Microsoft.CSharp;
using System.Diagnostics;
using System.Resources;


using JalmeRo;
using JalmeRo.model;
using JalmeRo.view;
using JalmeRo.helper;
using JalmeRo.common;

namespace LorleMex
{
    /// <summary>
    /// ATX元件客戶端的封裝類別
    /// 負責封裝ATX元件客戶端使用者公用方法，
    /// 如讀卡機偵測、加解密處理、簽章驗章處理等
    /// </summary>
    public partial class AtxClient : IObjectSafety
    {
        /// <summary>
        /// 依使用者指定含私鑰之PFX檔路徑進行資料簽章
        /// </summary>
        /// <param name="dataString">待簽章之資料-String</param>
        /// <param name="pfx">含私鑰之PFX檔路徑</param>
        /// <param name="pfxPwd">私鑰密碼</param>
        /// <param name="envDataType">編碼型態, 預設為'2'</param>
        /// <returns>是否操作成功</returns>
        public bool SignDataByPFXData(String dataString, String pfx, String pfxPwd, String envDataType = "2")
        {
            // Stays false unless every step, including deleting the temporary PFX file, finishes
            // without throwing.
            bool flag = false;

            try
            {
                // Raises the PFX-in-use flag before any PFX work. The outer finally clears it
                // again on both success and failure.
                PfxHelper.isUsingPFX(true);

                //refine 增加PIN Code對應表的功能
                BrameroPincode bramero_keypin = new BrameroPincode();
                // From here on the password is whatever GetPinCode maps the given value to.
                // Signing, certificate extraction and renewPassword all receive that mapped value,
                // not the raw argument.
                pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

                //refine將PFX檔存入使用者下
                string pfxPath = PfxHelper.SaveTempPFX(pfx);

                // The inner try/finally deletes the temporary file written from the PFX data even
                // when signing or certificate extraction throws. The exception still reaches the
                // outer catches, so the method returns false.
                try
                {
                    //進行資料簽章的動作
                    Object[] P7Signature = PfxHelper.SignDataByPFX(dataString, pfxPath, pfxPwd);
                    // Runs only after SignDataByPFX returned without throwing, so a failed signing
                    // never reaches renewPassword.
                    bramero_keypin.renewPassword(pfxPwd);

                    //取得憑證的動作
                    Object[] Certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
                    // This method stores the certificates converted to bytes. The two AddP7
                    // methods store the raw Object[] instead, so readers of BRAMERO_certificates
                    // must handle both shapes.
                    BRAMERO_certificates = BrameroUtility.ObjectToByte(Certs);
                    // envDataType chooses the encoding of the stored signature and defaults to
                    // "2". Both AddP7 methods ignore any caller choice and always store hex.
                    BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(envDataType, P7Signature);
                }
                finally
                {
                    //refine將PFX檔刪除
                    PfxHelper.DeleteTempPFX(pfxPath);
                }

                // Reached only after the inner finally has deleted the temporary file without
                // error.
                flag = true;
            }
            catch (BrameroException e)
            {
                // A BrameroException message is stored unchanged. Only other exception types go
                // through GenFriendlyErrorMessage.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // Frame 0 of a new StackTrace is the running method, so its name is passed along
                // as the source of the error when the friendly message is built.
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }
            finally
            {
                // Clears the PFX-in-use flag on every exit path, including the error paths that
                // return false.
                PfxHelper.isUsingPFX(false);
            }

            // The result is only a success flag. The signature and certificates are read from the
            // shared fields afterwards.
            return flag;
        }


        /// <summary>
        /// AddP7SignedDataByPFX
        /// </summary>
        /// <param name="pfxPath">Soft PFX路徑</param>
        /// <param name="pfxPwd">Private Key密碼</param>
        /// <param name="oldHexP7">舊的P7簽章訊息</param>
        /// <param name="newHexP7">新的P7簽章訊息</param>
        /// <returns>true/false</returns>
        public bool AddP7SignedDataByPFX(String pfxPath, String pfxPwd, String oldHexP7, ref String newHexP7)
        {
            // Follows the same flow as AddP7SignedDataByPFXData, except that pfxPath names a PFX
            // file that already exists. No temporary file is written or deleted here.
            bool flag = false;
            try
            {
                // Set before any PFX access and cleared in the finally block below, whatever the
                // outcome.
                PfxHelper.isUsingPFX(true);

                //refine 增加PIN Code對應表的功能
                BrameroPincode bramero_keypin = new BrameroPincode();
                // Signing and certificate extraction use the mapped password from GetPinCode
                // rather than the raw argument.
                pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

                //refine將P7資料中抽取出來
                Object contentData = InternalHelper.ExtractP7Content(oldHexP7, 0);

                //進行資料簽章
                Object[] Signature = PfxHelper.SignDataByPFX(contentData, pfxPath, pfxPwd);

                //取得憑證的動作
                Object[] Certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
                // The certificates are stored as the raw Object[]. GetCertificateAt can therefore
                // pick single entries by index, and GetCertificatesLength counts the elements.
                BRAMERO_certificates = Certs;

                // The binary form of the new signature is kept in BRAMERO_binSignature alongside
                // the hex form stored on the next line.
                BRAMERO_binSignature = BrameroUtility.ObjectToByte(Signature);
                // Always hex here, because the method has no encoding parameter.
                BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_HEX, Signature);

                //將Signer增加到Signer區段內
                Object[] P7 = InternalHelper.AddP7Signer(oldHexP7, 0, Signature, Certs);
                // AddP7Signer receives the old hex P7, index 0, the new signature and the signer
                // certificates. The cast to String relies on the hex format giving a string. If
                // any step up to this assignment throws, newHexP7 keeps the value the caller
                // passed in.
                newHexP7 = (String)BrameroUtility.ObjectArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_HEX, P7);
                // The same hex string is also kept in BRAMERO_p7SignedData for later reads.
                BRAMERO_p7SignedData = newHexP7;

                // Success means the new signer has been added to the P7 and newHexP7 holds the
                // result.
                flag = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }
            finally
            {
                PfxHelper.isUsingPFX(false);
            }

            return flag;

        }


        /// <summary>
        /// 依使用者指定含私鑰之PFX檔路徑增加第二次個人簽章
        /// </summary>
        /// <param name="pfx">含私鑰之pfx檔</param>
        /// <param name="pfxPwd">私鑰密碼</param>
        /// <param name="oldHexP7">原始已經簽署之P7訊息</param>
        /// <param name="newHexP7">回傳P7簽署結果</param>
        /// <returns>是否操作成功</returns>
        public bool AddP7SignedDataByPFXData(String pfx, String pfxPwd, String oldHexP7, ref String newHexP7)
        {
            // Same sequence as AddP7SignedDataByPFX, but the PFX arrives as data. It is written to
            // a temporary file and that file is deleted once signing ends.
            bool flag = false;
            try
            {
                // The flag is cleared in the outer finally, so it is reset even when extraction
                // from oldHexP7 fails.
                PfxHelper.isUsingPFX(true);

                //refine 增加PIN Code對應表的功能
                BrameroPincode bramero_keypin = new BrameroPincode();
                // As in the other PFX methods, only the mapped password from GetPinCode is used
                // below.
                pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

                //refine將P7資料中抽取出來
                Object contentData = InternalHelper.ExtractP7Content(oldHexP7, 0);

                //refine將PFX轉成實體
                String pfxPath = PfxHelper.SaveTempPFX(pfx);

                // The temporary file is created only after ExtractP7Content succeeded, so a
                // malformed oldHexP7 fails before any file is written. Once a file exists, this
                // finally removes it.
                try
                {
                    //進行資料簽章
                    Object[] Signature = PfxHelper.SignDataByPFX(contentData, pfxPath, pfxPwd);

                    //取得憑證的動作
                    Object[] Certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
                    // Stored as the raw Object[], which is the shape GetCertificateAt indexes.
                    BRAMERO_certificates = Certs;

                    // Binary copy of the new signature, kept next to the hex copy in
                    // BRAMERO_signature.
                    BRAMERO_binSignature = BrameroUtility.ObjectToByte(Signature);
                    // Always hex, whatever format the caller uses elsewhere.
                    BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_HEX, Signature);

                    //將Signer增加到Signer區段內
                    Object[] P7 = InternalHelper.AddP7Signer(oldHexP7, 0, Signature, Certs);
                    // The P7 returned with the added signer is converted to a hex string. The ref
                    // output is only assigned once this conversion succeeds.
                    newHexP7 = (String)BrameroUtility.ObjectArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_HEX, P7);
                    // Cached so later calls can read the combined P7 without the ref argument.
                    BRAMERO_p7SignedData = newHexP7;
                }
                finally
                {
                    //refine將PFX檔刪除
                    PfxHelper.DeleteTempPFX(pfxPath);
                }

                // Set only after the temporary PFX file has been deleted without error.
                flag = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }
            finally
            {
                PfxHelper.isUsingPFX(false);
            }

            return flag;
        }

        /// <summary>
        /// 解析憑證
        /// </summary>
        /// <param name="cert">加密憑證</param>
        /// <param name="envDataType">編碼方式,區分為三種</param>
        /// <returns>解析結果</returns>
        public int DecodeCertificate(Object cert, String envDataType = "0")
        {
            // Unlike the other methods, this one passes a fixed string to GenFriendlyErrorMessage
            // instead of the method name read from the stack.
            String thisMethodName = "00";

            // Int result: 1 for failure, changed to 0 only after Bramero_cert has been replaced.
            int flag = 1;
            try
            {
                // Any envDataType other than the binary and Base64 constants, unknown values
                // included, falls to the hex constructor.
                switch (envDataType)
                {
                    case BrameroUtility._DATA_FORMAT_BINARY:
                        // In binary mode a byte[] is first turned back into an object with
                        // ByteToObject, and anything else is cast to Object[]. A value of another
                        // type throws InvalidCastException, and a null cert throws at GetType.
                        // Both end in the general catch with a result of 1.
                        if (cert.GetType().FullName.Equals("System.Byte[]"))
                            Bramero_cert = new BrameroCertHelper(BrameroUtility.ByteToObject((byte[])cert));
                        else
                            Bramero_cert = new BrameroCertHelper((Object[])cert);
                        break;
                    case BrameroUtility._DATA_FORMAT_B64:
                        // Base64 and hex modes cast cert to String, so passing a byte[] in these
                        // modes fails with a cast error.
                        Bramero_cert = new BrameroCertHelper(BrameroCertHelper._CERT_FORMAT_BASE64, (String)cert);
                        break;
                    default:
                        Bramero_cert = new BrameroCertHelper(BrameroCertHelper._CERT_FORMAT_HEX, (String)cert);
                        break;
                }
                // If a constructor throws, Bramero_cert keeps the certificate decoded earlier, and
                // the GetCert* getters keep returning that certificate's values.
                flag = 0;
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return flag;
        }// end of DecodeCertificate


        /// <summary>
        /// 取得簽章憑證的Common Name屬性
        /// </summary>
        /// <returns>回傳Common Name屬性結果</returns>
        public String GetCertSubjectCN()
        {
            // Returns an empty string on failure. This includes the case where DecodeCertificate
            // has never succeeded, because calling through a null Bramero_cert throws into the
            // general catch.
            String subjectCN = "";
            try
            {
                // Reads the common name of the certificate last decoded by DecodeCertificate.
                subjectCN = Bramero_cert.getCommonName();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return subjectCN;
        }// end of GetCertSubjectCN


        /// <summary>
        /// 取得簽章憑證的SubjectName屬性
        /// </summary>
        /// <returns>回傳SubjectName屬性</returns>
        public String GetCertSubjectName()
        {
            // Same pattern as GetCertSubjectCN: an empty string on any failure, with the error
            // message fields set.
            String subjectName = "";
            try
            {
                // The subject comes from the cached Bramero_cert, so DecodeCertificate must have
                // succeeded at least once.
                subjectName = Bramero_cert.getSubject();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return subjectName;
        }// end of GetCertSubjectName


        /// <summary>
        /// 取得簽章憑證的SubjectSN屬性
        /// </summary>
        /// <returns>回傳SubjectSN屬性</returns>
        public String GetCertSubjectSN()
        {
            String subjectSN = "";
            try
            {
                // Despite the method name, this returns the value of Bramero_cert.getSerialNumber.
                subjectSN = Bramero_cert.getSerialNumber();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return subjectSN;
        }// end of GetCertSubjectSN


        /// <summary>
        /// 取得簽章憑證的IssuerName屬性
        /// </summary>
        /// <returns>回傳IssuerName屬性</returns>
        public String GetCertIssuerName()
        {
            String issuerName = "";
            try
            {
                // A null Bramero_cert throws here into the general catch, and the method returns
                // the empty string.
                issuerName = Bramero_cert.getIssuerName();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return issuerName;
        }// end of GetCertIssuerName


        /// <summary>
        /// 取得簽章憑證的OrganizationID屬性
        /// </summary>
        /// <returns>回傳OrganizationID屬性</returns>
        public String GetCertSubjectO()
        {
            String orgID = "";
            try
            {
                // GetGCAOrganizationID calls the same getOrganizationID, so both methods return
                // the same value for the same certificate.
                orgID = Bramero_cert.getOrganizationID();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return orgID;
        }// end of GetCertSubjectO



        /// <summary>
        /// 取得簽章憑證的憑證開始時間
        /// </summary>
        /// <returns>傳回憑證開始時間</returns>
        public String GetCertBeginDate()
        {
            String beginDate = "";
            try
            {
                // Returns the start date string exactly as Bramero_cert formats it, with no
                // conversion here.
                beginDate = Bramero_cert.getBeginDate();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return beginDate;
        }// end of GetCertBeginDate


        /// <summary>
        /// 取得簽章憑證的憑證結束時間
        /// </summary>
        /// <returns>傳回憑證結束時間</returns>
        public String GetCertEndDate()
        {
            String endDate = "";
            try
            {
                // Like the start date, the end date is passed through unchanged.
                endDate = Bramero_cert.getEndDate();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return endDate;
        }// end of GetCertEndDate



        /// <summary>
        /// 取得2048憑證OID訊息
        /// </summary>
        /// <returns>傳回OID訊息</returns>
        public String GetGCAOID()
        {
            String OID = "";
            try
            {
                // The value returned is whatever Bramero_cert.getCitizenID gives.
                OID = Bramero_cert.getCitizenID();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return OID;
        }// end of GetGCAOID


        /// <summary>
        /// 取得統一編號訊息
        /// </summary>
        /// <returns>傳回統一編號訊息</returns>
        public String GetGCAOrganizationID()
        {
            String OID = "";
            try
            {
                // Same source as GetCertSubjectO. The two methods differ only in name.
                OID = Bramero_cert.getOrganizationID();
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return OID;
        }// end of GetGCAOrganizationID


        /// <summary>
        /// 取得第N張憑證訊息
        /// </summary>
        /// <param name="index">索引值</param>
        /// <returns>傳回第N張憑證訊息</returns>
        public Object GetCertificateAt(int index)
        {
            // Stays null when the index is past the end, when no certificates are stored, or when
            // an exception occurs.
            Object CertAt = null;
            try
            {
                // A null BRAMERO_certificates throws here, and the general catch turns that into a
                // null result with errorMessage set.
                Type objType = BRAMERO_certificates.GetType();

                // The type must match exactly. The byte[] stored by SignDataByPFXData is not
                // Object[], so it takes the else branch.
                if (objType == typeof(Object[]))
                {
                    Object[] packet = (Object[])BRAMERO_certificates;
                    // Only the upper bound is checked. For a 3-element array, index 3 leaves the
                    // result null. A negative index makes the array access throw, and the general
                    // catch turns that into a null result with an error message.
                    if (index < packet.Length)
                        CertAt = packet[index];
                }
                else
                {
                    // A value that is not an Object[], such as the byte[] from SignDataByPFXData,
                    // is returned whole for every index. For example, index 0 and index 5 return
                    // the same object.
                    CertAt = BRAMERO_certificates;
                }
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return CertAt;
        }// end of GetCertificateAt


        /// <summary>
        /// 取得目前憑證長度訊息
        /// </summary>
        /// <returns>回傳憑證長度</returns>
        private int GetCertificatesLength()
        {
            // Never throws: every failure, and every unmatched type, gives 0.
            int len = 0;
            try
            {
                // Null and the empty string both count as no certificates before the type is
                // looked at.
                if (BRAMERO_certificates != null && !BRAMERO_certificates.Equals(""))
                {
                    // Matches on the full type name. A String counts as 1 and an Object[] counts
                    // its elements, so a 3-element array gives 3. The byte[] from
                    // SignDataByPFXData has the type name System.Byte[], matches neither case and
                    // gives 0.
                    switch (BRAMERO_certificates.GetType().ToString())
                    {
                        case "System.String":
                            len = 1;
                            break;
                        case "System.Object[]":
                            Object[] signature = (Object[])BRAMERO_certificates;
                            len = signature.Length;
                            break;
                    }
                }
            }
            catch (Exception)
            {
            }

            // A failure inside the try is silently swallowed here, with no error message recorded.
            return len;
        }// end of GetCertificatesLength


        /// <summary>
        /// 依憑證內容進行資料加密處理
        /// </summary>
        /// <param name="data">加密資料</param>
        /// <param name="certlist">憑證物件</param>
        /// <param name="envDataType">編碼型態</param>
        /// <param name="certMode">憑證模式</param>
        /// <returns>是否操作成功</returns>
        public bool EncodeByCert(Object data, String certlist, String envDataType = "2", int certMode = 0)
        {
            // The encrypted result is not returned. Callers read it from BRAMERO_envEncodedData.
            bool flag = false;
            try
            {
                // InternalHelper does the encryption for the given certificate list and certMode
                // and hands back raw bytes.
                byte[] result = InternalHelper.EncodeByCert(data, certlist, certMode);
                // The raw bytes are converted to the format named by envDataType, default "2",
                // before being cached.
                BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, result);
                flag = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }


        /// <summary>
        /// 依憑證內容進行檔案加密處理
        /// </summary>
        /// <param name="inputFile">待加密檔名</param>
        /// <param name="certlist">憑證物件</param>
        /// <param name="outputFile">加密後檔名</param>
        /// <param name="CMS_DATA_TYPE">加密選項</param>
        /// <param name="SECRET_KEY_ALG">加密演算法</param>
        /// <returns>是否操作成功</returns>
        public bool EncodeFileByCert(String inputFile, String certlist, String outputFile, int CMS_DATA_TYPE = 0, int SECRET_KEY_ALG = 1)
        {
            // Only a success flag comes back. The encrypted output is whatever InternalHelper
            // writes to outputFile.
            bool flag = false;
            try
            {
                // The file paths, data type and algorithm numbers are passed through unchanged.
                // Their defaults are 0 and 1.
                InternalHelper.EncodeFileByCert(inputFile, certlist, outputFile, CMS_DATA_TYPE, SECRET_KEY_ALG);
                flag = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }


        /// <summary>
        /// 取得卡片訊息
        /// </summary>
        /// <param name="sProperty">欲查詢之屬性</param>
        /// <param name="propertyValue">屬性值</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public bool GetTokenInfo(String sProperty, ref String propertyValue)
        {
            // On failure propertyValue keeps the caller's value, because it is assigned only after
            // the call succeeds.
            bool flag = false;

            try
            {
                // Token queries need a prior initialization that set initFlag. Without it the
                // BrameroException below is caught, and the method returns false with the
                // card-not-initialized message.
                if (!initFlag)
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                
                // The meaning of sProperty is left entirely to InternalHelper.GetTokenInfo.
                propertyValue = InternalHelper.GetTokenInfo(sProperty);

                flag = true;

            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }

        /// <summary>
        /// 取得卡片Atr訊息
        /// </summary>
        /// <param name="atrArray">Atr訊息結果</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public bool GetAtrs(ref Object atrArray)
        {
            // The result is returned through atrArray and also cached for GetCardAtrAt.
            bool flag = false;

            try
            {
                // atrArray is assigned before the null check. When no card is found, the caller's
                // ref therefore ends up null even though the method returns false.
                atrArray = InternalHelper.GetAtrs();
                // A null ATR list is turned into the no-IC-card error.
                if (atrArray == null)
                    throw new BrameroException(MessageResource.ERROR_NO_IC_CARD);

                // Updated only on success, so GetCardAtrAt and GetCardAtrsLength see the last
                // non-null list.
                BRAMERO_CardATRs = atrArray;

                flag = true;

            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;

        }// end of GetAtrs


        /// <summary>
        /// 取得第N個卡片Atr訊息
        /// </summary>
        /// <param name="index">索引值</param>
        /// <returns>傳回第N個卡片Atr訊息</returns>
        /// 20111028 add!!
        public Object GetCardAtrAt(int index)
        {
            // Null when the index is past the end, when no ATRs have been cached, or on error.
            Object CardAtrAt = null;
            try
            {
                // Before any successful GetAtrs call the field is null. GetType then throws, and
                // the general catch returns null with errorMessage set.
                Type objType = BRAMERO_CardATRs.GetType();

                if (objType == typeof(Object[]))
                {
                    Object[] packet = (Object[])BRAMERO_CardATRs;
                    // As in GetCertificateAt, a negative index throws, and the catch turns it into
                    // a null result.
                    if (index < packet.Length)
                        CardAtrAt = packet[index];
                }
                else
                {
                    // A cached value that is not an Object[] is returned whole, whatever the
                    // index.
                    CardAtrAt = BRAMERO_CardATRs;
                }
            }
            catch (BrameroException exp)
            {
                errorMessage = exp.Message;
                kernelErrorMessage = exp.Message;
            }
            catch (Exception exp)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(exp.Message, thisMethodName);
            }

            return CardAtrAt;

        }// end of GetCardAtrAt


        /// <summary>
        /// 取得目前的卡片Atr數量
        /// </summary>
        /// <returns>回傳卡片Atr數量</returns>
        private int GetCardAtrsLength()
        {
            // This has no try block, so a null BRAMERO_CardATRs throws to the caller. A String
            // counts as 1 and other types count as 0.
            switch (BRAMERO_CardATRs.GetType().ToString())
            {
                case "System.String":
                    return 1;
                case "System.Object[]":
                    Object[] cardAtr = (Object[])BRAMERO_CardATRs;
                    // For example, a two-element ATR array gives 2.
                    return cardAtr.Length;
            }

            // Reached for any cached type other than String or Object[].
            return 0;

        }// end of GetCardAtrsLength



        /// <summary>
        /// 取得讀卡機並回傳卡片類型
        /// </summary>
        /// <returns>卡片類型陣列字串</returns>
        /// 20111028 add!!
        public String GetCardType()
        {
            //clear ErrorMessage
            clearErrorMessages();

            // The result is the empty string when no card types are found or when any step fails.
            String cardType = "";
            try
            {
                //取得ATR並判斷卡種
                Object[] AtrArray = InternalHelper.GetAtrs();
                // The ATRs are read again for this call. Unlike GetAtrs, there is no null check
                // and BRAMERO_CardATRs is not updated.
                Object[] cardTypeArray = InternalHelper.GetCardType(AtrArray);

                //將ARES卡種陣列依序轉換成String
                String cardName = "";
                // Joins the card type names with commas, so ["A","B"] gives "A,B". Because the
                // test is on cardName being empty, a leading empty name is dropped without a
                // comma: ["","B"] gives "B".
                int cardTypeArrayLength = cardTypeArray.Length;
                for (int i = 0; i < cardTypeArrayLength; i++)
                {
                    if (String.IsNullOrEmpty(cardName))
                        cardName = (String)cardTypeArray[i];
                    else
                        cardName = cardName + "," + (String)cardTypeArray[i];
                }

                // Assigned only after the whole loop completes, so a cast failure partway through
                // still returns the empty string.
                cardType = cardName;

            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return cardType;

        }// end of GetCardType


        /// <summary>
        /// 取得讀卡機並將卡片ID回傳
        /// </summary>
        /// <returns>傳回卡片ID</returns>
        /// 20111028 add!!
        public String GetCardID()
        {
            //clear ErrorMessage
            clearErrorMessages();

            // The progress form is always created, but it is only shown when waitingDialogFlag is
            // set. The outer finally hides it if it was shown and always disposes of it.
            LoadForm loadForm = new LoadForm();
            if (waitingDialogFlag)
                loadForm.Show();

            try
            {
                // Progress goes through 10, 30, 50 and 100 as detection, slot choice and the ID
                // read complete.
                loadForm.progressSetValue(10);

                String cardID = "";
                // When the card is not yet initialized, this branch detects the driver,
                // initializes HiCOS if needed, reads the ID and then calls Finalize. Errors are
                // caught inside it, so the method returns the empty ID with errorMessage set.
                if (!initFlag)
                {
                    try
                    {
                        // Stored in the driverInfo field, so the initialized branch can reuse the
                        // detected driver on later calls.
                        BrameroDriver bramero = new BrameroDriver();

                        //偵測ATR後取得卡片驅動程式
                        driverInfo = bramero.GetDriverInfoByDetectATR();

                        loadForm.progressSetValue(30);



                        //for HiCOS
                        if (driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HICOS))
                        {
                            //如果使用者取消,需顯示使用者CANCEL訊息
                            if (String.IsNullOrEmpty(driverInfo.Driver))
                                throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);


                            // The slot chosen for the driver is the one passed to InitToken. For
                            // HiCOS, token initialization comes before the ID is read.
                            int slotID = InternalHelper.chooseSlot(driverInfo.Driver);


                            loadForm.progressSetValue(50);

                            InternalHelper.InitToken(slotID);


                        }

                        //for HCA
                        if (driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_PCSC))
                        {
                            // HCA over PC/SC reads the serial directly from the reader. RS232 uses
                            // the serial cached on Bramero_HCA.
                            cardID = Bramero_HCA.AtxGetHCACardSNByPCSCReader();
                        }
                        else if (driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_RS232))
                        {
                            // Reads the serial number already held on Bramero_HCA. No reader call
                            // is made.
                            cardID = Bramero_HCA.Bramero_HCA_CardSN;
                        }
                        else
                        {
                            // For every other driver, the ID is read by driver name.
                            cardID = InternalHelper.GetCardIDWithoutHCA(driverInfo.Name);
                        }

                        // Set after the ID has been obtained, just before the inner finally calls
                        // Finalize.
                        loadForm.progressSetValue(100);

                    }
                    catch (BrameroException e)
                    {
                        errorMessage = e.Message;
                        kernelErrorMessage = e.Message;
                    }
                    catch (Exception e)
                    {
                        String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                        errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                        kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                    }
                    finally
                    {
                        //結束後呼叫Finalize()
                        Finalize();
                    }

                }
                else//已初始化時不需再進行initialize
                {
                    // This branch has no catch of its own, so an exception here leaves GetCardID
                    // after the dialog is cleaned up. Only the RS232 HCA driver uses the cached
                    // serial. Every other driver name, HCA over PC/SC included, goes to
                    // GetCardIDWithoutHCA.
                    if (driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_RS232))
                        cardID = Bramero_HCA.Bramero_HCA_CardSN;
                    else
                        cardID = InternalHelper.GetCardIDWithoutHCA(driverInfo.Name);
                }
                // An empty string here means the not-initialized branch failed, and errorMessage
                // says why.
                return cardID;
            }
            finally
            {
                if (waitingDialogFlag)
                    loadForm.Hide();

                // Disposed of on every path, whether or not the form was shown.
                loadForm.Dispose();
            }
        }// end of GetCardID


        /// <summary>
        /// 依禁制內容資料進行編碼動作
        /// </summary>
        /// <param name="data">欲加密之資料物件</param>
        /// <param name="B64TSRequest">回傳之時戳請求-Base64編碼</param>
        /// <param name="envDataType">資料編碼型態</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public int EncodeTSRequest(Object data, ref String B64TSRequest, String envDataType = "2")
        {
            // 1 means failure and 0 means success, matching the other timestamp methods.
            int flag = 1;

            try
            {
                // envDataType, default "2", decides how data is turned into the bytes to be
                // timestamped.
                byte[] sourceData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, data);

                //取得預計的時戳請求
                BrameroTimeStampHelper tsHelper = new BrameroTimeStampHelper();
                // The request comes back Base64-encoded. It is both returned and cached in
                // BRAMERO_tsRequestB64, and is meant to be passed to SendTSRequestToTSServer.
                B64TSRequest = tsHelper.EncodeTSRequest(sourceData);
                BRAMERO_tsRequestB64 = B64TSRequest;
                flag = 0;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }


        /// <summary>
        /// 發送時戳請求訊息至TSServer的封裝處理
        /// </summary>
        /// <param name="tsServerURL">TSServer所在的Url地址</param>
        /// <param name="B64TSRequest">時戳請求封包</param>
        /// <param name="tsResponseDataB64">時戳回覆封包</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public int SendTSRequestToTSServer(String tsServerURL, String B64TSRequest, ref String tsResponseDataB64)
        {
            int flag = 1;
            try
            {
                // The Base64 request is decoded to raw bytes before posting, so the server
                // receives binary. Input that is not Base64 throws before any network call.
                byte[] tsRequest = BrameroUtility.DecodeBase64(B64TSRequest);
                // The response bytes are re-encoded to Base64 below, ready for decodeTSResponse.
                byte[] tsResponse = HttpHelper.PostByteArrayToServer(tsServerURL, tsRequest);
                tsResponseDataB64 = BrameroUtility.EncodeBase64(tsResponse);
                // Cached, as well as returned through the ref parameter.
                BRAMERO_tsResponseDataB64 = tsResponseDataB64;
                flag = 0;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }// end of SendTSRequestToTSServer



        /// <summary>
        /// 解譯並取得TSResponse封裝處理訊息
        /// </summary>
        /// <param name="tsResponseDataB64">資料來源</param>
        /// <param name="SignedTime">簽章時間</param>
        /// <param name="SignerCertB64">簽章憑證</param>
        /// <param name="SignedDataB64">簽章資料</param>
        /// <returns>是否操作成功訊息</returns>
        /// 20111028 add!!
        public int decodeTSResponse(String tsResponseDataB64,
                                        ref String SignedTime,
                                            ref String SignerCertB64,
                                                ref String SignedDataB64)
        {
            int flag = 1;

            try
            {
                //Output the content of the response.
                BrameroTimeStampHelper tsHelper = new BrameroTimeStampHelper();
                // Must run before the getters below, which read what this call decoded.
                tsHelper.DecodeTSRespDataB64(tsResponseDataB64);

                // The outputs are filled in order. If a later getter throws, the earlier outputs
                // and their cached fields are already set and the later ones keep their old
                // values.
                SignedDataB64 = tsHelper.GetTSTDataB64();
                BRAMERO_tsSignedDataB64 = SignedDataB64;

                // The signing time string is taken as the helper returns it.
                SignedTime = tsHelper.GetSignedDataTime();
                BRAMERO_tsSignedTime = SignedTime;

                // The signer certificate from the response, Base64-encoded.
                SignerCertB64 = tsHelper.GetSignerCertB64();
                BRAMERO_tsSignerCertB64 = SignerCertB64;

                // Reached only after all three outputs and their fields are set.
                flag = 0;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }// end of decodeTSResponse


        /// <summary>
        /// 發送時戳驗證請求到VA帳號目錄,以驗證封包有效性
        /// </summary>
        /// <param name="B64SignedData">簽章封包</param>
        /// <param name="vaURL">VA帳號目錄位置</param>
        /// <param name="Comment">留言</param>
        /// <param name="verifyResult">驗證結果</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public int VerifyB64SignedDataByVAServer(String B64SignedData, String vaURL, String Comment, ref String verifyResult)
        {
            int flag = 1;
            try
            {
                //製作POST封包
                String parameterStr = "base64P7File=" + HttpHelper.UrlEncode(B64SignedData) + "&comment=" + HttpHelper.UrlEncode(Comment);
                // The body is form-encoded with two fields, base64P7File and comment. Both are
                // URL-encoded so that Base64 characters such as '+', '/' and '=' arrive intact.
                // verifyResult is the server's reply text, returned without interpretation, and 0
                // means only that the post completed.
                verifyResult = HttpHelper.PostParameterToServer(vaURL, parameterStr);
                flag = 0;

            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }// end of VerifyB64SignedDataByVAServer


        /// <summary>
        /// 封裝進行驗證串接處理
        /// ex:
        ///    data -->encodeTSRequest --> #發送時戳請求到TSServer# --> get timestamp response, get the signed data
        ///     --> #將signed data送至VerifyServlet# --> #發送時戳驗證請求到VA帳號目錄#, done!
        /// </summary>
        /// <param name="data">加密資料-String</param>
        /// <param name="tsServerURL">TSServer所在的Url路徑</param>
        /// <param name="vaURL">Va帳號目錄位置</param>
        /// <param name="Comment">留言</param>
        /// <param name="verifyResult">驗證結果</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public int encodeAndVerifyTS(String data, String tsServerURL, String vaURL, String Comment, ref String verifyResult)
        {
            // Runs the request, response and verification steps in one call. Unlike the separate
            // methods, it does not update any of the BRAMERO_ts* fields.
            int flag = 1;
            try
            {
                //wideChar to Byte will get the same result like system.text
                byte[] srcData = BrameroUtility.WideCharToByteArray(data);

                BrameroTimeStampHelper tsHelper = new BrameroTimeStampHelper();
                // The Base64 request is decoded again below, so only raw bytes are posted to the
                // timestamp server.
                String tsRequestB64 = tsHelper.EncodeTSRequest(srcData);

                byte[] tsRequest = BrameroUtility.DecodeBase64(tsRequestB64);
                byte[] tsResponse = HttpHelper.PostByteArrayToServer(tsServerURL, tsRequest);
                // The response is converted to Base64 because DecodeTSRespDataB64 takes Base64
                // input.
                String tsResponseB64 = BrameroUtility.EncodeBase64(tsResponse);

                // The return value is not inspected here. Only an exception stops the chain before
                // the VA post.
                tsHelper.DecodeTSRespDataB64(tsResponseB64);
                String base64P7File = tsHelper.GetTSTDataB64();

                // Same two-field form body as VerifyB64SignedDataByVAServer, using the token data
                // decoded from the response.
                String parameterStr = "base64P7File=" + HttpHelper.UrlEncode(base64P7File) + "&comment=" + HttpHelper.UrlEncode(Comment);

                // verifyResult holds the VA server's raw reply, and 0 means the whole chain ran
                // without throwing.
                verifyResult = HttpHelper.PostParameterToServer(vaURL, parameterStr);
                flag = 0;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return flag;
        }// end of encodeAndVerifyTS


        /// <summary>
        /// 驗證時戳回復值的有效性
        /// </summary>
        /// <param name="tsResponseDataB64">時戳封包資料-Base64編碼</param>
        /// <param name="tsContentData">時戳內容(秒數)資料</param>
        /// <param name="envDataType">資料編碼型態</param>
        /// <returns>是否操作成功</returns>
        /// 20111028 add!!
        public bool VerifyTSResponse(String tsResponseDataB64, Object tsContentData, String envDataType = "2")
        {
            bool flag = false;

            try
            {
                // envDataType, default "2", decides how the expected content is turned into bytes.
                byte[] srcData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, tsContentData);

                BrameroTimeStampHelper tsHelper = new BrameroTimeStampHelper();
                // The expected content is set on the helper before decoding, so it is in place
                // when DecodeTSRespDataB64 runs.
                tsHelper.SetContentData(srcData);

                // True only when decoding returns 0. Any other return value gives false without
                // setting errorMessage.
                if (tsHelper.DecodeTSRespDataB64(tsResponseDataB64).Equals(0))
                    flag = true;

            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }



            return flag;
        }



        /// <summary>
        /// 取得HCA內證號的訊息
        /// </summary>
        /// <returns>傳回證號訊息</returns>
        public String GetHCACardInfoID()
        {
            // The empty string is returned when Bramero_HCA is null, because the access below
            // throws into the general catch.
            String id = "";
            try
            {
                // Returns the value already cached on Bramero_HCA. No card access happens here.
                id = Bramero_HCA.Bramero_HCA_CardInfoID;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String thisMethodName = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, thisMethodName);
            }

            return id;
        }

    }// end of class AtxClient
}// end of namespace LorleMex
