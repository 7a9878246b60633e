/*
 * Holds the shared state of AtxClient and its password-based symmetric encryption entry points.
 * Both parts of the class leave results in the public BRAMERO_* fields and failure text in
 * errorMessage and kernelErrorMessage. Callers check the bool or int status first and then read
 * those fields. The IObjectSafety members answer a script host's query with fixed flags. The
 * encrypt and decrypt wrappers convert between bytes and the envDataType form and delegate the
 * cipher work to CSharpEncryptHelper with an algorithm constant.
 */
namespace LorleMex
{
    #region

    using System;
    using System.Runtime.InteropServices;

    #endregion

    public partial class AtxClient : IObjectSafety
    {
        #region 宣告
        
        //ARES底層橋接器
        private JalmeRo.helper.BrameroHCAHelper Bramero_HCA = new JalmeRo.helper.BrameroHCAHelper();

        //健保卡讀取Helper
        private JalmeRo.helper.HealthIDCardHelper Bramero_HealthIDCard = new JalmeRo.helper.HealthIDCardHelper();

        /// <summary>
        /// Every catch in the class writes the same text here and to kernelErrorMessage. Success
        /// clears neither, so an earlier failure's message can remain after a later call succeeds;
        /// the return value is what tells whether a call failed.
        /// </summary>
        public string errorMessage = "";
        public string kernelErrorMessage = "";
        /// <summary>
        /// Filled from InternalHelper.GetVersion() as part of construction, so that helper is
        /// called each time an AtxClient is created, before any Init.
        /// </summary>
        private string uPKI_VAR = JalmeRo.helper.InternalHelper.GetVersion();
        private bool waitingDialogFlag = true;
        /// <summary>
        /// -1 marks no slot or handle; Finalize and Finalize_NoFreeLib put both back to this value.
        /// </summary>
        public int BRAMERO_tokenSlot = -1;
        public int BRAMERO_tokenHandle = -1;
        /// <summary>
        /// Result fields are typed object because their content depends on which method wrote them
        /// and on envDataType. BRAMERO_certificates, for instance, holds an array or a single
        /// element after the certificate readers and a flattened byte array after the PKCS#7
        /// methods.
        /// </summary>
        public object BRAMERO_content = null;
        public string BRAMERO_contentToWideChar = "";
        public object BRAMERO_fileContent = null;
        public object BRAMERO_envEncodedData = null;
        public string BRAMERO_envDecodedData = "";
        public object BRAMERO_envDecodedBinData = null;
        public object BRAMERO_certificates = null;
        public object BRAMERO_p7SignedData = null;
        public object BRAMERO_signature = null;
        public byte[] BRAMERO_binSignature = null;
        public object BRAMERO_CardATRs = null;
        public string BRAMERO_tsRequestB64 = "";
        public string BRAMERO_tsSignedDataB64 = "";
        public string BRAMERO_tsSignedTime = "";
        public string BRAMERO_tsSignerCertB64 = "";
        public string BRAMERO_tsResponseDataB64 = "";

        /// <summary>
        /// Set only by a successful Init and cleared by either Finalize method. While it is false,
        /// most card methods throw ERROR_CARD_NO_INITIALIZE.
        /// </summary>
        private bool initFlag = false;
        /// <summary>
        /// True while a token session is open. It is set by Login and by the methods that log in
        /// with a PIN, and cleared by Logout and by those methods' finally blocks.
        /// </summary>
        private bool AtxLoginFlag = false;
        /// <summary>
        /// Stored by Init from ATR detection and read by the certificate methods that branch on
        /// driverInfo.Name.
        /// </summary>
        private JalmeRo.model.DriverInfo driverInfo = null;
        private JalmeRo.helper.BrameroCertHelper Bramero_cert = null;

        //Protect
        private IntPtr hwCurrWin = IntPtr.Zero;
        private bool stopRemoveTimer = false;
        private bool stopInsertTimer = false;

