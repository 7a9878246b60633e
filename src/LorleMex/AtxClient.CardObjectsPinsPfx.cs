using System;
using System.Runtime.InteropServices;
using JalmeRo;
using JalmeRo.helper;
using JalmeRo.common;
using System.Diagnostics;

namespace LorleMex
{
	/// <summary>
	///
	/// <para>名稱︰AtxClient</para>
	/// <para>功能︰ATX-Client類別</para>
	///
	/// </summary>
	public partial class AtxClient : IObjectSafety
	{
		/// <summary>
		///
		/// <para>名稱︰DelTokenObj</para>
		/// <para>功能︰刪除卡片物件</para>
		///
		/// <para>@param  whichobj      String    0 所有物件/私密金鑰/公開金鑰/憑證</para>
		/// <para>@param  SerialNumber  String    憑證物件須帶入 SerialNumber</para>
		/// <para>@return 成功與否      Boolean</para>
		///
		/// </summary>
		public bool DelTokenObj(string whichobj = "0", string SerialNumber = null)
		{
			// ret becomes true only when InternalHelper.DelTokenObj returns without throwing.
			// Nothing in this method writes errorMessage on success, so that field keeps whatever
			// an earlier failure left in it.
			bool ret = false;
			try{
                // The initialization check comes before the login check, so on a card that is
                // neither initialized nor logged in the caller gets the not-initialized message.
                if (!initFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }
                if (!AtxLoginFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_LOGIN);
                }
                // Both arguments reach the helper unchanged. With the defaults, the helper
                // receives "0" and a null SerialNumber.
                InternalHelper.DelTokenObj(whichobj, SerialNumber);
				ret = true;
			}
			catch (BrameroException e)
            {
				// A BrameroException already carries a message meant for the caller, so it is
				// stored as is in both fields.
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                // Frame 0 of a new StackTrace is the method that creates it, so method holds this
                // method's own name, here "DelTokenObj", which GenFriendlyErrorMessage receives
                // along with the raw exception text.
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰GenKeyPair</para>
		/// <para>功能︰產生金鑰對</para>
		///
		/// <para>@param  sLabel        String</para>
		/// <para>@param  sID          String</para>
		/// <para>@param  bToken       Int     1 token / 0 非token</para>
		/// <para>@param  bPrivateKey  Int     1 是 / 0 否</para>
		/// <para>@param  bPublicKey   Int     1 是 / 0 否</para>
		/// <para>@param  bSensitive   Int     1 是 / 0 否</para>
		/// <para>@return 成功與否     Boolean</para>
		///
		/// </summary>
		public bool GenKeyPair(string sLabel, string sID, int bToken, int bPrivateKey, int bPublicKey, int bSensitive)
		{
			// Same guard and error pattern as DelTokenObj: both flags must be set, and any
			// exception from the helper turns into a false return.
			bool ret = false;
			try{
                if (!initFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }
                if (!AtxLoginFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_LOGIN);
                }
				// The int flags are not range-checked here. A value other than 0 or 1 reaches
				// InternalHelper unchanged, and any rejection has to come from there as an
				// exception.
				InternalHelper.GenKeyPair(sLabel, sID, bToken, bPrivateKey, bPublicKey, bSensitive);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);

            }
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰GenCSR</para>
		/// <para>功能︰產生憑證申請書類別</para>
		///
		/// <para>@param  SubjectDN     String</para>
		/// <para>@param  hexKeyUsage   String    0199(Digital Signature) 0299(Key Encipherment)</para>
		/// <para>@param  base64CSR    String    base64格式的憑證申請書(請求端序列化)</para>
		/// <para>@param  keyID        String    非必填</para>
		/// <para>@return 成功與否     Boolean</para>
		///
		/// </summary>
		public bool GenCSR(string SubjectDN, String hexKeyUsage, ref string base64CSR, string keyID)
		{
			// base64CSR is a ref parameter that is assigned only after the CSR bytes arrive, so on
			// failure the caller's variable keeps the value it was passed in with.
			bool ret = false;
			try{
                if (!initFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }
                if (!AtxLoginFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_LOGIN);
                }
                // keyID is passed through even when null or empty. Whether that case is allowed is
                // left to InternalHelper.GenCSR.
                byte[] csr = InternalHelper.GenCSR(SubjectDN, hexKeyUsage, keyID);
				// The raw CSR bytes from the helper are base64-encoded here. Callers therefore get
				// text, never the binary form.
				base64CSR = BrameroUtility.EncodeBase64(csr);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);

			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰UnblockPin</para>
		/// <para>功能︰解密碼鎖定</para>
		///
		/// <para>@param  soPin       String</para>
		/// <para>@param  newPin      String</para>
		/// <para>@return 成功與否    Boolean</para>
		///
		/// </summary>
		public bool UnblockPin(string soPin, string newPin)
		{
			// Only initFlag is tested here. Unlike the object and key methods, a login is not
			// required before unblocking.
			bool ret = false;
			try{
                if (!initFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }
                // soPin and newPin are passed in that order. Wrong PINs surface as exceptions from
                // the helper, which the catches below turn into a false return.
                InternalHelper.UnblockPin(soPin, newPin);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);

			}
			return ret;
		}

