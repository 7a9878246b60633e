/*
 * Exposes card reading, PKCS7 and token-signing operations of AtxClient as calls that return a
 * bool or a string. Each public method wraps its work in a try whose catches copy a message into
 * errorMessage and kernelErrorMessage and leave the default result, false or an empty string.
 * Health insurance getters read properties of Bramero_HCA; health identity getters read
 * Bramero_HealthIDCard after ReadHealthIDCardInfo has asked it to read the card. PKCS7 and signing
 * methods put their outputs in BRAMERO_* fields, so callers check the bool and then read those
 * fields. Protect blocks in a polling loop that hides or disables a window while the card is out,
 * until DisableProtect sets the stop flags.
 */
using LorleMex;
using System;
using JalmeRo.model;
using JalmeRo.helper;
using JalmeRo.common;
using System.Windows.Forms;
using System.Threading;
using System.Diagnostics;
using System.Timers;
using JalmeRo;

namespace LorleMex
{
    public partial class AtxClient : IObjectSafety
    {
        #region functions

        #region HCA functions

        /// <summary>
        /// Return number of Health Insurance Card version
        /// </summary>
        /// <returns></returns>
        public string GetHCACardVersion()
        {
            // The empty string is what callers get when reading the property throws. This method
            // does not clear errorMessage on success, so an empty value and a failure are told
            // apart only through the error fields.
            string result = "";
            try
            {
                // Bramero_HCA_CardVersion is turned into text with ToString. If it is a null
                // reference, the call throws, the general catch records the error and the result
                // stays empty.
                result = Bramero_HCA.Bramero_HCA_CardVersion.ToString();
            }
            catch (BrameroException ae)
            {
                // On this path the exception's message is copied unchanged into both error fields;
                // no friendly rewrite is applied.
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                // Frame 0 of a stack trace built here is the running method, so this yields its
                // name, which ErrorCodeHelper combines with the exception text; both fields get
                // the same text built the same way, and every catch below repeats this pattern.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // Success and failure both reach this single return; only the error fields tell them
            // apart.
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Type
        /// </summary>
        /// <returns></returns>
        public string GetHCACardType()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_CardType.ToString();
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Serial Number
        /// </summary>
        /// <returns></returns>
        public string GetHCACardSN()
        {
            string result = "";
            try
            {
                // The serial number is taken as the property's string without ToString, so a null
                // property value is returned as null rather than as an empty string.
                result = Bramero_HCA.Bramero_HCA_CardSN;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card issue date
        /// </summary>
        /// <returns></returns>
        public string GetHCAIssueDate()
        {
            string result = "";
            try
            {
                // No parsing or formatting is done here, so the date layout is exactly what
                // Bramero_HCA produces.
                result = Bramero_HCA.Bramero_HCA_IssueDate;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card effective begin date
        /// </summary>
        /// <returns></returns>
        public string GetHCABeginDate()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_BeginDate;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card effective end date
        /// </summary>
        /// <returns></returns>
        public string GetHCAEndDate()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_EndDate;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card key size
        /// </summary>
        /// <returns></returns>
        public string GetHCACardKeySize()
        {
            string result = "";
            try
            {
                // Like version and type, the key size goes through ToString, so a numeric size
                // such as 1024 reaches the caller as the text "1024".
                result = Bramero_HCA.Bramero_HCA_KeySize.ToString();
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// decode HCA Resident Record Data, if Successful return true, if fail return false.
        /// </summary>
        /// <returns></returns>
        public bool DecodeHCAPersonRecordData()
        {
            // Starting at false means that both a missing buffer and an exception come out as
            // failure.
            Boolean result = false;
            try
            {
                // The only test is that Bramero_HCA.byBasicData is non-null. Nothing is read out
                // of it and no state changes, so true says data is present, not that its contents
                // are valid.
                if (Bramero_HCA.byBasicData != null)
                {
                    result = true;
                }
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance  Card Person Name 
        /// </summary>
        /// <returns></returns>
        public string GetHCAPersonCHTName()
        {
            string result = "";
            try
            {
                // The return inside try gives the same value as falling through to the last
                // return; if the property throws, the assignment never happens and the result
                // stays empty.
                result = Bramero_HCA.Bramero_HCA_PersonCHTName;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of  Health Insurance  Card English name
        /// </summary>
        /// <returns></returns>
        public string GetHCAPersonENGName()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_PersonENGName;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Person gender
        /// </summary>
        /// <returns></returns>
        public string GetHCAPersonSEX()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_PersonSEX;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Person Birthday
        /// </summary>
        /// <returns></returns>
        public string GetHCAPersonBirthday()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_PersonBirthday;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance  Person ID
        /// </summary>
        /// <returns></returns>
        public string GetHCAPersonID()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_PersonID;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Person Type
        /// </summary>
        /// <returns></returns>
        public string GetHCAPersonType()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_PersonType;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// decode  Health Insurance  Card Institution record Data, if Successful return true, if fail return false.
        /// </summary>
        /// <returns></returns>
        public bool DecodeHCAHospitalRecordData()
        {
            Boolean result = false;
            try
            {
                // Tests the same byBasicData buffer as DecodeHCAPersonRecordData, so for the same
                // state of Bramero_HCA the two methods give the same answer.
                if (Bramero_HCA.byBasicData != null)
                {
                    result = true;
                }
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Hospital ID
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalID()
        {
            string result = "";
            try
            {
                // Institution values are read straight from Bramero_HCA properties, as the person
                // values are; nothing in these getters calls DecodeHCAHospitalRecordData first.
                result = Bramero_HCA.Bramero_HCA_HospitalID;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Institution name
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalName()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalName;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of health Insurance Card Hospital Serial Number
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalCardSequenceNumber()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalCardSequenceNumber;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Institution Type 1
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalType1()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalType1;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Institution Type 2
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalType2()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalType2;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Institution Address
        /// </summary>
        public string GetHCAHospitalAddress()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalAddress;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Return number of Health Insurance  Card Hospital Phone Number
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalTel()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalTel;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }

            return result;
        }

        /// <summary>
        /// Return number of Health Insurance Card Institution Owner
        /// </summary>
        /// <returns></returns>
        public string GetHCAHospitalOwner()
        {
            string result = "";
            try
            {
                result = Bramero_HCA.Bramero_HCA_HospitalOwner;
                return result;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }
        #endregion

        #region  HCD functions

        /// <summary>
        ///  read Health Identity Card internal data
        /// </summary>
        /// <returns></returns>
        public bool ReadHealthIDCardInfo()
        {
            // No value from the read call is used, so only an exception turns this result false.
            Boolean result = false;
            try
            {
                // The read call is made here only; the GetHealthIDCardInfo* getters below make no
                // read call of their own and return whatever Bramero_HealthIDCard's properties
                // hold when they are called.
                Bramero_HealthIDCard.ReadHealthIDCardInfo();
                result = true;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Get Health Identity Card SN
        /// </summary>
        /// <returns></returns>
        public string GetHealthIDCardInfoSN()
        {
            string result = "";
            try
            {
                // The property value is returned directly, so a null value passes through as null,
                // and an empty string means either an empty value or a caught error.
                result = Bramero_HealthIDCard.Bramero_HealthID_CardInfoSN;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Get Health Identity Card Name
        /// </summary>
        /// <returns></returns>
        public string GetHealthIDCardInfoName()
        {
            string result = "";
            try
            {
                result = Bramero_HealthIDCard.Bramero_HealthID_CardInfoName;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Get Health Identity Card Persion ID
        /// </summary>
        /// <returns></returns>
        public string GetHealthIDCardInfoPersonID()
        {
            string result = "";
            try
            {
                result = Bramero_HealthIDCard.Bramero_HealthID_CardInfoPersonID;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Get Health Identity Card Birthday
        /// </summary>
        /// <returns></returns>
        public string GetHealthIDCardInfoBirthday()
        {
            string result = "";
            try
            {
                result = Bramero_HealthIDCard.Bramero_HealthID_CardInfoBirthday;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Get Health Identity Card Gender
        /// </summary>
        /// <returns></returns>
        public string GetHealthIDCardInfoSEX()
        {
            string result = "";
            try
            {
                result = Bramero_HealthIDCard.Bramero_HealthID_CardInfoSEX;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// Get Health Identity Card Issue Date
        /// </summary>
        /// <returns></returns>
        public string GetHealthIDCardInfoIssueDate()
        {
            string result = "";
            try
            {
                result = Bramero_HealthIDCard.Bramero_HealthID_CardInfoIssueDate;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }
        #endregion

        #region common functions

        /// <summary>
        ///  PKCS7 封裝
        /// </summary>
        /// <param name="content"></param>
        /// <param name="binSig"></param>
        /// <param name="binCert"></param>
        /// <param name="envDataType">Output envelopePKCS7 Data format : 0(Binary) / 1(Base64) / 2(String, default)"</param>
        /// <returns></returns>
        public Boolean EncodeP7(string content, object binSig, object binCert, string envDataType="2")
        {
            Boolean result = false;
            try
            {
                // Both arguments are cast to object[]. Any other runtime type, including a plain
                // byte[], throws InvalidCastException and ends in the general catch with false.
                byte [] bSig=BrameroUtility.ObjectToByte((object[])binSig);
                byte [] bCert=BrameroUtility.ObjectToByte((object[])binCert);

                // A new helper is made on every call, so no PKCS7 state carries over from one
                // EncodeP7 call to the next.
                BrameroPKCS7Helper Bramero_P7 = new BrameroPKCS7Helper();
            
                // The helper combines the content string with the given signature and certificate
                // bytes into one PKCS7 byte array.
                byte[] SignedData = Bramero_P7.EncodePKCS7(content, bSig,bCert);

                // The signed data is stored in the format chosen by envDataType, not returned.
                // Callers read BRAMERO_p7SignedData after a true result.
                BRAMERO_p7SignedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, SignedData);

                // result turns true only after BRAMERO_p7SignedData has been assigned; on any
                // failure that field keeps the value from an earlier call.
                result = true;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        ///  PKCS7 解封裝
        /// </summary>
        /// <param name="P7Package"></param>
        /// <param name="envDataType">Input envelopePKCS7 Data format : 0(Binary) / 1(Base64) / 2(String, default)"</param>
        /// <returns></returns>
        public Boolean DecodeP7(object P7Package, string envDataType="2")
        {
            Boolean result = false;
            try
            {
                // The package is read as bytes according to the format code in envDataType, the
                // reverse of the conversion EncodeP7 applies on output. A failure here happens
                // before any BRAMERO_* field is changed.
                byte[] SignedData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, P7Package);

                BrameroPKCS7Helper Bramero_P7Helper = new BrameroPKCS7Helper();
                // The content and certificate getters below are called on this same instance,
                // after this decode.
                Bramero_P7Helper.DecodePKCS7(SignedData);

                // BRAMERO_content and its wide-character form are set before the certificate loop.
                // If collecting certificates fails, these two are already updated while
                // BRAMERO_certificates still holds the previous call's value.
                BRAMERO_content=Bramero_P7Helper.GetPKCS7Content();
                BRAMERO_contentToWideChar = Bramero_P7Helper.GetPKCS7WideCharContent();

                object[] byteCert = Bramero_P7Helper.GetPKCS7Certs();
                int certSize = byteCert.Length;
                object[] base64Cert = new Object[certSize];
                // There is one output slot per certificate, in the order the helper returns them;
                // with no certificates the loop does not run and an empty array is published. Each
                // entry is cast to byte[], so an entry of another type throws.
                for (int i = 0; i < certSize; i++)
                {
                    // Each certificate is hex-encoded, even though the array is named base64Cert.
                    // Callers of BRAMERO_certificates receive hex strings.
                    base64Cert[i] = BrameroUtility.EncodeHex((byte[])byteCert[i]);
                }
                BRAMERO_certificates = base64Cert;

                result = true;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        ///  驗章
        /// </summary>
        /// <param name="P7Package"></param>
        /// <param name="isVerifyCert"></param>
        /// <param name="rootcert"></param>
        /// <param name="envDataType">Input envelopePKCS7 Data format : 0(Binary) / 1(Base64) / 2(String, default)"</param>
        /// <returns></returns>
        public Boolean VerifyP7(object P7Package, Boolean isVerifyCert=false, string rootcert="", string envDataType="2")
        {
            Boolean result = false;
            try
            {
                // The same SignedData bytes are used for the signature check and, when requested,
                // for extracting the certificate.
                byte[] SignedData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, P7Package);
                BrameroPKCS7Helper Bramero_P7Helper = new BrameroPKCS7Helper();
                // No value from this call is read, so a failed signature check can make the method
                // return false only by throwing; reaching the next line counts as a passed
                // signature.
                Bramero_P7Helper.VerifyP7(SignedData);

                // With isVerifyCert false, rootcert is ignored and the result depends only on the
                // signature step.
                if (isVerifyCert)
                {
                    // In this branch decoding is done only to get at the embedded certificates.
                    Bramero_P7Helper.DecodePKCS7(SignedData);//解二代資料

                    object[] byteCert = Bramero_P7Helper.GetPKCS7Certs();//從Singed Data中取出證書
                    // Only the first embedded certificate is checked. It is converted to Base64
                    // for a new BrameroCertHelper in Base64 format, which replaces whatever
                    // Bramero_cert held before; an empty certificate list makes index 0 throw,
                    // which yields false.
                    Bramero_cert = new BrameroCertHelper(BrameroCertHelper._CERT_FORMAT_BASE64, BrameroUtility.EncodeBase64((byte[])byteCert[0]));
                    // rootcert is Base64-decoded to bytes, and validate's answer becomes the
                    // method's result directly. A certificate that fails validation without
                    // throwing gives false with no error message set.
                    result = Bramero_cert.validate(BrameroUtility.DecodeBase64(rootcert));//驗證憑證
                }
                else
                {
                    result = true;
                }
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        #endregion

        #region common functions: IC protect
        /// <summary>
        /// IC Card protect function
        /// protectMode :
        /// 0: hide the window while the IC card is removed, show it again when the same card is inserted (default)
        /// 1: disable the window while the IC card is removed, enable it again when the same card is inserted
        /// False : Execute Fail
        /// True : Execute Success
        /// </summary>
        public Boolean Protect(string protectMode)
        {
            Boolean result = false;
            try
            {
                // If the card layer has not been initialized, Protect fails with the
                // not-initialized message and returns false without touching any window.
                if (!initFlag)
                {
                    throw new BrameroException(JalmeRo.MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                // An empty mode becomes "0", which hides the window. A null protectMode throws
                // NullReferenceException here and Protect returns false. Any value other than "1",
                // such as "2", takes the hide branch in the wait loops.
                if (protectMode.Equals(""))
                {
                    protectMode = "0";
                }

                // The card ID read now is the reference that WaitForInsert compares against after
                // each insertion; only a card that gives the same ID brings the window back.
                string protectID = InternalHelper.GetCardIDWithoutHCA(driverInfo.Name);

                // A null result means no card and ends Protect with the no-card error. Otherwise
                // only the first entry is used.
                object[] objATRs = InternalHelper.GetAtrs();
                if (objATRs != null)
                {
                    // The first ATR with "A5" appended, not the bare ATR, is the value that
                    // BrameroUtility.WaitForRemove and WaitForInsert receive on every poll.
                    string strATR = objATRs[0] + "A5";
                    // hwCurrWin is a shared field. The wait loops hide, disable, show or enable
                    // whatever handle it holds, so it has to be set before WaitForRemove starts.
                    hwCurrWin = GetFocus();
                    // The focused handle is replaced by its ancestor with flag 2, GA_ROOT in Win32
                    // GetAncestor, so the whole root window is hidden or disabled rather than only
                    // the focused control.
                    hwCurrWin = GetAncestor(hwCurrWin, 2);

                    // This call blocks the calling thread. It returns only when a stop flag ends
                    // the loop it is in, or when an exception escapes the loops. Removal and
                    // insertion alternate because WaitForRemove and WaitForInsert call each other.
                    WaitForRemove(strATR, protectMode, protectID);
                }
                else
                {
                    throw new BrameroException(JalmeRo.MessageResource.ERROR_NO_IC_CARD);
                }
                // Reached once the wait chain unwinds, normally after DisableProtect has set the
                // stop flags. An exception from inside the loops, such as a failed card ID read,
                // skips this line and gives false.
                result = true;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return result;
        }

        /// <summary>
        /// wait for remove
        /// </summary>
        /// <param name="ATR"></param>
        /// <param name="protectMode"></param>
        /// <param name="protectID"></param>
        private void WaitForRemove(object ATR, string protectMode = "0", string protectID = "")
        {
            // The flag is read once per pass, before each poll, so a stop request takes effect
            // only after the poll in progress returns. When the flag is set the loop ends and the
            // method returns, leaving the window as it is.
            while (!stopRemoveTimer)
            {
                // A return value of 10 from BrameroUtility.WaitForRemove means "keep waiting". Any
                // other value is treated as the card having been removed, so an error code also
                // hides or disables the window.
                if (BrameroUtility.WaitForRemove(ATR).Equals(10))
                {
                    // The timer is created and its interval set, but it is never started, so the
                    // interval does not pace this loop. The waiting time comes only from
                    // BrameroUtility.WaitForRemove.
                    System.Timers.Timer insertTimer = new System.Timers.Timer();
                    insertTimer.Interval = 1000;
                    // Pumping pending window messages here keeps the host responsive between
                    // polls. It also lets a DisableProtect call set the stop flags while this loop
                    // is running. Each poll that ends with "keep waiting" goes round the loop again.
                    Application.DoEvents();
                }
                else
                {
                    // Mode "1" gives the window focus and then disables it, so it stays visible
                    // but takes no input. Every other mode hides it with ShowWindow command 0,
                    // SW_HIDE in Win32.
                    switch (protectMode)
                    {
                        case "1":
                            SetFocus(hwCurrWin);
                            EnableWindow(hwCurrWin, false);
                            break;
                        default:
                            ShowWindow(hwCurrWin, 0);
                            break;
                    }
                    // Control moves to the insertion wait without leaving this frame; the return
                    // after it runs only once the insertion side has ended.
                    WaitForInsert(ATR, protectMode, protectID);
                    return;
                }
            }
        }

        /// <summary>
        /// wait for insert
        /// </summary>
        /// <param name="ATR"></param>
        /// <param name="protectMode"></param>
        /// <param name="protectID"></param>
        private void WaitForInsert(object ATR, string protectMode = "0", string protectID = "")
        {

            // This loop checks stopInsertTimer, the second flag that DisableProtect sets. Stopping
            // while the card is out ends here without showing or enabling the window, so it stays
            // hidden or disabled.
            while (!stopInsertTimer)
            {
                System.Timers.Timer removeTimer = new System.Timers.Timer();
                // As with removal, 10 means keep waiting. Any other value is taken as an inserted
                // card, after which the card ID is read again for comparison.
                if (BrameroUtility.WaitForInsert(ATR).Equals(10))
                {
                    removeTimer.Interval = 1000;
                    Application.DoEvents();
                }
                else
                {
                    //retrieve protect id
                    string newProtectID = InternalHelper.GetCardIDWithoutHCA(driverInfo.Name);

                    // This ID check decides whether the inserted card is the protected one. If the
                    // ID read returns null, Equals throws, the exception leaves both loops, and
                    // Protect returns false with the window still hidden or disabled.
                    if (newProtectID.Equals(protectID))
                    {
                        // Mode "1" enables the window again; the default branch calls ShowWindow
                        // with 5, SW_SHOW in Win32, which undoes the hide done in WaitForRemove.
                        switch (protectMode)
                        {
                            case "1":
                                EnableWindow(hwCurrWin, true);
                                break;
                            default:
                                ShowWindow(hwCurrWin, 5);
                                break;
                        }
                        // After the window is restored, watching for the next removal begins, so
                        // protection keeps cycling as long as neither stop flag is set.
                        WaitForRemove(ATR, protectMode, protectID);
                        return;
                    }
                    else
                    {
                        // A card that does not match is waited out: the window stays hidden or
                        // disabled until it is removed, then insertion is awaited again.
                        WaitForRemove(ATR, protectMode, protectID);
                        return;
                    }
                }
            }
        }

        /// <summary>
        /// stop  protect set timer
        /// </summary>
        public void DisableProtect()
        {
            try
            {
                // Both flags are set because the chain may be inside either loop when this runs.
                // Each loop notices its flag only on its next pass, and setting the flags does not
                // restore a hidden or disabled window.
                stopInsertTimer = true;
                stopRemoveTimer = true;
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
        }
        #endregion

        #region service API
        
        /// <summary>
        /// smartcard sign data
        /// </summary>
        /// <param name="pincode"></param>
        /// <param name="data"></param>
        /// <param name="sigFormat"></param>
        /// <returns></returns>
        public Boolean ServiceSignData(string driverName, string data, string pincode, int sigFormat = 0)
        {
            Boolean result = false;
            // Declared outside the try so it can be passed by ref; it reaches BRAMERO_certificates
            // only after the signing call has returned.
            object[] serviceCert = null;
            try
            {
                {

                    // The slot comes from the BRAMERO_tokenSlot field rather than a parameter, and
                    // the signing call below likewise uses the BRAMERO_tokenHandle field;
                    // driverName picks the driver.
                    InternalHelper.ServiceInitSlot(driverName, BRAMERO_tokenSlot);
                    InternalHelper.ServiceLogin(pincode);
                    // The flag is raised only after ServiceLogin returns. A failed slot init or
                    // login therefore skips the logout in finally, unless AtxLoginFlag was already
                    // true from earlier.
                    AtxLoginFlag = true;

                    // Besides returning the signature, this call fills serviceCert through the ref
                    // parameter. That certificate is published to BRAMERO_certificates together
                    // with the signature.
                    object[] bSignatureval = InternalHelper.ServiceSignData(data, BRAMERO_tokenHandle, ref serviceCert);

                    // The certificate field is assigned before the signature fields. If a later
                    // step throws, BRAMERO_certificates already holds the new certificate while
                    // the signature fields may still hold earlier values.
                    BRAMERO_certificates = serviceCert;
                    // The raw signature bytes are kept in BRAMERO_binSignature. BRAMERO_signature
                    // holds the same bytes converted to the format chosen by sigFormat, which is
                    // passed as its string form, for example 1 becomes "1".
                    BRAMERO_binSignature = BrameroUtility.ObjectToByte(bSignatureval);
                    BRAMERO_signature = BrameroUtility.ByteArraySwitchToObjectByDataFormat(sigFormat.ToString(), BrameroUtility.ObjectToByte(bSignatureval));
                    result = true;
                }
            }
            catch (BrameroException ae)
            {
                errorMessage = ae.Message;
                kernelErrorMessage = ae.Message;
            }
            catch (System.Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                // This block runs whether signing succeeded or threw, so a session opened above is
                // logged out and the flag is cleared before the method returns.
                if (AtxLoginFlag)
                {
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            return result;
        }
        #endregion
        #endregion

    }
}
