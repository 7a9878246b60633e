/*
 * Drives a smart card token through a fixed lifecycle. Init detects the driver and opens a slot,
 * then Login or a per-call PIN opens a session, and the signing, certificate, decrypting and
 * import methods do the work; Logout and the two Finalize methods close things down. Each public
 * method runs inside try/catch and returns 0 or true on success, 1 or false otherwise, writing
 * failure text to errorMessage and kernelErrorMessage instead of throwing. Results are cached in
 * the public BRAMERO_* fields. initFlag gates most methods, and AtxLoginFlag records an open
 * session so finally blocks can log out.
 */
using System;
using System.Diagnostics;
using System.Windows.Forms;
using JalmeRo;
using JalmeRo.helper;
using JalmeRo.common;

namespace LorleMex
{
    public partial class AtxClient : IObjectSafety
    {
        /// <summary>
        /// Calls InternalHelper.Final(true) first and only then clears the cached state. If Final
        /// throws, none of the resets below run, so initFlag, the cached results and the card
        /// fields keep their old values. Object fields go to null, string fields to "", and slot,
        /// handle, card version, card type and key size to -1.
        /// </summary>
        public void Finalize()
        {
            try
            {
                InternalHelper.Final(true);
                // Once this is false, every method below that checks initFlag fails with
                // ERROR_CARD_NO_INITIALIZE until Init succeeds again.
                initFlag = false;
                BRAMERO_content = null;
                BRAMERO_contentToWideChar = "";
                BRAMERO_fileContent = null;
                BRAMERO_envEncodedData = null;
                BRAMERO_envDecodedData = "";
                BRAMERO_envDecodedBinData = null;
                BRAMERO_certificates = null;
                BRAMERO_p7SignedData = null;
                BRAMERO_signature = null;
                BRAMERO_binSignature = null;
                BRAMERO_tsRequestB64 = "";
                BRAMERO_tsSignedDataB64 = "";
                BRAMERO_tsSignedTime = "";
                BRAMERO_tsSignerCertB64 = "";
                BRAMERO_tsResponseDataB64 = "";
                BRAMERO_tokenSlot = -1;
                BRAMERO_tokenHandle = -1;
                // The card details held on the HCA helper are blanked, and below them those on the
                // health ID card helper. After Finalize these read as -1 or "" rather than the
                // last card's data.
                this.Bramero_HCA.Bramero_HCA_CardVersion = -1;
                this.Bramero_HCA.Bramero_HCA_CardType = -1;
                this.Bramero_HCA.Bramero_HCA_CardSN = "";
                this.Bramero_HCA.Bramero_HCA_IssueDate = "";
                this.Bramero_HCA.Bramero_HCA_BeginDate = "";
                this.Bramero_HCA.Bramero_HCA_EndDate = "";
                this.Bramero_HCA.Bramero_HCA_KeySize = -1;
                this.Bramero_HCA.Bramero_HCA_HospitalID = "";
                this.Bramero_HCA.Bramero_HCA_HospitalName = "";
                this.Bramero_HCA.Bramero_HCA_HospitalCardSequenceNumber = "";
                this.Bramero_HCA.Bramero_HCA_HospitalType1 = "";
                this.Bramero_HCA.Bramero_HCA_HospitalType2 = "";
                this.Bramero_HCA.Bramero_HCA_HospitalAddress = "";
                this.Bramero_HCA.Bramero_HCA_HospitalTel = "";
                this.Bramero_HCA.Bramero_HCA_HospitalOwner = "";
                this.Bramero_HCA.Bramero_HCA_PersonCHTName = "";
                this.Bramero_HCA.Bramero_HCA_PersonENGName = "";
                this.Bramero_HCA.Bramero_HCA_PersonSEX = "";
                this.Bramero_HCA.Bramero_HCA_PersonBirthday = "";
                this.Bramero_HCA.Bramero_HCA_PersonID = "";
                this.Bramero_HCA.Bramero_HCA_PersonType = "";

                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoSN = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoName = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoPersonID = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoBirthday = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoSEX = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoIssueDate = "";
            }
            catch (JalmeRo.BrameroException e)
            {
                // A BrameroException already carries a message meant for the caller, so it is
                // copied unchanged; any other exception goes through GenFriendlyErrorMessage
                // below.
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // Frame 0 of a stack trace taken here is the running method, so funcName is this
                // method's own name, for example "Finalize", and the friendly message names the
                // entry point that failed; the same line in every method below yields that
                // method's name.
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
        }



        /// <summary>
        /// Same reset sequence as Finalize, except that false instead of true is passed to
        /// InternalHelper.Final. A field added to one reset list must be added to the other, or the
        /// two ways of closing will leave different state behind.
        /// </summary>
        public void Finalize_NoFreeLib()
        {
            try
            {
                InternalHelper.Final(false);
                initFlag = false;
                BRAMERO_content = null;
                BRAMERO_contentToWideChar = "";
                BRAMERO_fileContent = null;
                BRAMERO_envEncodedData = null;
                BRAMERO_envDecodedData = "";
                BRAMERO_envDecodedBinData = null;
                BRAMERO_certificates = null;
                BRAMERO_p7SignedData = null;
                BRAMERO_signature = null;
                BRAMERO_binSignature = null;
                BRAMERO_tsRequestB64 = "";
                BRAMERO_tsSignedDataB64 = "";
                BRAMERO_tsSignedTime = "";
                BRAMERO_tsSignerCertB64 = "";
                BRAMERO_tsResponseDataB64 = "";
                BRAMERO_tokenSlot = -1;
                BRAMERO_tokenHandle = -1;
                this.Bramero_HCA.Bramero_HCA_CardVersion = -1;
                this.Bramero_HCA.Bramero_HCA_CardType = -1;
                this.Bramero_HCA.Bramero_HCA_CardSN = "";
                this.Bramero_HCA.Bramero_HCA_IssueDate = "";
                this.Bramero_HCA.Bramero_HCA_BeginDate = "";
                this.Bramero_HCA.Bramero_HCA_EndDate = "";
                this.Bramero_HCA.Bramero_HCA_KeySize = -1;
                this.Bramero_HCA.Bramero_HCA_HospitalID = "";
                this.Bramero_HCA.Bramero_HCA_HospitalName = "";
                this.Bramero_HCA.Bramero_HCA_HospitalCardSequenceNumber = "";
                this.Bramero_HCA.Bramero_HCA_HospitalType1 = "";
                this.Bramero_HCA.Bramero_HCA_HospitalType2 = "";
                this.Bramero_HCA.Bramero_HCA_HospitalAddress = "";
                this.Bramero_HCA.Bramero_HCA_HospitalTel = "";
                this.Bramero_HCA.Bramero_HCA_HospitalOwner = "";
                this.Bramero_HCA.Bramero_HCA_PersonCHTName = "";
                this.Bramero_HCA.Bramero_HCA_PersonENGName = "";
                this.Bramero_HCA.Bramero_HCA_PersonSEX = "";
                this.Bramero_HCA.Bramero_HCA_PersonBirthday = "";
                this.Bramero_HCA.Bramero_HCA_PersonID = "";
                this.Bramero_HCA.Bramero_HCA_PersonType = "";

                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoSN = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoName = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoPersonID = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoBirthday = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoSEX = "";
                this.Bramero_HealthIDCard.Bramero_HealthID_CardInfoIssueDate = "";
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
        }

        /// <summary>
        /// Finds the card's driver by its ATR, chooses its slot and opens the token, then sets
        /// initFlag. Returns 0 on success and 1 on any failure, the reason in errorMessage.
        /// </summary>
        public int Init()
        {
            // RET starts at the failure value and becomes 0 only after every step in the try has
            // returned, so any exception falls through to a catch and the method returns 1; the
            // status methods below all follow this pattern.
            int RET = 1;

            try
            {
                BrameroDriver bramero = new BrameroDriver();
                // driverInfo is kept on the instance. GetUserCertFromToken and HCAGetCertificate1
                // later compare driverInfo.Name with the HCA driver names, which is why they
                // depend on a successful Init.
                driverInfo = bramero.GetDriverInfoByDetectATR();

                // The slot is chosen from the detected driver and the token opened in it before
                // initFlag is set. If either call throws, initFlag is not touched, so a failed
                // re-Init after an earlier success leaves it true.
                int slotID = InternalHelper.chooseSlot(driverInfo.Driver);
                InternalHelper.InitToken(slotID);
                this.initFlag = true;

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }

        /// <summary>
        /// Opens a session that stays open after return, unlike the methods that take pinCode and
        /// log out in finally. The flag is set only after InternalHelper.Login returns, and both
        /// PFX imports require it. There is no check for an existing session, so calling Login
        /// twice calls InternalHelper.Login twice.
        /// </summary>
        public int Login(string pinCode="")
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message,funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }


        /// <summary>
        /// Returns 0 even when no session is open, because the helper is called only when
        /// AtxLoginFlag is set. The flag is cleared only after InternalHelper.Logout returns, so if
        /// that call throws the flag stays true and the method returns 1.
        /// </summary>
        public int Logout()
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
                
                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message,funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }

      

        /// <summary>
        /// Logs in with pinCode itself, signs, and logs out in finally, so a session opened earlier
        /// with Login is closed by this call as well. On success the signature goes to SignedValue
        /// and BRAMERO_signature, and the helper's certificates go to BRAMERO_certificates. On
        /// failure SignedValue keeps the value the caller passed.
        /// </summary>
        public int SignData(string dataString, ref object SignedValue, string pinCode,string envDataType = "2")
        {
            int RET = 1;

           

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                // The flag is set right after login so the finally block knows a session exists;
                // if Login throws, this call does not set it.
                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                object[] Certs = null; 
                byte[] signedData =  InternalHelper.SignData(dataString, ref Certs);
                // envDataType selects the output form through ByteArraySwitchToObjectByDataFormat,
                // and the same resulting object is stored in both SignedValue and
                // BRAMERO_signature.
                SignedValue = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, signedData);
                this.BRAMERO_signature = SignedValue ;
                this.BRAMERO_certificates = Certs ;

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message,funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                // Runs on success and failure alike and closes whatever session AtxLoginFlag
                // marks, including one opened by an earlier Login call.
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;
            
        }


