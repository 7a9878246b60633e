using System;
using JalmeRo;
using JalmeRo.model;
using JalmeRo.common;
using JalmeRo.helper;
using System.Diagnostics;

namespace LorleMex
{
    public partial class AtxClient : IObjectSafety
    {
        /// <summary>
        /// 驅動模式 - ByPWD - 金鑰簽署，並產製P7格式數位憑證檔 - 推薦使用
        /// </summary>
        /// <param name="driverName">驅動名稱(ex:HiCOS)</param>
        /// <param name="ticket">電子簽章字串</param>
        /// <param name="pincode">PIN碼</param>
        /// <param name="p7Format">P7簽章格式</param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceEncodeP7SignedData(string driverName, string ticket, string pincode, int p7Format = 0)
        {
            // The result stays false unless every step in the try block completes, so a caller
            // should read the output fields only after a true return.
            bool flag = false;
            // Declared before the try and passed by ref so that the signing helper can return the
            // signer's certificates alongside the signatures.
            Object[] certs = null;
            try
            {
                //0.InitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Set only after ServiceLogin returns, so a login that throws does not by itself
                // lead to the Logout call in the finally block.
                AtxLoginFlag = true;
                //2.Sign
                byte[] sourceData = BrameroUtility.WideCharToByteArray(ticket);
                //轉為object
                Object[] input = BrameroUtility.ByteToObject(sourceData);

                // The ticket is converted first to bytes and then to an Object[]. That same input
                // array is signed here and later embedded in the PKCS#7 structure, so the content
                // and the signature cover identical data.
                Object[] sigs = InternalHelper.ServiceSignData(input, this.BRAMERO_tokenHandle, ref certs);
                // The raw signature bytes are kept unformatted in BRAMERO_binSignature, while the
                // next line stores a formatted copy for the caller.
                this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(sigs);
                // p7Format is passed as its decimal string (0 becomes "0"), and the helper uses
                // that string to choose the output encoding. The same format is also applied to
                // the P7 result below.
                this.BRAMERO_signature = BrameroUtility.ByteArraySwitchToObjectByDataFormat(p7Format.ToString(), BrameroUtility.ObjectToByte(sigs));
                this.BRAMERO_certificates = certs;
                BrameroPKCS7Helper p7Helper = new BrameroPKCS7Helper();
                // The PKCS#7 structure is assembled from the signed input, the signature bytes and
                // the certificate bytes returned by the token. Under PKCS#7, the embedded content
                // has to be the data that was actually signed.
                byte[] p7 = p7Helper.EncodePKCS7(input, BrameroUtility.ObjectToByte(sigs), BrameroUtility.ObjectToByte(certs));
                this.BRAMERO_p7SignedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(p7Format.ToString(), p7);
                // If an earlier step throws after some fields were assigned, those fields keep
                // their new values even though the method returns false. For example,
                // BRAMERO_signature can be set while BRAMERO_p7SignedData is not.
                flag = true;
            }
            catch (BrameroException e)
            {
                // A BrameroException's message is stored unchanged in both fields, without the
                // friendly-message wrapping used for other exceptions.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // Frame 0 of a new StackTrace is the method that creates it, so the name given to
                // GenFriendlyErrorMessage here is ServiceEncodeP7SignedData.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Logout runs after both success and failure, and resetting the flag keeps a
                    // later call from logging out again.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // True only when the signature, certificates and P7 fields were all assigned.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 新增簽章者
        /// </summary>
        /// <param name="driverName">驅動名稱(ex:HiCOS)</param>
        /// <param name="pincode">PIN碼</param>
        /// <param name="oldP7">原有的P7簽章</param>
        /// <param name="oldP7Format">0:base64 1:militron 2:unicode</param>
        /// <param name="newP7Format">0:base64 1:militron 2:unicode</param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceAddP7SignedData(string driverName, string pincode, string oldP7, int oldP7Format = 0, int newP7Format = 0)
        {
            // Same result pattern as the other token methods, with false meaning the error fields
            // hold the reason.
            bool flag = false;
            // Filled through the ref parameter of ServiceSignData with the certificates of the new
            // signer.
            Object[] newCerts = null;

            // The whole sequence sits in one try so that any failure still reaches the Logout in
            // finally once login has succeeded.
            try
            {
                // The signed content is extracted from the existing P7 before the slot is opened.
                // A malformed oldP7 or a wrong oldP7Format therefore fails before the card or PIN
                // is used.
                Object obj = InternalHelper.ExtractP7Content(oldP7, oldP7Format);

                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // From here on the finally block will log out, whatever happens in the signing and
                // merge steps.
                AtxLoginFlag = true;
                //7.3.產製新簽章
                Object[] newSigs = InternalHelper.ServiceSignData(obj, this.BRAMERO_tokenHandle, ref newCerts);
                // The certificates and signature fields describe only the new signer, not the
                // signers already present in oldP7.
                this.BRAMERO_certificates = newCerts;
                this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(newSigs);
                // Unlike ServiceEncodeP7SignedData, the signature Object[] is passed straight to
                // the object-array format helper rather than being converted to bytes first.
                this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(newP7Format.ToString(), newSigs);
                //7.4 新舊簽章合併
                Object[] newP7 = InternalHelper.AddP7Signer(oldP7, oldP7Format, newSigs, newCerts);
                // The merged P7 replaces any earlier BRAMERO_p7SignedData value.
                this.BRAMERO_p7SignedData = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(newP7Format.ToString(), newP7);

                // Reached only after the merged P7 has been stored.
                flag = true;
            }
            catch (BrameroException e)
            {
                // The token error text is kept as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is that of ServiceAddP7SignedData itself.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Logout runs even when extracting the content or merging failed after login.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // False means the output fields may hold partial results from this call or values from
            // an earlier one.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 從卡片取得憑證(有PIN碼的憑證)
        /// </summary>
        /// <param name="driverName">驅動名稱(ex:HiCOS)</param>
        /// <param name="pincode">PIN碼</param>
        /// <param name="certType">KeyUsage 0:signature 1:non repudiation 2:Key Exchange</param>
        /// <param name="certNo">-1:ALL userdata.x509cert / 0..n userdata.x509cert</param>
        /// <param name="certFormat">0:binary 入憑證物件 1:base64 PEM 憑證. </param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceGetCertFromToken(string driverName, string pincode, int certType = 0, int certNo = -1, int certFormat = 0)
        {
            // Set to true only after BRAMERO_certificates has been assigned.
            bool flag = false;
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Marks the session as open so that finally logs out.
                AtxLoginFlag = true;
                //2.Get Certificates
                Object[] certificates = InternalHelper.GetCertFromToken(certType.ToString(), true);

                //3.憑證格式(0:binary 入憑證物件 1:base64 PEM 憑證.)
                for (int i = 0; i < certificates.Length; i++)
                {
                    // Each entry is cast to byte[] and replaced in place with the format chosen by
                    // certFormat. An entry of another type raises InvalidCastException, which the
                    // general catch handles.
                    certificates[i] = BrameroUtility.ByteArraySwitchToObjectByDataFormat(certFormat.ToString(), (byte[])certificates[i]);
                }

                //4.回傳
                if (certNo == -1)
                {
                    // With certNo -1 the field holds the whole array, which has one entry per
                    // certificate returned.
                    this.BRAMERO_certificates = certificates;
                }
                else
                {
                    // Any other certNo selects one element, so the field then holds a single
                    // object rather than an array. For example, certNo 0 with two certificates
                    // stores only the first. An index outside the array throws, the general catch
                    // records the error, and the method returns false.
                    this.BRAMERO_certificates = certificates[certNo];
                }
                // Reached only after the selected certificate or certificates have been stored.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown, as in the other methods.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceGetCertFromToken.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Logout happens after the certificates have been read and formatted, and also
                    // on failure.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // The certificates themselves are returned through BRAMERO_certificates.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 從卡片取得憑證(無PIN碼的憑證)
        /// </summary>
        /// <param name="driverName">driverName</param>
        /// <param name="certType">0:signature 1:non repudiation 2:Key Exchange</param>
        /// <param name="certNo">-1, all, 0..n</param>
        /// <param name="certFormat">certFormat</param>
        /// <returns>TRUE 成功, FALSE 失敗</returns>
        public bool ServiceGetCertFromTokenWithoutPincode(string driverName, int certType = 0, int certNo = -1, int certFormat = 0)
        {
            // This variant reads certificates without a PIN, so no session is opened and the
            // method has no Logout step.
            bool flag = false;
            // Runs the same slot setup and certificate lookup as the PIN version, minus the login.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //2.Get Certificates
                Object[] certificates = InternalHelper.GetCertFromToken(certType.ToString(), true);

                //3.憑證格式(0:binary 入憑證物件 1:base64 PEM 憑證.)
                for (int i = 0; i < certificates.Length; i++)
                {
                    // Converts each byte[] certificate to the format chosen by certFormat, as in
                    // the PIN version.
                    certificates[i] = BrameroUtility.ByteArraySwitchToObjectByDataFormat(certFormat.ToString(), (byte[])certificates[i]);
                }

                //4.回傳
                if (certNo == -1)
                {
                    // -1 keeps every certificate as an array.
                    this.BRAMERO_certificates = certificates;
                }
                else
                {
                    // Any other value stores one certificate object, and an index outside the
                    // array is reported through the general catch.
                    this.BRAMERO_certificates = certificates[certNo];
                }
                // Set to true once BRAMERO_certificates is assigned.
                flag = true;
            }
            catch (BrameroException e)
            {
                // The error is recorded and false returned, with nothing to release because no
                // login took place.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceGetCertFromTokenWithoutPincode.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // On false, BRAMERO_certificates keeps whatever value it had before the call.
            return flag;
        }

        /// <summary>
        /// Encrypts data with the token after slot setup and login: the helper returns the
        /// encrypted bytes and, through a ref parameter, the certificates it used. The bytes are
        /// stored in the format chosen by envDataFormat, and the certificates are stored in
        /// BRAMERO_certificates.
        /// </summary>
        public bool ServiceEncodeByToken(string driverName, string pincode, string data, int envDataFormat = 0)
        {
            // Set to true only after both the encrypted data and the certificates have been
            // stored.
            bool flag = false;
            // Receives the certificates from the encryption helper through its ref parameter.
            Object[] certs = null;
            // Slot setup, login and encryption share one try so that Logout in finally covers them
            // all.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Marks the session as open so that finally logs out.
                AtxLoginFlag = true;
                //2.執行加密
                byte[] envEncodedData = InternalHelper.ServiceEncodeByToken(data, this.BRAMERO_tokenHandle, ref certs);
                //3電文格式
                this.BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataFormat.ToString(), envEncodedData);
                //4 憑證
                this.BRAMERO_certificates = certs;

                // Reached only after BRAMERO_envEncodedData and BRAMERO_certificates are both
                // assigned.
                flag = true;
            }
            catch (BrameroException e)
            {
                // The token error text is kept as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceEncodeByToken.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Logout runs after encryption or after its failure.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // The encrypted data is returned through BRAMERO_envEncodedData.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 使用智慧卡公開金鑰解密
        /// </summary>
        /// <param name="driverName">驅動名稱(ex:HiCOS)</param>
        /// <param name="pincode">PIN碼</param>
        /// <param name="envData">加密資料</param>
        /// <param name="envDataFormat">Format 0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceDecodeByToken(string driverName, string pincode, string envData, int envDataFormat = 0)
        {
            // Set to true only after both decoded fields are filled.
            bool flag = false;
            // Because the envData conversion happens after login, a format error still passes
            // through the Logout in finally.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Marks the session as open so that finally logs out.
                AtxLoginFlag = true;
                //1.電文格式
                byte[] envDataByte = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataFormat.ToString(), envData);
                //2.執行解密
                this.BRAMERO_envDecodedBinData = InternalHelper.DecodeByToken(envDataByte);
                // The decrypted bytes are kept raw in BRAMERO_envDecodedBinData, and a PrintVar
                // rendering of them is stored in BRAMERO_envDecodedData.
                this.BRAMERO_envDecodedData = BrameroUtility.PrintVar(this.BRAMERO_envDecodedBinData);

                // Reached only when conversion, decryption and rendering have all succeeded.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceDecodeByToken.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Ends the session opened for decryption.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // The plaintext is returned through the two decoded-data fields.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 使用PFX做電子簽章
        /// </summary>
        /// <param name="pfxPath">pfx路徑</param>
        /// <param name="pfxPwd">pfx密碼</param>
        /// <param name="ticket">請獲取 BRAMERO_DX_ticket 並將其內容傳遞給此處</param>
        /// <param name="sigFormat">0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>TRUE: 成功 FALSE:失敗</returns>
        public bool ServiceSignDataByPFX(string pfxPath, string pfxPwd, string ticket, int sigFormat = 0)
        {
            // Works from a PFX file alone, with no slot, login or logout involved.
            bool flag = false;
            // Signing and certificate reading share one try so that a wrong path or password is
            // reported as false.
            try
            {
                // The ticket is passed as a string, while the P7 variants first convert it to an
                // Object[]. The key comes from the PFX file opened with pfxPwd.
                Object[] sigs = PfxHelper.SignDataByPFX(ticket, pfxPath, pfxPwd);
                // The same PFX is opened a second time to read its certificates.
                Object[] certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);

                // The stored certificates are those of the PFX, not of any token.
                this.BRAMERO_certificates = certs;
                this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(sigs);
                // sigFormat's decimal string chooses the encoding of the formatted signature.
                this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(sigFormat.ToString(), sigs);

                // Reached only after all three output fields are assigned.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceSignDataByPFX.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }

            // Returns false with the error fields set when the file, password or signing fails.
            return flag;
        }


        /// <summary>
        /// 驅動模式 - 使用PFX做電子簽章
        /// </summary>
        /// <param name="pfx">BRAMERO_DX_PFX</param>
        /// <param name="pfxPwd">pfx密碼</param>
        /// <param name="ticket">BRAMERO_DX_ticket</param>
        /// <param name="sigFormat">0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>TRUE: 成功 FALSE:失敗</returns>
        public bool ServiceSignDataByPFXData(string pfx, string pfxPwd, string ticket, int sigFormat = 0)
        {
            // Same flow as ServiceSignDataByPFX, except that the PFX arrives as content rather
            // than as a path.
            bool flag = false;
            try
            {
                // The content is written to a temporary file so the path-based helpers can be
                // reused. This call sits outside the inner try, so if writing fails there is no
                // path to delete.
                string pfxPath = PfxHelper.SaveTempPFX(pfx);
                // The inner try exists only so that the temporary file is removed whether signing
                // succeeds or throws.
                try
                {
                    // Signs with the key in the temporary PFX.
                    Object[] sigs = PfxHelper.SignDataByPFX(ticket, pfxPath, pfxPwd);
                    // Reads the certificates from the same temporary file before it is deleted.
                    Object[] certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);

                    // Certificates, raw signature and formatted signature are set together, as in
                    // the path-based method.
                    this.BRAMERO_certificates = certs;
                    this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(sigs);
                    // sigFormat chooses the encoding of the formatted signature.
                    this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(sigFormat.ToString(), sigs);
                }
                finally
                {
                    // Runs before any exception from signing reaches the outer catch blocks, so
                    // the file is removed first.
                    PfxHelper.DeleteTempPFX(pfxPath);
                }
                // Set only after deletion. An exception from DeleteTempPFX reaches the catch
                // blocks, and the method returns false even though the output fields were
                // assigned.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceSignDataByPFXData.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // True only when signing, reading the certificates and deleting the temporary file all
            // succeeded.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 使用PFX產製P7格式的電子簽章 (ByPWD - 金鑰簽署，並產製P7格式數位憑證檔)
        /// </summary>
        /// <param name="pfxPath">pfx路徑</param>
        /// <param name="pfxPwd">pfx密碼</param>
        /// <param name="ticket">請獲取 BRAMERO_DX_ticket 並將其內容傳遞給此處</param>
        /// <param name="p7Format">0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>TRUE: 成功 FALSE:失敗</returns>
        public bool ServiceEncodeP7SignedDataByPFX(string pfxPath, string pfxPwd, string ticket, int p7Format = 0)
        {
            // PFX counterpart of ServiceEncodeP7SignedData, with no slot or login steps.
            bool flag = false;
            // All conversion, signing and P7 building share one try.
            try
            {
                // The ticket goes through the same two-step conversion as in the token P7 method,
                // so identical bytes are signed and embedded.
                byte[] sourceData = BrameroUtility.WideCharToByteArray(ticket);
                //1.Data之型別(String轉Object格式)
                Object[] input = BrameroUtility.ByteToObject(sourceData);
                //2.Sign
                Object[] sigs = PfxHelper.SignDataByPFX(input, pfxPath, pfxPwd);
                // Certificates come from the same PFX used for signing, so the P7 carries the
                // signer's own certificate.
                Object[] certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);

                // The certificate field is set before the P7 is built, so it can stay set if P7
                // building fails.
                this.BRAMERO_certificates = certs;
                this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(sigs);
                // The signature uses p7Format, the same encoding chosen for the P7 output.
                this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(p7Format.ToString(), sigs);

                //3.建構P7SignedData
                BrameroPKCS7Helper helper = new BrameroPKCS7Helper();
                // Builds the P7 from the signed input, the signature bytes and the certificate
                // bytes, mirroring the token version.
                byte[] p7 = helper.EncodePKCS7(input, BrameroUtility.ObjectToByte(sigs), BrameroUtility.ObjectToByte(certs));
                // The encoded P7 is stored using p7Format.
                this.BRAMERO_p7SignedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(p7Format.ToString(), p7);
                // Reached only after BRAMERO_p7SignedData has been assigned.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceEncodeP7SignedDataByPFX.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // True only when the P7 field has been filled.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 使用PFX產製P7格式的電子簽章 (ByPWD - 金鑰簽署，並產製P7格式數位憑證檔)
        /// </summary>
        /// <param name="pfx">BRAMERO_DX_PFX</param>
        /// <param name="pfxPwd">pfx密</param>
        /// <param name="ticket">請獲取 BRAMERO_DX_ticket 並將其內容傳遞給此處</param>
        /// <param name="p7Format">0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>TRUE: 成功 FALSE:失敗</returns>
        public bool ServiceEncodeP7SignedDataByPFXData(string pfx, string pfxPwd, string ticket, int p7Format = 0)
        {
            // Same as ServiceEncodeP7SignedDataByPFX, with the PFX given as content.
            bool flag = false;
            // Ticket conversion, the temporary file and P7 building share one outer try.
            try
            {
                // The ticket is converted before the temporary file is written, so a conversion
                // failure leaves no file behind.
                byte[] sourceData = BrameroUtility.WideCharToByteArray(ticket);
                //1.Data之型別(String轉Object格式)
                Object[] input = BrameroUtility.ByteToObject(sourceData);
                // The temporary file exists only for the lifetime of the inner try.
                string pfxPath = PfxHelper.SaveTempPFX(pfx);
                // Everything that reads the temporary file sits inside this try, so the finally
                // deletes the file after use.
                try
                {                            
                    //2.Sign
                    Object[] sigs = PfxHelper.SignDataByPFX(input, pfxPath, pfxPwd);
                    // Reads the certificates from the temporary file while it still exists.
                    Object[] certs = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);

                    // Same output fields as the path-based method.
                    this.BRAMERO_certificates = certs;
                    this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(sigs);
                    // p7Format chooses the encoding of both the signature and the P7.
                    this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(p7Format.ToString(), sigs);

                    //3.建構P7SignedData
                    BrameroPKCS7Helper helper = new BrameroPKCS7Helper();
                    // Uses the same input array that was just signed.
                    byte[] p7 = helper.EncodePKCS7(input, BrameroUtility.ObjectToByte(sigs), BrameroUtility.ObjectToByte(certs));
                    // Stores the P7 in the requested format.
                    this.BRAMERO_p7SignedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(p7Format.ToString(), p7);
                }
                finally
                {
                    // Deletes the temporary file before control returns or an exception reaches
                    // the catch blocks.
                    PfxHelper.DeleteTempPFX(pfxPath);
                }
                // Set after the temporary file has been deleted without error.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceEncodeP7SignedDataByPFXData.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // True only when the P7 was built and the temporary file removed.
            return flag;
        }


        /// <summary>
        /// 驅動模式 - 使用PFX新增簽章者
        /// </summary>
        /// <param name="pfxPath">pfx路徑</param>
        /// <param name="pfxPwd">pfx密碼</param>
        /// <param name="oldP7">原有P7簽章</param>
        /// <param name="newP7Format">0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>TRUE: 成功 FALSE:失敗</returns>
        public bool ServiceAddP7SignedDataByPfx(string pfxPath, string pfxPwd, string oldP7, int oldP7Format = 0, int newP7Format = 0)
        {
            // PFX counterpart of ServiceAddP7SignedData, with no slot or login.
            bool flag = false;
            // Extraction, signing and merging share one try.
            try
            {
                // Reads the content already signed in oldP7, which the new signer must sign as
                // well.
                Object obj = InternalHelper.ExtractP7Content(oldP7, oldP7Format);
                //6.產製新簽章
                Object[] newSigs = PfxHelper.SignDataByPFX(obj, pfxPath, pfxPwd);
                // Reads the certificates of the new signer from the PFX.
                Object[] newCerts = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
                // The certificate and signature fields describe only the new signer.
                this.BRAMERO_certificates = newCerts;
                this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(newSigs);
                // The new signature uses newP7Format's encoding.
                this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(newP7Format.ToString(), newSigs);

                // Merges the new signature and certificates into the original oldP7, decoded
                // according to oldP7Format.
                Object[] newP7 = InternalHelper.AddP7Signer(oldP7, oldP7Format, newSigs, newCerts);
                // The merged result is encoded with newP7Format, independently of oldP7Format.
                this.BRAMERO_p7SignedData = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(newP7Format.ToString(), newP7);

                // Reached only after the merged P7 has been stored.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceAddP7SignedDataByPfx.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // False leaves BRAMERO_p7SignedData unchanged or at its previous value.
            return flag;
        }


        /// <summary>
        /// 驅動模式 - 使用PFX新增簽章者
        /// </summary>
        /// <param name="pfx">BRAMERO_DX_PFX</param>
        /// <param name="pfxPwd">pfx密碼</param>
        /// <param name="oldP7">原有P7簽章</param>
        /// <param name="newP7Format">0:string Format 1:MILITRON Format 2:unicode</param>
        /// <returns>TRUE: 成功 FALSE:失敗</returns>
        public bool ServiceAddP7SignedDataByPfxData(string pfx, string pfxPwd, string oldP7, int oldP7Format = 0, int newP7Format = 0)
        {
            // Same as ServiceAddP7SignedDataByPfx, with the PFX given as content.
            bool flag = false;
            // Extraction happens outside the temporary-file try, so a bad oldP7 fails before any
            // file is written.
            try
            {
                // Content extraction does not need the PFX, so it runs first.
                Object obj = InternalHelper.ExtractP7Content(oldP7, oldP7Format);
                // Writes the PFX content to a temporary file for the path-based helpers.
                string pfxPath = PfxHelper.SaveTempPFX(pfx);
                // Guarantees deletion of the temporary file once signing and merging finish or
                // fail.
                try
                {
                    //6.產製新簽章
                    Object[] newSigs = PfxHelper.SignDataByPFX(obj, pfxPath, pfxPwd);
                    // Reads the certificates from the temporary file before it is deleted.
                    Object[] newCerts = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
                    // Certificates and signature describe the new signer only.
                    this.BRAMERO_certificates = newCerts;
                    this.BRAMERO_binSignature = BrameroUtility.ObjectToByte(newSigs);
                    // newP7Format is used for the signature output.
                    this.BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(newP7Format.ToString(), newSigs);

                    // Merging uses the original oldP7 text, not the extracted content.
                    Object[] newP7 = InternalHelper.AddP7Signer(oldP7, oldP7Format, newSigs, newCerts);
                    // The merged P7 is encoded with newP7Format.
                    this.BRAMERO_p7SignedData = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(newP7Format.ToString(), newP7);
                }
                finally
                {
                    // Runs on both success and failure of signing or merging.
                    PfxHelper.DeleteTempPFX(pfxPath);
                }
                
                // Set only when deleting the temporary file also succeeded.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceAddP7SignedDataByPfxData.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // True only when the merged P7 was stored and the temporary file removed.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 解密下傳檔內容 DecodeFileByToken
        /// </summary>
        /// <param name="driverName">driverName</param>
        /// <param name="inputFile">inputFile</param>
        /// <param name="outputFile">outputFile</param>
        /// <param name="pincode">pincode</param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceDecodeFileByToken(string driverName, string inputFile, string outputFile, string pincode)
        {
            // The decrypted output goes to outputFile through the helper, so the return value only
            // says whether any step threw.
            bool flag = false;
            // Slot setup, login and file decryption share one try so that Logout in finally covers
            // them all.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Marks the session as open so that finally logs out.
                AtxLoginFlag = true;
                //2.解密
                InternalHelper.DecodeFileByToken(inputFile, outputFile);

                // Reached only after the decryption helper returns.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceDecodeFileByToken.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Ends the session after the file has been processed or the step has failed.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // No output field is set by this method.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 全HCA卡通用取得卡號 - HCAGetCardInfomationByPCSC
        /// </summary>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceHCAGetCardInfomationByPCSC()
        {
            // The card data is returned through the Bramero_HCA fields, not through a return
            // value.
            bool flag = false;
            try
            {
                // Clearing before the read means a failed read leaves empty or -1 values instead
                // of the previous card's data.
                ClearHCACardInfo();
                // Reads the card through the PC/SC reader and saves its fields into Bramero_HCA.
                Bramero_HCA.SaveHCACardInfoByPCSCReader();
                // Set to true only when the reader call returns without throwing.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceHCAGetCardInfomationByPCSC.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // On false, the HCA fields stay in whatever state the failed read left them, starting
            // from the cleared values.
            return flag;
        }

        /// <summary>
        /// RS232讀卡機 - 由指定的通訊埠讀取HCA卡片資料 - setComPort
        /// </summary>
        /// <param name="comPort">通訊埠編號 (COM1 為 1)</param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool setComPort(int comPort)
        {
            // Same result pattern as the PC/SC read, but through an RS232 reader.
            bool flag = false;
            // Clearing and reading share one try so that a reader failure returns false.
            try
            {
                // Clearing first keeps a failed read from showing the previous card.
                ClearHCACardInfo();
                // The port number is passed unchanged, with COM1 given as 1 per the doc comment.
                Bramero_HCA.SaveHCACardInfoByRS232Reader(comPort);
                // Reached only when the read returns without throwing.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is setComPort.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // ServiceGetCardID's RS232 branch later returns Bramero_HCA_CardSN as set by this
            // read.
            return flag;
        }

        /// <summary>
        /// Empties the HCA fields before a card is read, so that none keeps an earlier card's value.
        /// </summary>
        private void ClearHCACardInfo()
        {
            // Numeric fields are reset to -1 and text fields to empty strings, the values left
            // behind after a failed read.
            Bramero_HCA.Bramero_HCA_CardVersion = -1;
            Bramero_HCA.Bramero_HCA_CardType = -1;
            Bramero_HCA.Bramero_HCA_CardSN = "";
            Bramero_HCA.Bramero_HCA_IssueDate = "";
            Bramero_HCA.Bramero_HCA_BeginDate = "";
            Bramero_HCA.Bramero_HCA_EndDate = "";
            Bramero_HCA.Bramero_HCA_KeySize = -1;
            Bramero_HCA.Bramero_HCA_HospitalID = "";
            Bramero_HCA.Bramero_HCA_HospitalName = "";
            Bramero_HCA.Bramero_HCA_HospitalCardSequenceNumber = "";
            Bramero_HCA.Bramero_HCA_HospitalType1 = "";
            Bramero_HCA.Bramero_HCA_HospitalType2 = "";
            Bramero_HCA.Bramero_HCA_HospitalAddress = "";
            Bramero_HCA.Bramero_HCA_HospitalTel = "";
            Bramero_HCA.Bramero_HCA_HospitalOwner = "";
            Bramero_HCA.Bramero_HCA_PersonCHTName = "";
            Bramero_HCA.Bramero_HCA_PersonENGName = "";
            Bramero_HCA.Bramero_HCA_PersonSEX = "";
            Bramero_HCA.Bramero_HCA_PersonBirthday = "";
            Bramero_HCA.Bramero_HCA_PersonID = "";
            Bramero_HCA.Bramero_HCA_PersonType = "";
        }

        /// <summary>
        /// 驅動模式 - 列出目前讀卡機繫結的SLOT編號
        /// </summary>
        /// <param name="driverName">HiCOS</param>
        /// <returns>成功:TRUE 失敗:FALSE</returns>
        public bool ServiceGetSlotInfo(string driverName)
        {
            // Set to true only after the slot information has been stored.
            bool flag = false;
            try
            {
                // The slot information is stored in BRAMERO_certificates, the same field the
                // certificate methods use, so each of these calls overwrites the other's result.
                this.BRAMERO_certificates = InternalHelper.ServiceGetSlotInfo(driverName);
                // Reached only when the slot query returns without throwing.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceGetSlotInfo.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // No session is opened, so nothing needs to be logged out.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 獲取憑證Key的 Handle 值 (經過ServiceLogin才可呼叫此方法)
        /// </summary>
        /// <param name="driverName">BC</param>
        /// <param name="keyUsage">0:signature 1:non repudiation 2:Key Exchange</param>
        /// <returns></returns>
        public bool ServiceGetHandleInfo(string driverName, int keyUsage = 0)
        {
            // The slot is initialised but no login is performed here.
            bool flag = false;
            // Slot setup and lookup share one try so that failures return false.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //2.Get Certificates
                Object[] handles = InternalHelper.GetCertFromToken(keyUsage.ToString(), true);

                // Each returned byte[] is turned into an Object[] with ByteToObject, not with the
                // format switch used by the certificate methods, so the stored array holds
                // Object[] entries.
                for (int i = 0; i < handles.Length; i++)
                {
                    // An entry that is not a byte[] throws InvalidCastException, which the general
                    // catch handles.
                    handles[i] = BrameroUtility.ByteToObject((byte[])handles[i]);
                }

                //4.回傳
                this.BRAMERO_certificates = handles;
                // Reached once BRAMERO_certificates holds the converted array.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceGetHandleInfo.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            // The converted entries are returned through BRAMERO_certificates.
            return flag;
        }
   
        /// <summary>
        /// 驅動模式 - 傳入PFX路徑，將PFX轉入媒體 - ImportPFXToToken
        /// </summary>
        /// <param name="driverName">driverName</param>
        /// <param name="pincode">pincode</param>
        /// <param name="pfxPath">pfxPath</param>
        /// <param name="pfxPwd">pfxPwd</param>
        /// <param name="label">label</param>
        /// <param name="id">id</param>
        /// <returns>TRUE:成功 FALSE:失敗</returns>

        public bool ServiceImportPFXToToken(string driverName, string pincode, string pfxPath,string pfxPwd,
            string label, string id)
        {
            // Set to true only when the import helper returns without throwing.
            bool flag = false;
            // Slot setup, login and import share one try so that Logout in finally covers them
            // all.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Marks the session as open so that finally logs out.
                AtxLoginFlag = true;
                //2.CreateObject
                InternalHelper.ImportPFXToToken(pfxPath, label, id, pfxPwd);

                // The import writes to the token and stores nothing in the output fields.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceImportPFXToToken.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Ends the session whether or not the import succeeded.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // The return value is the only result of this method.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 傳入PFX，將PFX轉入媒體 - ImportPFXDataToToken
        /// </summary>
        /// <param name="driverName">driverName</param>
        /// <param name="pincode">pincode</param>
        /// <param name="pfx">pfx</param>
        /// <param name="pfxPwd">pfxPwd</param>
        /// <param name="label">label</param>
        /// <param name="id">id</param>
        /// <returns></returns>
        public bool ServiceImportPFXDataToToken(string driverName, string pincode, string pfx, string pfxPwd,
            string label, string id)
        {
            // Same as ServiceImportPFXToToken, with the PFX given as content.
            bool flag = false;
            // The login and the temporary file are nested so that the file is deleted before the
            // session is closed.
            try
            {
                //0.ServiceInitSlot
                InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                //1.Login
                InternalHelper.ServiceLogin(pincode);
                // Marks the session as open so that finally logs out.
                AtxLoginFlag = true;
                //2.CreateObject, SavePFX
                string pfxPath = PfxHelper.SaveTempPFX(pfx);
                // The temporary file is written after login, so a failed login leaves no file to
                // clean up.
                try
                {
                    // Imports from the temporary file using the given label, id and password.
                    InternalHelper.ImportPFXToToken(pfxPath, label, id, pfxPwd);
                }
                finally
                {
                    // The inner finally deletes the file before the outer finally logs out.
                    PfxHelper.DeleteTempPFX(pfxPath);
                }
                // Set only after both the import and the deletion succeed.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceImportPFXDataToToken.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //3.Logout
                if (AtxLoginFlag)
                {
                    // Runs after the temporary file has already been removed.
                    InternalHelper.Logout();
                    AtxLoginFlag = false;
                }
            }
            // True only when the import and the cleanup both succeeded.
            return flag;
        }

        /// <summary>
        /// 驅動模式 - 取得裝置卡號 - HiCOS / BC / FET / HKTL
        /// </summary>
        /// <param name="driverName"></param>
        /// <returns>卡號</returns>
        public string ServiceGetCardID(string driverName)
        {
            // Unlike the bool methods, this one clears earlier error text first, because an empty
            // card number alone does not show whether the call failed.
            clearErrorMessages();
            // Stays empty when any step throws, so "" is returned together with the error fields.
            string cardId = "";
            // Records whether this call opened the slot, so that Final runs only for a slot opened
            // here.
            bool closeHandle = false;
            try
            {
                BrameroDriver bramero = new BrameroDriver();
                // The driver information is kept in the driverInfo field and decides the branches
                // below.
                this.driverInfo = bramero.GetDriverInfoByP11Driver(driverName);

                //0.ServiceInitSlot
                if (!initFlag && driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HICOS))
                {
                    // Opens the slot for reading the card number.
                    InternalHelper.ServiceInitSlot(driverName, this.BRAMERO_tokenSlot);
                    // Set right after ServiceInitSlot returns, so a failed init does not lead to
                    // Final.
                    closeHandle = true;
                }
                //2.FET-HCA中會使用HiCOS的Lib, GetCardID會失敗
                if (driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_PCSC))
                {
                    // HCA cards read through PC/SC get their serial number directly from the
                    // reader.
                    cardId = Bramero_HCA.AtxGetHCACardSNByPCSCReader();
                }
                else if(driverInfo.Name.Equals(BrameroDriver.DRIVER_NAME_HCA_RS232))
                {
                    // The RS232 branch does not read the card. It returns the serial saved by an
                    // earlier setComPort, which is empty if ClearHCACardInfo has run without a
                    // successful read since.
                    cardId = Bramero_HCA.Bramero_HCA_CardSN;
                }
                else
                {
                    // All other drivers go through the token library.
                    cardId = InternalHelper.GetCardIDWithoutHCA(driverInfo.Name);
                }
            }
            catch (BrameroException e)
            {
                // Stored as thrown.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                // The name reported is ServiceGetCardID.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            finally
            {
                //4.關閉Lib與device
                if (closeHandle)
                {
                    // Closes the library and device only when this call opened them.
                    InternalHelper.Final(true);
                }
            }
            // An empty string together with a non-empty errorMessage indicates failure.
            return cardId;
        }

        /// <summary>
        /// AES對稱式加密
        /// </summary>
        /// <param name="data">加密字串</param>
        /// <param name="pwd">密碼</param>
        /// <param name="envDataType">0 string, 1 militron, 2 unicode</param>
        /// <param name="Salt">鹽</param>
        /// <param name="HashAlgorithm">MD5或是SHA-1(SHA-1 160bit)</param>
        /// <param name="Iterations">迴圈次數</param>
        /// <param name="InitialVectors">初始向量</param>
        /// <param name="KeySize">加密長度預設256（AES-256）</param>
        /// <returns></returns>
        public bool AESEncryptByPwd(string data, string pwd, string envDataType = "2", string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1", int Iterations = 2000, string InitialVectors = "2A0R8E7S3R3D6102", int KeySize = 256)
        {
            // Set to true only after the encrypted data has been stored.
            bool flag = false;
            try
            {
                //0 編碼
                CSharpEncryptHelper helper = new CSharpEncryptHelper();
                // All parameters are passed to the helper unchanged, with AES chosen by the
                // constant. Unlike the token methods, envDataType is already a string, defaulting
                // to "2".
                byte[] encByte = helper.EncryptByCSharp(data, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, CSharpEncryptHelper._SYMMETRIC_ALGORITHM_AES);
                //1.電文格式
                this.BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, encByte);

                // Reached only when encryption and formatting both succeed.
                flag = true;
            }
            catch (BrameroException e)
            {
                // Stored as thrown, without the exception details added in the general catch.
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;

            }
            catch (Exception e)
            {
                // For other exceptions, the full e.ToString() text is appended in brackets after
                // the friendly message in both error fields.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method) + "[" + e.ToString() + "]";
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method) + "[" + e.ToString() + "]";
            }
            // The encrypted result is returned through BRAMERO_envEncodedData.
            return flag;
        }
    }
}