        /// <summary>
        /// Win32 functions from user32.dll for getting and setting keyboard focus, finding a
        /// window's ancestor, and enabling or showing a window; hwCurrWin holds a window handle
        /// starting at IntPtr.Zero.
        /// </summary>
        [DllImport("user32.dll")]
        private static extern IntPtr GetFocus();
        [DllImport("user32.dll")]
        private static extern IntPtr GetAncestor(IntPtr hWnd, uint gaFlags);
        [DllImport("user32.dll")]
        private static extern IntPtr SetFocus(IntPtr hWnd);
        [DllImport("user32.dll")]
        private static extern bool EnableWindow(IntPtr hWnd, bool bEnable);
        [DllImport("user32.dll")]
        private static extern bool ShowWindow(IntPtr hWnd, int nCmdShow);
        
        #endregion

        /// <summary>
        /// Does nothing; all state comes from the field initializers, and no card is touched until
        /// Init is called.
        /// </summary>
        public AtxClient()
        {
        }

        /// <summary>
        /// IObjectSafety is the COM interface a browser host queries before letting script drive an
        /// ActiveX control. This reports the untrusted-caller and untrusted-data flags as both
        /// supported and enabled, for every riid.
        /// </summary>
        public void GetInterfaceSafetyOptions(int riid, out int pdwSupportedOptions, out int pdwEnabledOptions)
        {
            pdwSupportedOptions = IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_CALLER | IObjectSafetyEnums.INTERFACESAFE_FOR_UNTRUSTED_DATA;
            pdwEnabledOptions = pdwSupportedOptions;
        }