        /// <summary>
        /// Same flow as SignData, but takes bytes and calls InternalHelper.SignDigest. The login,
        /// caching and logout steps are identical, so a change to one signing method usually
        /// belongs in all three.
        /// </summary>
        public int SignDigest(byte[] data, ref object SignedValue, string pinCode, string envDataType = "2")
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                object[] Certs = null;
                byte[] signedData = InternalHelper.SignDigest(data, ref Certs);
                SignedValue = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, signedData);
                this.BRAMERO_signature = SignedValue;
                this.BRAMERO_certificates = Certs;

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;

        }


        /// <summary>
        /// Same login, sign and logout flow as SignData, with the signature produced by
        /// InternalHelper.SignFile from the file at filePath.
        /// </summary>
        public int SignFile(string filePath, ref object SignedValue, string pinCode, string envDataType = "2")
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                // SignFile does not fill Certs, so Certs stays null and BRAMERO_certificates is
                // cleared to null after a file signature.
                object[] Certs = null;
                byte[] signedData = InternalHelper.SignFile(filePath);
                SignedValue = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, signedData);
                this.BRAMERO_signature = SignedValue;
                this.BRAMERO_certificates = Certs;

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;

        }

        /// <summary>
        /// Builds a hex-encoded PKCS#7 signed-data structure. The string is turned into bytes and
        /// signed on the token under a login made with pinCode. Then it is wrapped together with
        /// the signature and the certificates, and the session is closed in finally.
        /// </summary>
        public int EncodeP7SignedData(string dataString, string tick_len, ref string p7Hex, string pinCode)
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                object[] Certs = null;

                // The string becomes wide-char bytes and then an object array. That one content
                // object is both signed and embedded by EncodePKCS7, so the embedded content is
                // exactly what the signature covers.
                byte[] dataBytes = BrameroUtility.WideCharToByteArray(dataString);

                object[] content = BrameroUtility.ByteToObject(dataBytes);

                // This SignData overload takes the object array, whereas the SignData method above
                // passes the raw string to the helper.
                byte[] signValue = InternalHelper.SignData(content, ref Certs);
                
                // The certificates returned by the signing call are flattened to one byte array.
                // That array goes both into the PKCS#7 and into BRAMERO_certificates, so that
                // field holds bytes here, not an object array.
                byte[] certBin = BrameroUtility.ObjectToByte(Certs);
                this.BRAMERO_certificates = certBin;
                
                BrameroPKCS7Helper p7Helper = new BrameroPKCS7Helper();
                // EncodePKCS7 receives the content, the raw signature and the flattened
                // certificate bytes, in that order.
                byte[] p7SignedData = p7Helper.EncodePKCS7(content, signValue, certBin);


                // Hex doubles the length: for example, a 1,500-byte structure becomes a
                // 3,000-character string. The same string is cached in BRAMERO_p7SignedData.
                p7Hex = BrameroUtility.EncodeHex(p7SignedData);
                BRAMERO_p7SignedData = p7Hex;
                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;

        }



        /// <summary>
        /// Adds a signature to an existing PKCS#7. The hex input is decoded (a 3,000-character
        /// string gives 1,500 bytes) and passed under a fresh login to
        /// InternalHelper.AddP7SignedData. The returned structure is hex-encoded again. As in
        /// EncodeP7SignedData, certificates are cached as one flattened byte array, and newHexP7
        /// and BRAMERO_p7SignedData hold the same string.
        /// </summary>
        public int AddP7SignedData(string oldHexP7, ref string newHexP7, string pinCode)
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                object[] Certs = null ;
                byte[] binP7Data = BrameroUtility.DecodeHex(oldHexP7);
                byte[] newBinP7Data = InternalHelper.AddP7SignedData(binP7Data ,ref Certs);
                byte[] certBin = BrameroUtility.ObjectToByte(Certs);
                this.BRAMERO_certificates = certBin;
                newHexP7 = BrameroUtility.EncodeHex(newBinP7Data);
                this.BRAMERO_p7SignedData = newHexP7;

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;



        }

        /// <summary>
        /// Reads certificates without logging in and passes false as the helper's second argument,
        /// whereas GetUserCertFromToken passes true after an optional login. Each element must be a
        /// byte array for the cast and is replaced in place by its envDataType form.
        /// </summary>
        public bool GetCertFromToken(string certType, int certNo = -1, string envDataType = "2")
        {
            bool RET = false;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                object[] Cert = InternalHelper.GetCertFromToken(certType, false);
                for (int i = 0; i < Cert.Length; i++)
                {
                    Cert[i] = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, (byte[])Cert[i]);
                }

                // certNo -1 caches the whole array and any other value caches one element. With
                // two certificates, certNo 1 caches the second, while certNo 2 throws
                // IndexOutOfRangeException. The general catch turns that into a false return, and
                // BRAMERO_certificates keeps its previous value.
                if (certNo == -1)
                {
                    BRAMERO_certificates = Cert;
                }
                else
                {
                    BRAMERO_certificates = Cert[certNo];
                }

                RET = true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }

        /// <summary>
        /// Unlike the other readers, this uses fixed certType "1" and fixed format "0". HexCert is
        /// never assigned; the result is only cached in BRAMERO_certificates. It returns 0 or 1
        /// rather than bool.
        /// </summary>
        public int GetSignCertificate(int certNo , ref object HexCert)
        {
            // Same read, conversion and certNo handling as GetCertFromToken, with -1 caching all
            // certificates, but certNo has no default here.
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                object[] Cert = InternalHelper.GetCertFromToken("1", false);
                for (int i = 0; i < Cert.Length; i++)
                {
                    Cert[i] = BrameroUtility.ByteArraySwitchToObjectByDataFormat(BrameroUtility._DATA_FORMAT_HEX, (byte[])Cert[i]);
                }

                if (certNo == -1)
                {
                    BRAMERO_certificates = Cert;
                }
                else
                {
                    BRAMERO_certificates = Cert[certNo];
                }

                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }

        /// <summary>
        /// Logs in only when pincodeInfo.getPeriod() is greater than 0 or the driver is one of the
        /// two HCA drivers; otherwise pinCode is ignored and the certificates are read without a
        /// session. For example, the HCA PCSC driver always logs in, while another driver with
        /// getPeriod() returning 0 does not.
        /// </summary>
        public bool GetUserCertFromToken(string pinCode,string certType, int certNo = -1, string envDataType = "2")
        {
            bool RET = false;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                JalmeRo.common.BrameroPincode pincodeInfo = new JalmeRo.common.BrameroPincode();
                // driverInfo is non-null here because initFlag becomes true only after Init has
                // stored it.
                if ( pincodeInfo.getPeriod() > 0 || driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_PCSC) || driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_RS232))
                {
                    // An existing session is reused rather than reopened, yet the finally block
                    // still logs it out, so no session remains open after this call.
                    if (this.AtxLoginFlag == false)
                    {
                        InternalHelper.Login(pinCode);
                        this.AtxLoginFlag = true;
                    }
                }

                object[] Cert = InternalHelper.GetCertFromToken(certType, true);
                for (int i = 0; i < Cert.Length; i++)
                {
                    Cert[i] = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, (byte[])Cert[i]);
                }

                if (certNo == -1)
                {
                    BRAMERO_certificates = Cert;
                }
                else
                {
                    BRAMERO_certificates = Cert[certNo];
                }

                RET = true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;
        }
        /// <summary>
        /// Works only with the two HCA drivers; any other driver raises ERROR_NOT_SUPPORT_CARD
        /// before any login by this call. It always reads certType "0" with the helper flag true.
        /// certNo defaults to 0, the first certificate, instead of -1 as in the other readers.
        /// </summary>
        public int HCAGetCertificate1(ref object outputCert, string pinCode, int certNo = 0, string envDataType = "2")
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                if (driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_PCSC) || driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_RS232))
                {
                    if (this.AtxLoginFlag == false)
                    {
                        InternalHelper.Login(pinCode);
                        this.AtxLoginFlag = true;
                    }
                }
                else
                {
                    // Thrown inside the try, so it is recorded in errorMessage through the first
                    // catch and the method returns 1 like any other failure.
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_NOT_SUPPORT_CARD);
                }
                
                object[] Cert =  InternalHelper.GetCertFromToken("0" , true);
                for (int i = 0; i < Cert.Length; i++)
                {
                    Cert[i] = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, (byte[])Cert[i]);
                }

                if (certNo == -1)
                {
                    BRAMERO_certificates = Cert;
                }
                else
                {
                    BRAMERO_certificates = Cert[certNo];
                }
                
                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;
        }

        /// <summary>
        /// Encrypts without a login, since this uses the card's public material only. The result
        /// goes to BRAMERO_envEncodedData in the format chosen by envDataType, not to a ref
        /// parameter.
        /// </summary>
        public bool EncodeByToken(object data ,string envDataType = "2")
        {
            bool RET = false;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                // data is handed to the helper as given and only the output is converted, so
                // DecodeByToken must later be called with the same envDataType to recover the
                // bytes.
                byte[] envEncodedData = InternalHelper.EncodeByToken(data);

                BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType , envEncodedData);

                RET = true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }

        /// <summary>
        /// Reverses EncodeByToken. envData is turned back into bytes with envDataType and decrypted
        /// after a login with pinCode, and the session is closed in finally.
        /// </summary>
        public bool DecodeByToken(object envData, string pinCode, string envDataType = "2")
        {
            bool RET = false;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                byte[] envDataBytes = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, envData);
                
                // Both the raw bytes and a printable form are cached. Scripts read
                // BRAMERO_envDecodedData, and binary callers read BRAMERO_envDecodedBinData.
                BRAMERO_envDecodedBinData = InternalHelper.DecodeByToken(envDataBytes);

                // PrintVar builds the string form from the bytes just stored. If it throws,
                // BRAMERO_envDecodedBinData already holds the new bytes while
                // BRAMERO_envDecodedData keeps the old text.
                BRAMERO_envDecodedData = BrameroUtility.PrintVar(BRAMERO_envDecodedBinData);

                RET = true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;
        }

        /// <summary>
        /// Decrypts a whole file into outputFile under a login made with pinCode. Nothing is cached
        /// in the BRAMERO_* fields, so the output file is the only result.
        /// </summary>
        public bool DecodeFileByToken(string InputFile, string outputFile ,string pinCode)
        {
            bool RET = false;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                InternalHelper.Login(pinCode);
                this.AtxLoginFlag = true;

                InternalHelper.DecodeFileByToken(InputFile, outputFile);
                
                RET = true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            finally
            {
                if (this.AtxLoginFlag == true)
                {
                    InternalHelper.Logout();
                    this.AtxLoginFlag = false;
                }
            }

            return RET;
        }

        /// <summary>
        /// Requires Init but neither a login nor AtxLoginFlag, unlike the two PFX imports below.
        /// The label, ID and base64 certificate go to the helper unchanged.
        /// </summary>
        public bool ImportCert(string labelString, string idString, string base64Cert)
        {
            bool RET = false;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }


                InternalHelper.ImportCert(labelString, idString, base64Cert);

                RET = true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }

            return RET;
        }



        /// <summary>
        /// Requires both Init and an earlier Login, and neither opens nor closes a session, so the
        /// caller must call Logout afterwards. PfxHelper.isUsingPFX(false) runs in finally on every
        /// path, including the two early failures.
        /// </summary>
        public int ImportPFXToToken(string pfxPath, string labelString, string idString, string pfxPwd)
        {
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                if (this.AtxLoginFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_LOGIN);
                }

                InternalHelper.ImportPFXToToken(pfxPath, labelString, idString, pfxPwd);
                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }                   
            finally
            {
                PfxHelper.isUsingPFX(false);                
            }

            return RET;
        }

        /// <summary>
        /// Writes the pfx data to a temporary file through PfxHelper.SaveTempPFX and imports that
        /// path exactly as ImportPFXToToken does, with the same Init and Login requirements.
        /// </summary>
        public int ImportPFXDataToToken(string pfx, string labelString, string idString, string pfxPwd)
        {               
            int RET = 1;

            try
            {
                if (this.initFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                if (this.AtxLoginFlag == false)
                {
                    throw new JalmeRo.BrameroException(MessageResource.ERROR_CARD_NO_LOGIN);
                }

                String pfxPath = PfxHelper.SaveTempPFX(pfx);
                // The inner finally deletes the temporary file whether or not the import throws,
                // and runs before the outer catch records any error. If SaveTempPFX itself throws,
                // no path exists and nothing is deleted.
                try
                {
                    InternalHelper.ImportPFXToToken(pfxPath, labelString, idString, pfxPwd);
                }
                finally
                {
                    PfxHelper.DeleteTempPFX(pfxPath);
                }
                RET = 0;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message,funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }                   
            finally
            {
                PfxHelper.isUsingPFX(false);
            }

            return RET;
        }

        /// <summary>
        /// Does not check initFlag, so it can be called before Init. The two ref strings are passed
        /// straight through to InternalHelper.GetCertLabelID, which fills them.
        /// </summary>
        public bool GetCertLabelID(string CertSerialNumber, ref string labelString, ref string idString)
        {
            bool RET = false;

            try
            {
                InternalHelper.GetCertLabelID(CertSerialNumber, ref labelString,ref idString);

                RET = true;                                    
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                String funcName = new StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
                this.kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, funcName);
            }
            

            return RET;
        }
    }
}