        /// <summary>
        /// Unblocks the PIN from a single encrypted ubKey. PasswordHelper.DecryptUbKey turns it
        /// into '_'-separated fields: field 0 is a certificate serial number checked against the
        /// card, field 1 goes to VerifyUbKeyDate, and fields 2 and 3 become the two PIN arguments
        /// to InternalHelper.UnblockPin. For example, a decrypted "S_D_P_N" splits into four parts
        /// used in that order.
        /// </summary>
        public bool UnblockPin_client(string ubKey)
        {
            bool ret = false;
            try
            {
                // The empty-key check runs before the initialization check, so a null or empty
                // ubKey reports its own message even on an uninitialized card.
                if (string.IsNullOrEmpty(ubKey))
                {
                    throw new BrameroException("解鎖密碼為空");
                }
                if (!initFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }

                // If the decrypted text splits into fewer than four parts, a later index such as
                // aryParam[3] throws. The general catch below then records a friendly message and
                // the method returns false.
                string[] aryParam = PasswordHelper.DecryptUbKey(ubKey).Split(new char[] { '_' });
                // The return value of VerifyUbKeyDate is not used, so it can stop the unblock only
                // by throwing.
                InternalHelper.VerifyUbKeyDate(aryParam[1]);

                //檢查這張卡片是否為要解鎖的卡片
                object[] aCert = InternalHelper.GetCertFromToken("0",false);
                // With no certificates on the card the loop body never runs, chkCertPass stays
                // false, and the serial-mismatch error is thrown.
                int certsNums = aCert.Length;
                bool chkCertPass = false;
                // The loop does not stop at the first match, so every certificate is parsed.
                // Bramero_cert ends up holding the last certificate on the card, not the matching
                // one.
                for (int i = 0; i < certsNums; i++)
                {
                    // Each entry of aCert is cast to raw bytes and turned into an object array
                    // before being wrapped. This overwrites the shared Bramero_cert field on each
                    // pass.
                    Bramero_cert = new BrameroCertHelper(BrameroUtility.ByteToObject((byte[])aCert[i]));
                    // String.Equals compares ordinally and is case-sensitive, so field 0 must
                    // match exactly the text that getSerialNumber produces.
                    if(Bramero_cert.getSerialNumber().Equals(aryParam[0])){
                        chkCertPass = true;
                    }
                }

                // Reached only after every certificate has been examined. The PIN is not touched
                // unless at least one serial matched.
                if (!chkCertPass)
                {
                    throw new BrameroException("憑證序號不符合");
                }
                
                // Field 2 takes the soPin position and field 3 the newPin position of
                // InternalHelper.UnblockPin, the same order used by the public UnblockPin.
                InternalHelper.UnblockPin(aryParam[2], aryParam[3]);
                ret = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);

            }
            return ret;
        }

		/// <summary>
		///
		/// <para>名稱︰ChangePin</para>
		/// <para>功能︰更換密碼</para>
		///
		/// <para>@param  oldPin      String</para>
		/// <para>@param  newPin      String</para>
		/// <para>@return 成功與否    Boolean</para>
		///
		/// </summary>
		public bool ChangePin(string oldPin, string newPin)
		{
			// Like UnblockPin, this needs only initFlag. Checking oldPin is left to
			// InternalHelper.ChangePin, which signals failure by throwing.
			bool ret = false;
			try{
                if (!initFlag)
                {
                    throw new BrameroException(MessageResource.ERROR_CARD_NO_INITIALIZE);
                }
                InternalHelper.ChangePin(oldPin, newPin);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);

			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰KeepPassword</para>
		/// <para>功能︰密碼保護區(定時效)</para>
		///
		/// <para>@param  keepMin      Int</para>
		///
		/// </summary>
		public void KeepPassword(int keepMin)
		{
			// The method returns void, so a caller can detect a failure only by inspecting
			// errorMessage or kernelErrorMessage afterwards.
			try
			{
				// The keep period is in minutes. It is handled by a new BrameroPincode each call,
				// so any kept state lives outside this instance.
				BrameroPincode bramero_keypin = new BrameroPincode();
				bramero_keypin.keepPassword(keepMin);
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
		}

		/// <summary>
		///
		/// <para>名稱︰isPasswordKeep</para>
		/// <para>功能︰判斷憑證密碼是否為效期內</para>
		///
		/// <para>@return 是否為效期內  Int 1是 0否</para>
		///
		/// </summary>
		public int isPasswordKeep()
		{
			// An exception also leaves ret at 0, so a 0 result means either that the password is
			// not kept or that the check itself failed.
			int ret = 0;
			try
			{
				// A fresh BrameroPincode is asked each time, so the answer reflects any
				// keepPassword call made through a separate instance.
				BrameroPincode bramero_keypin = new BrameroPincode();
				if (bramero_keypin.isPasswordKeep())
				{
					ret = 1;
				}
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰EncodeRSAPublicKey</para>
		/// <para>功能︰取出智能卡RSA公開金鑰</para>
		///
		/// <para>@param  base64RSAPublicKey       String    base64格式的ASN.1公開金鑰(7A.81.xx-7F.49.SEQUENCE.82.81.xx(N)-81-xx(E))</para>
		/// <para>@return 成功與否                 Boolean  true通過</para>
		///
		/// </summary>
		public bool EncodeRSAPublicKey(ref string base64RSAPublicKey)
		{
			// No initFlag or AtxLoginFlag check is made here. Any card state problem has to come
			// back from InternalHelper as an exception.
			bool ret = false;
			try{
				// The ref parameter is assigned only when the helper returns, so on failure the
				// caller's string is left as it was passed in.
				base64RSAPublicKey = InternalHelper.EncodeRSAPublicKey();
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰EncodeByPwd</para>
		/// <para>功能︰密碼單一加密</para>
		///
		/// <para>@param  data               Object    被加密物件String/byte[]/Hex</para>
		/// <para>@param  pwd                String    password</para>
		/// <para>@param  alg                Int       加密演算法，預設值 7</para>
		/// <para>@param  envDataType        String    消息型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否            Boolean</para>
		///
		/// </summary>
		public bool EncodeByPwd(object data, string pwd, int alg = 7, string envDataType = "2")
		{
			// No card flag is checked. This works only with the supplied data and pwd through
			// PasswordHelper.
			bool ret = false;
			try{
				// alg defaults to 7 and the output format defaults to "2", base64. The result is
				// stored in BRAMERO_envEncodedData, not returned.
				byte[] bramero_envData = PasswordHelper.EncodeByPwd(data, pwd, alg);
				// BRAMERO_envEncodedData receives whatever object
				// ByteArraySwitchToObjectByDataFormat builds for envDataType, so readers must know
				// which format was requested.
				BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, bramero_envData);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
            return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰DecodeByPwd</para>
		/// <para>功能︰密碼單一解密</para>
		///
		/// <para>@param  envData            Object     被解密物件String/byte[]/Hex</para>
		/// <para>@param  pwd                String     password</para>
		/// <para>@param  envDataType        String     消息型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否           Boolean</para>
		///
		/// </summary>
		public bool DecodeByPwd(object envData, string pwd, string envDataType = "2")
		{
			// Neither card flag is checked. Decryption depends only on envData, pwd and
			// PasswordHelper.
			bool ret = false;
			try{
				// Here envDataType says how the incoming envData is encoded, whereas in
				// EncodeByPwd it chose the output format. Passing the same value to both lets the
				// encoded result be fed straight back in.
				byte[] bramero_envData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, envData);
                // The binary plaintext is kept in BRAMERO_envDecodedBinData and a PrintVar
                // rendering in BRAMERO_envDecodedData. If PrintVar throws, the binary field has
                // already been updated even though the method returns false.
                BRAMERO_envDecodedBinData = PasswordHelper.DecodeByPwd(bramero_envData, pwd);
				BRAMERO_envDecodedData = BrameroUtility.PrintVar(BRAMERO_envDecodedBinData);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰EncodeByPfx</para>
		/// <para>功能︰憑證資料加密實作</para>
		///
		/// <para>@param  data              String    資料內容</para>
		/// <para>@param  pfxPath           String    pfx路徑</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool EncodeByPfx(string data, string pfxPath, string pfxPwd, string envDataType = "2")
		{
			// The PFX flag is raised inside the try, and the finally below always lowers it,
			// including when GetPinCode or the encryption throws.
			bool ret = false;

			try
			{
				PfxHelper.isUsingPFX(true);
				BrameroPincode bramero_keypin = new BrameroPincode();
				// pfxPwd is replaced by GetPinCode's result, and that value, not the raw argument,
				// is what PfxHelper and renewPassword receive.
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);
				byte[] bramero_EncodeByPFX = PfxHelper.EncodeByPfx(data, pfxPath, pfxPwd);
				
				// renewPassword is reached only after EncodeByPfx returns, so a password that
				// fails to open the PFX is never renewed.
				bramero_keypin.renewPassword(pfxPwd);

				// The encrypted bytes are formatted per envDataType. With the default "2" the
				// field receives base64 text.
				BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, bramero_EncodeByPFX);

                ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				// Lowering the flag in finally keeps it from staying raised after an exception,
				// which would otherwise leave PfxHelper in PFX mode for later calls.
				PfxHelper.isUsingPFX(false);
			}	
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰EncodeByPFXData</para>
		/// <para>功能︰憑證資料加密實作</para>
		///
		/// <para>@param  data              String    資料內容</para>
		/// <para>@param  pfx               String    pfx格式(base64)</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool EncodeByPFXData(string data, string pfx, string pfxPwd, string envDataType = "2")
		{
			bool ret = false;

			try
			{
				// Same order as EncodeByPfx, except that the PFX comes as base64 text and is
				// written to disk first.
				PfxHelper.isUsingPFX(true);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

				// The temporary file is created before the inner try. If SaveTempPFX throws there
				// is no path to delete, and the outer catch handles the failure.
				string tempPfxPath = PfxHelper.SaveTempPFX(pfx);
				try
				{
					byte[] bramero_EncodeByPFX = PfxHelper.EncodeByPfx(data, tempPfxPath, pfxPwd);

					bramero_keypin.renewPassword(pfxPwd);

					BRAMERO_envEncodedData = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, bramero_EncodeByPFX);
				}
				finally
				{
					// This inner finally runs before the outer catch blocks, so the temporary PFX
					// file is removed on both success and failure.
					PfxHelper.DeleteTempPFX(tempPfxPath);
				}

				// ret is set only after the delete finishes. If DeleteTempPFX throws, the method
				// returns false even though BRAMERO_envEncodedData was already written.
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}

        /// <summary>
        ///
        /// <para>名稱︰DecodeByPfx</para>
        /// <para>功能︰憑證資料解密實作</para>
        ///
        /// <para>@param  envData           Object    解密物件String/byte[]/Hex</para>
        /// <para>@param  pfxPath           String    pfx路徑</para>
        /// <para>@param  pfxPwd            String    pfx密碼</para>
        /// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
        /// <para>@return 成功與否          Boolean</para>
        ///
        /// </summary>
        public bool DecodeByPfx(object envData, string pfxPath, string pfxPwd, string envDataType = "2")
        {
            bool ret = false;

            try
            {
				PfxHelper.isUsingPFX(true);

                // The input is converted before the password is resolved, so malformed envData
                // fails before GetPinCode or the PFX is touched.
                byte[] bramero_envData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, envData);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

                // The PFX file at pfxPath is read by PfxHelper each call. Nothing here caches it
                // between calls.
                BRAMERO_envDecodedBinData = PfxHelper.DecodeByPfx(bramero_envData, pfxPath, pfxPwd);
                BRAMERO_envDecodedData = BrameroUtility.PrintVar(BRAMERO_envDecodedBinData);

				// Renewal follows the two decoded-field writes, so it happens only when decryption
				// and PrintVar both succeed.
				bramero_keypin.renewPassword(pfxPwd);

                ret = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
            return ret;
        }

		/// <summary>
		///
		/// <para>名稱︰DecodeByPFXData</para>
		/// <para>功能︰憑證資料解密實作</para>
		///
		/// <para>@param  envData           Object    解密物件String/byte[]/Hex</para>
		/// <para>@param  pfx               String    pfx格式(base64)</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool DecodeByPFXData(object envData, string pfx, string pfxPwd, string envDataType = "2")
		{
			bool ret = false;

			try
			{
				// The flow matches DecodeByPfx, with the base64 PFX first saved to a temporary
				// path that the nested finally removes.
				PfxHelper.isUsingPFX(true);

				byte[] bramero_envData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, envData);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

				// The path is created after the input conversion and password lookup, so failures
				// in those steps leave no file behind.
				string tempPfxPath = PfxHelper.SaveTempPFX(pfx);
				try
				{
					BRAMERO_envDecodedBinData = PfxHelper.DecodeByPfx(bramero_envData, tempPfxPath, pfxPwd);
					BRAMERO_envDecodedData = BrameroUtility.PrintVar(BRAMERO_envDecodedBinData);

					bramero_keypin.renewPassword(pfxPwd);
				}
				finally
				{
					// Deletion runs before the outer catches record any error, so no temporary PFX
					// is left behind on either path.
					PfxHelper.DeleteTempPFX(tempPfxPath);
				}
				
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}

        /// <summary>
        ///
        /// <para>名稱︰GetCertFromPFX</para>
        /// <para>功能︰從pfx取出憑證</para>
        ///
        /// <para>@param  pfxPath           String    pfx路徑</para>
        /// <para>@param  pfxPwd            String    pfx密碼</para>
        /// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
        /// <para>@return 成功與否          Boolean</para>
        ///
        /// </summary>
        public bool GetCertFromPFX(string pfxPath, string pfxPwd, string envDataType = "2")
        {
            bool ret = false;

            try
            {
				// Unlike the signing methods, this uses GetCertFromPFX2, which returns a byte
				// array that can be formatted directly.
				PfxHelper.isUsingPFX(true);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);
				byte[] bramero_getCertificatesFromPFX = PfxHelper.GetCertFromPFX2(pfxPath, pfxPwd);

				bramero_keypin.renewPassword(pfxPwd);

                // BRAMERO_certificates is formatted per envDataType here, while the signing
                // methods store raw bytes in the same field, so its form depends on which method
                // last filled it.
                BRAMERO_certificates = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, bramero_getCertificatesFromPFX);

                ret = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
            return ret;
        }

		/// <summary>
		///
		/// <para>名稱︰GetCertFromPFXData</para>
		/// <para>功能︰從pfx取出憑證</para>
		///
		/// <para>@param  pfx               String    pfx格式(base64)</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool GetCertFromPFXData(string pfx, string pfxPwd, string envDataType = "2")
		{
			bool ret = false;

			try
			{
				PfxHelper.isUsingPFX(true);
				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);
				// Password resolution comes before the temporary file is written, so a GetPinCode
				// failure creates no file.
				string tempPfxPath = PfxHelper.SaveTempPFX(pfx);
				try
				{
					byte[] bramero_getCertificatesFromPFX = PfxHelper.GetCertFromPFX2(tempPfxPath, pfxPwd);

					bramero_keypin.renewPassword(pfxPwd);
					BRAMERO_certificates = BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, bramero_getCertificatesFromPFX);
				}
				finally
				{
					// Cleanup sits in its own finally so the file is removed whether or not
					// GetCertFromPFX2 or the formatting throws.
					PfxHelper.DeleteTempPFX(tempPfxPath);
				}
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰EncodeP7SignedDataByPFX</para>
		/// <para>功能︰簽署資料(TypeByteArray)</para>
		///
		/// <para>@param  pfxPath           String    pfx路徑</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  dataString        String    資料內容</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool EncodeP7SignedDataByPFX(string pfxPath, string pfxPwd, string dataString)
		{
			bool ret = false;
			try
			{
				PfxHelper.isUsingPFX(true);
				// The string is turned into bytes and then into an object array, because both this
				// signing overload and EncodePKCS7 take the data in object-array form.
				byte[] bramero_data = BrameroUtility.WideCharToByteArray(dataString);
                object[] bramero_dataObject = BrameroUtility.ByteToObject(bramero_data);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);
                // The signature covers exactly the bytes produced from dataString, so a verifier
                // must rebuild the same bytes from the same string.
                object[] bramero_Signature = PfxHelper.SignDataByPFX(bramero_dataObject, pfxPath, pfxPwd);

				bramero_keypin.renewPassword(pfxPwd);

				// The PFX is opened a second time with the same resolved password, now to collect
				// its certificates for the signed-data structure.
				object[] bramero_Certificates = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
				// The certificates are stored as raw bytes, with no envDataType choice, before the
				// PKCS7 is built. If EncodePKCS7 then throws, this field is already updated while
				// the method returns false.
				BRAMERO_certificates = BrameroUtility.ObjectToByte(bramero_Certificates);
				BrameroPKCS7Helper bramero_p7 = new BrameroPKCS7Helper();
                // The PKCS7 structure is assembled locally from three parts: the original data,
                // the signature bytes and the certificate bytes.
                byte[] P7 = bramero_p7.EncodePKCS7(bramero_dataObject, BrameroUtility.ObjectToByte(bramero_Signature), BrameroUtility.ObjectToByte(bramero_Certificates));
				// The result is always hex-encoded here. This method has no output-format
				// parameter.
				BRAMERO_p7SignedData = BrameroUtility.EncodeHex(P7);
		
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰EncodeP7SignedDataByPFXData</para>
		/// <para>功能︰簽署資料(TypeByteArray)</para>
		///
		/// <para>@param  pfx               String    pfx格式(base64)</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  dataString        String    資料內容</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool EncodeP7SignedDataByPFXData(string pfx, string pfxPwd, string dataString)
		{
			bool ret = false;
			try
			{
				// This follows EncodeP7SignedDataByPFX but reads the PFX from a base64 string
				// through a temporary file.
				PfxHelper.isUsingPFX(true);
				
				byte[] bramero_data = BrameroUtility.WideCharToByteArray(dataString);
				object[] bramero_dataObject = BrameroUtility.ByteToObject(bramero_data);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

				// Everything that needs the PFX file, signing and certificate extraction alike,
				// runs inside the inner try so the file is removed afterwards.
				string tempPfxPath = PfxHelper.SaveTempPFX(pfx);
				try
				{
					// Signing and certificate extraction both use tempPfxPath, so the file must
					// exist until after GetCertFromPFX returns.
					object[] bramero_Signature = PfxHelper.SignDataByPFX(bramero_dataObject, tempPfxPath, pfxPwd);

					bramero_keypin.renewPassword(pfxPwd);

					object[] bramero_Certificates = PfxHelper.GetCertFromPFX(tempPfxPath, pfxPwd);
					BRAMERO_certificates = BrameroUtility.ObjectToByte(bramero_Certificates);
					BrameroPKCS7Helper bramero_p7 = new BrameroPKCS7Helper();
					byte[] P7 = bramero_p7.EncodePKCS7(bramero_dataObject, BrameroUtility.ObjectToByte(bramero_Signature), BrameroUtility.ObjectToByte(bramero_Certificates));
					BRAMERO_p7SignedData = BrameroUtility.EncodeHex(P7);
				}
				finally
				{
					// Runs before BRAMERO_p7SignedData is read by any caller, so the temporary
					// file never outlives the call.
					PfxHelper.DeleteTempPFX(tempPfxPath);
				}
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}

        /// <summary>
        /// This private method signs the bytes of dataString with the PFX at pfxPath and stores the
        /// helper's signed-data bytes hex-encoded in BRAMERO_p7SignedData.
        /// </summary>
        private bool EncodeP7SignedDataByPFX2(string pfxPath, string pfxPwd, string dataString)
        {
            bool ret = false;
            try
            {
				PfxHelper.isUsingPFX(true);
                //資料簽署
                byte[] bramero_data = BrameroUtility.WideCharToByteArray(dataString);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);
				// This overload takes the byte array directly, and its result is already the
				// signed-data bytes. Unlike the public signing method, nothing is assembled here
				// with BrameroPKCS7Helper.
				byte[] bramero_P7SignedData = PfxHelper.SignDataByPFX(bramero_data, pfxPath, pfxPwd);

				bramero_keypin.renewPassword(pfxPwd);
				
				// Hex is the only output form, matching the public PKCS7 methods.
				BRAMERO_p7SignedData = BrameroUtility.EncodeHex(bramero_P7SignedData);
                ret = true;
            }
            catch (BrameroException e)
            {
                errorMessage = e.Message;
                kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                // In these private methods errorMessage also carries the stack trace, while
                // kernelErrorMessage gets only the message, so the two fields differ.
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message + e.StackTrace, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
            }
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
            return ret;
        }

		/// <summary>
		/// This private method is the base64-PFX counterpart of EncodeP7SignedDataByPFX2, signing
		/// through a temporary file that is deleted afterwards.
		/// </summary>
		private bool EncodeP7SignedDataByPFXData2(string pfx, string pfxPwd, string dataString)
		{
			bool ret = false;
			try
			{
				PfxHelper.isUsingPFX(true);

				byte[] bramero_data = BrameroUtility.WideCharToByteArray(dataString);

				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);

				string tempPfxPath = PfxHelper.SaveTempPFX(pfx);
				try
				{
					// The byte-array overload of SignDataByPFX returns the finished signed data,
					// so no BrameroPKCS7Helper step follows.
					byte[] bramero_P7SignedData = PfxHelper.SignDataByPFX(bramero_data, tempPfxPath, pfxPwd);

					bramero_keypin.renewPassword(pfxPwd);

					BRAMERO_p7SignedData = BrameroUtility.EncodeHex(bramero_P7SignedData);
				}
				finally
				{
					PfxHelper.DeleteTempPFX(tempPfxPath);
				}
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                // As in EncodeP7SignedDataByPFX2, only errorMessage includes the stack trace text.
                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message + e.StackTrace, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}

		/// <summary>
		///
		/// <para>名稱︰SignDataByPFX</para>
		/// <para>功能︰簽署資料(TypeSignString)</para>
		///
		/// <para>@param  dataString        String    資料內容</para>
		/// <para>@param  pfxPath           String    pfx路徑</para>
		/// <para>@param  pfxPwd            String    pfx密碼</para>
		/// <para>@param  envDataType       String    輸出資料型態 "0"-byte[]/"1"-Hex/"2"-base64</para>
		/// <para>@return 成功與否          Boolean</para>
		///
		/// </summary>
		public bool SignDataByPFX(string dataString, string pfxPath, string pfxPwd, string envDataType = "2")
		{
			// dataString goes to PfxHelper as a string, unlike the PKCS7 methods, which first
			// convert it with WideCharToByteArray.
			bool ret = false;
			try
			{
				PfxHelper.isUsingPFX(true);
				BrameroPincode bramero_keypin = new BrameroPincode();
				pfxPwd = bramero_keypin.GetPinCode(pfxPwd);
				// Only the signature is formatted by envDataType. The certificates are always
				// stored as raw bytes in BRAMERO_certificates.
				object[] bramero_Signature = PfxHelper.SignDataByPFX(dataString, pfxPath, pfxPwd);

				bramero_keypin.renewPassword(pfxPwd);
				// The certificates are read after renewPassword, with the same resolved password
				// that just opened the PFX for signing.
				object[] bramero_Certificates = PfxHelper.GetCertFromPFX(pfxPath, pfxPwd);
				BRAMERO_certificates = BrameroUtility.ObjectToByte(bramero_Certificates);
				// ObjectArraySwitchToObjectByDataFormat is used because the signature comes back
				// as an object array. With the default "2", BRAMERO_signature holds base64 text.
				BRAMERO_signature = BrameroUtility.ObjectArraySwitchToObjectByDataFormat(envDataType, bramero_Signature);
				ret = true;
			}
			catch (BrameroException e)
			{
				errorMessage = e.Message;
				kernelErrorMessage = e.Message;
			}
			catch (Exception e)
			{
                string method = new StackTrace().GetFrame(0).GetMethod().Name;

                errorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
                kernelErrorMessage = ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, method);
			}
			finally
			{
				// The flag is lowered here as in every other PFX method, so a failed signing
				// leaves no lingering PFX mode.
				PfxHelper.isUsingPFX(false);
			}
			return ret;
		}
	}
}