        /// <summary>
        /// Accepts the host's request and stores nothing, so GetInterfaceSafetyOptions keeps
        /// reporting the same flags whatever is passed here.
        /// </summary>
        public void SetInterfaceSafetyOptions(int riid, int pdwSupportedOptions, int pdwEnabledOptions)
        {
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行AES解密
        /// </summary>
        /// <param name="env_data">密文字串，系統會依envDataType進行資料解碼</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool AESDecryptByPwd(
            string env_data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 256)
        {
            try
            {
                // The ciphertext is decoded to bytes according to envDataType before decryption.
                // The plaintext string is then placed in BRAMERO_envDecodedData rather than
                // returned, and only after both steps succeed.
                var _envByteData = JalmeRo.common.BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, env_data);
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                this.BRAMERO_envDecodedData = encryptHelper.DecryptByCSharp(_envByteData, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_AES);

                // Returning from inside the try means the final return false is reached only
                // through one of the catches.
                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                // Only this wrapper appends e.ToString() in brackets, so its error text also
                // carries the exception type and stack trace; the other wrappers store the
                // friendly message alone.
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString) + "[" + e.ToString() + "]";
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString) + "[" + e.ToString() + "]";
            }

            return false;
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行3DES加密
        /// </summary>
        /// <param name="data">明文資料，系統會依envDataType進行加密文格式轉換</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定加密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool TripleDESEncryptByPwd(
            string data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 192)
        {
            // The plaintext string goes to the helper directly, and only the resulting cipher
            // bytes are converted by envDataType before landing in BRAMERO_envEncodedData. A later
            // TripleDESDecryptByPwd call recovers the text only if every argument, envDataType
            // included, matches this one.
            try
            {
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                var _envByteData = encryptHelper.EncryptByCSharp(data, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_3DES);
                // This is the same converter the token methods use, so envDataType codes mean the
                // same thing for the password wrappers and for the card operations.
                this.BRAMERO_envEncodedData = JalmeRo.common.BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, _envByteData);

                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
            }

            return false;
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行3DES解密
        /// </summary>
        /// <param name="env_data">密文字串，系統會依envDataType進行資料解碼</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool TripleDESDecryptByPwd(
            string env_data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 192)
        {
            // KeySize defaults follow each algorithm's usual bit length: 192 for 3DES, 256 for
            // AES, 64 for DES and 128 for RC2. Salt, HashAlgorithm, Iterations and InitialVectors
            // share the same defaults across all seven wrappers.
            try
            {
                // Same decode-then-decrypt order as AESDecryptByPwd; only the algorithm constant
                // and the KeySize default differ.
                var _envByteData = JalmeRo.common.BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, env_data);
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                this.BRAMERO_envDecodedData = encryptHelper.DecryptByCSharp(_envByteData, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_3DES);

                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
            }

            return false;
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行DES加密
        /// </summary>
        /// <param name="data">明文資料，系統會依envDataType進行加密文格式轉換</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定加密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool DESEncryptByPwd(
            string data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 64)
        {
            try
            {
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                // The DES constant selects the algorithm inside CSharpEncryptHelper; apart from
                // that and the KeySize default of 64, this matches TripleDESEncryptByPwd step for
                // step.
                var _envByteData = encryptHelper.EncryptByCSharp(data, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_DES);
                this.BRAMERO_envEncodedData = JalmeRo.common.BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, _envByteData);

                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
            }

            return false;
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行DES解密
        /// </summary>
        /// <param name="env_data">密文字串，系統會依envDataType進行資料解碼</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool DESDecryptByPwd(
            string env_data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 64)
        {
            try
            {
                // A failure in either the envDataType decoding or the decryption ends in a catch.
                // BRAMERO_envDecodedData is assigned only after both succeed, so it then keeps its
                // previous value.
                var _envByteData = JalmeRo.common.BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, env_data);
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                this.BRAMERO_envDecodedData = encryptHelper.DecryptByCSharp(_envByteData, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_DES);

                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
            }

            return false;
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行RC2加密
        /// </summary>
        /// <param name="data">明文資料，系統會依envDataType進行加密文格式轉換</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定加密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool RC2EncryptByPwd(
            string data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 128)
        {
            try
            {
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                // If encryption or the format conversion throws, BRAMERO_envEncodedData keeps its
                // previous value, because it is assigned only after both return.
                var _envByteData = encryptHelper.EncryptByCSharp(data, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_RC2);
                this.BRAMERO_envEncodedData = JalmeRo.common.BrameroUtility.ByteArraySwitchToObjectByDataFormat(envDataType, _envByteData);

                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
            }

            return false;
        }

        /// <summary>
        ///     傳入密碼與加解密資料，由.Net進行RC2解密
        /// </summary>
        /// <param name="env_data">密文字串，系統會依envDataType進行資料解碼</param>
        /// <param name="pwd">明文形式之密碼</param>
        /// <param name="envDataType">指定密文格式(1.byte陣列形式、2.base64字串形式)</param>
        /// <param name="Salt">Salt字串，需與.Net加密端相同</param>
        /// <param name="HashAlgorithm">HashAlgorithm，需與.Net加密端相同</param>
        /// <param name="Iterations">Iterations，需與.Net加密端相同</param>
        /// <param name="InitialVectors">initialVectors，需與.Net加密端相同，長度僅能為16位</param>
        /// <param name="KeySize">KeySize，需與.Net加密端相同</param>
        /// <returns>回傳值為執行結果（true成功 /false失敗）</returns>
		public bool RC2DecryptByPwd(
            string env_data,
            string pwd,
            string envDataType = "2",
            string Salt = "ARESRD12",
            string HashAlgorithm = "SHA1",
            int Iterations = 2000,
            string InitialVectors = "2A0R8E7S3R3D6102",
            int KeySize = 128)
        {
            try
            {
                // RC2 with a default KeySize of 128; otherwise the same decode, decrypt and cache
                // steps as the other decrypt wrappers.
                var _envByteData = JalmeRo.common.BrameroUtility.ObjectSwitchToByteArrayByDataFormat(envDataType, env_data);
                var encryptHelper = new JalmeRo.helper.CSharpEncryptHelper();
                this.BRAMERO_envDecodedData = encryptHelper.DecryptByCSharp(_envByteData, pwd, Salt, HashAlgorithm, Iterations, InitialVectors, KeySize, JalmeRo.helper.CSharpEncryptHelper._SYMMETRIC_ALGORITHM_RC2);

                return true;
            }
            catch (JalmeRo.BrameroException e)
            {
                this.errorMessage = e.Message;
                this.kernelErrorMessage = e.Message;
            }
            catch (Exception e)
            {
                string cmdString = new System.Diagnostics.StackTrace().GetFrame(0).GetMethod().Name;
                this.errorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
                this.kernelErrorMessage = JalmeRo.helper.ErrorCodeHelper.GenFriendlyErrorMessage(e.Message, cmdString);
            }

            return false;
        }

        /// <summary>
        /// Resets both error fields to empty strings.
        /// </summary>
        private void clearErrorMessages()
        {
            this.errorMessage = "";
            this.kernelErrorMessage = "";
        }
    }
}
