namespace JalmeRo {
    using System;
    
    
    /// <summary>
    ///   一個強類型的資源類別，用於查閱當地語系化的字串等等。
    /// </summary>
    // 這個類別是自動利用 StronglyTypedResourceBuilder
    // 類別透過類似 ResGen 或 Visual Studio 的工具自動產生。
    // 若要加入或移除成員，請編輯您的 .ResX 檔，然後重新執行 ResGen
    // (利用 /str 選項)，或重建您的 VS 專案。
    [global::System.CodeDom.Compiler.GeneratedCodeAttribute("System.Resources.Tools.StronglyTypedResourceBuilder", "4.0.0.0")]
    [global::System.Diagnostics.DebuggerNonUserCodeAttribute()]
    [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
    public class MessageResource {
        
        private static global::System.Resources.ResourceManager resourceMan;
        
        private static global::System.Globalization.CultureInfo resourceCulture;
        
        [global::System.Diagnostics.CodeAnalysis.SuppressMessageAttribute("Microsoft.Performance", "CA1811:AvoidUncalledPrivateCode")]
        internal MessageResource() {
        }
        
        /// <summary>
        ///   傳回這個類別使用的快取的 ResourceManager 執行個體。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Resources.ResourceManager ResourceManager {
            get {
                if (object.ReferenceEquals(resourceMan, null)) {
                    global::System.Resources.ResourceManager temp = new global::System.Resources.ResourceManager("JalmeRo.MessageResource", typeof(MessageResource).Assembly);
                    resourceMan = temp;
                }
                return resourceMan;
            }
        }
        
        /// <summary>
        ///   覆寫目前執行緒的 CurrentUICulture 屬性，對
        ///   所有資源查閱使用這個強類型資源類別。
        /// </summary>
        [global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Advanced)]
        public static global::System.Globalization.CultureInfo Culture {
            get {
                return resourceCulture;
            }
            set {
                resourceCulture = value;
            }
        }
        
        /// <summary>
        ///   查詢類似 Cancel 的當地語系化字串。
        /// </summary>
        public static string BUTTON_CANCEL {
            get {
                return ResourceManager.GetString("BUTTON_CANCEL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 OK 的當地語系化字串。
        /// </summary>
        public static string BUTTON_OK {
            get {
                return ResourceManager.GetString("BUTTON_OK", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 User cancels. 的當地語系化字串。
        /// </summary>
        public static string ERROR_CANCEL_BY_USER {
            get {
                return ResourceManager.GetString("ERROR_CANCEL_BY_USER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Card driver not exist. 的當地語系化字串。
        /// </summary>
        public static string ERROR_CARD_NO_DRIVER {
            get {
                return ResourceManager.GetString("ERROR_CARD_NO_DRIVER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Card service be locked, please remove card and try again later. 的當地語系化字串。
        /// </summary>
        public static string ERROR_CARD_NO_INITIALIZE {
            get {
                return ResourceManager.GetString("ERROR_CARD_NO_INITIALIZE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Card driver can not login. 的當地語系化字串。
        /// </summary>
        public static string ERROR_CARD_NO_LOGIN {
            get {
                return ResourceManager.GetString("ERROR_CARD_NO_LOGIN", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Get Cert NULL 的當地語系化字串。
        /// </summary>
        public static string ERROR_CERTIFICATE_NULL {
            get {
                return ResourceManager.GetString("ERROR_CERTIFICATE_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Input Cert is NULL 的當地語系化字串。
        /// </summary>
        public static string ERROR_INPUT_CERTIFICATE_NULL {
            get {
                return ResourceManager.GetString("ERROR_INPUT_CERTIFICATE_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Input data format must be base64 encoded String or Byte Array. 的當地語系化字串。
        /// </summary>
        public static string ERROR_INPUT_DATA_FORMAT {
            get {
                return ResourceManager.GetString("ERROR_INPUT_DATA_FORMAT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Input Parameter can not null string 的當地語系化字串。
        /// </summary>
        public static string ERROR_INPUT_PARAMETER_NULL {
            get {
                return ResourceManager.GetString("ERROR_INPUT_PARAMETER_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Not support pfx. 的當地語系化字串。
        /// </summary>
        public static string ERROR_INPUT_PFXPATH {
            get {
                return ResourceManager.GetString("ERROR_INPUT_PFXPATH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 More than one card device. 的當地語系化字串。
        /// </summary>
        public static string ERROR_MULTI_HANDLE {
            get {
                return ResourceManager.GetString("ERROR_MULTI_HANDLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 More than one HCA CA-Card are inserted, please remove redundant CA-Card. 的當地語系化字串。
        /// </summary>
        public static string ERROR_MULTI_HCA_CARDS {
            get {
                return ResourceManager.GetString("ERROR_MULTI_HCA_CARDS", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 More than one slot have IC Card. 的當地語系化字串。
        /// </summary>
        public static string ERROR_MULTI_SLOT {
            get {
                return ResourceManager.GetString("ERROR_MULTI_SLOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 No Certificate in IC Card. 的當地語系化字串。
        /// </summary>
        public static string ERROR_NO_CERTIFICATE {
            get {
                return ResourceManager.GetString("ERROR_NO_CERTIFICATE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 No IC Card, please insert one. 的當地語系化字串。
        /// </summary>
        public static string ERROR_NO_IC_CARD {
            get {
                return ResourceManager.GetString("ERROR_NO_IC_CARD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 No available slot. 的當地語系化字串。
        /// </summary>
        public static string ERROR_NO_SLOT {
            get {
                return ResourceManager.GetString("ERROR_NO_SLOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Unsupport IC Card ATR. 的當地語系化字串。
        /// </summary>
        public static string ERROR_NOT_SUPPORT_CARD {
            get {
                return ResourceManager.GetString("ERROR_NOT_SUPPORT_CARD", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Password NULL 的當地語系化字串。
        /// </summary>
        public static string ERROR_PASSWORD_NULL {
            get {
                return ResourceManager.GetString("ERROR_PASSWORD_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please input PIN-Code. 的當地語系化字串。
        /// </summary>
        public static string ERROR_PINCODE {
            get {
                return ResourceManager.GetString("ERROR_PINCODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Login Fail. 的當地語系化字串。
        /// </summary>
        public static string ERROR_PINCODE_FAIL {
            get {
                return ResourceManager.GetString("ERROR_PINCODE_FAIL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 PIN-Code length must great than 4. 的當地語系化字串。
        /// </summary>
        public static string ERROR_PINCODE_LENGTH {
            get {
                return ResourceManager.GetString("ERROR_PINCODE_LENGTH", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 More than \n digits, IC Card Locked. 的當地語系化字串。
        /// </summary>
        public static string ERROR_PINCODE_LOCKED {
            get {
                return ResourceManager.GetString("ERROR_PINCODE_LOCKED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Card is login with other PIN Code. 的當地語系化字串。
        /// </summary>
        public static string ERROR_PINCODE_LOGINED {
            get {
                return ResourceManager.GetString("ERROR_PINCODE_LOGINED", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Cannot read card data. 的當地語系化字串。
        /// </summary>
        public static string ERROR_READ_DATA_NULL {
            get {
                return ResourceManager.GetString("ERROR_READ_DATA_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Input Parameter of SaveFile can&apos;t be null,please enter a filepath. 的當地語系化字串。
        /// </summary>
        public static string ERROR_READFILE_FILEPATH_NULL {
            get {
                return ResourceManager.GetString("ERROR_READFILE_FILEPATH_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Unknown type IC Card, can not detect driver. 的當地語系化字串。
        /// </summary>
        public static string ERROR_UNKNOWN_CARD_TYPE {
            get {
                return ResourceManager.GetString("ERROR_UNKNOWN_CARD_TYPE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Create temp pfx fail. 的當地語系化字串。
        /// </summary>
        public static string ERROR_WRITE_TEMP_PFX {
            get {
                return ResourceManager.GetString("ERROR_WRITE_TEMP_PFX", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Input Parameter of SaveFile can&apos;t be null,please enter a filepath. 的當地語系化字串。
        /// </summary>
        public static string ERROR_WRITEFILE_FILEPATH_NULL {
            get {
                return ResourceManager.GetString("ERROR_WRITEFILE_FILEPATH_NULL", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 BRAMERO PKI ATx 客戶端驅動套件 的當地語系化字串。
        /// </summary>
        public static string FORM_TITLE {
            get {
                return ResourceManager.GetString("FORM_TITLE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select Certificate 的當地語系化字串。
        /// </summary>
        public static string FORM_TITLE_CERT_SELECTOR {
            get {
                return ResourceManager.GetString("FORM_TITLE_CERT_SELECTOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select Driver 的當地語系化字串。
        /// </summary>
        public static string FORM_TITLE_DRIVER_SELECTOR {
            get {
                return ResourceManager.GetString("FORM_TITLE_DRIVER_SELECTOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select Slot 的當地語系化字串。
        /// </summary>
        public static string FORM_TITLE_SLOT_SELECTOR {
            get {
                return ResourceManager.GetString("FORM_TITLE_SLOT_SELECTOR", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Certificate in Slot id 的當地語系化字串。
        /// </summary>
        public static string LABEL_CERT_INFO_IN_SLOT {
            get {
                return ResourceManager.GetString("LABEL_CERT_INFO_IN_SLOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Please input IC CARD PIN-Code 的當地語系化字串。
        /// </summary>
        public static string LABEL_INPUT_PINCODE {
            get {
                return ResourceManager.GetString("LABEL_INPUT_PINCODE", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select Certificate 的當地語系化字串。
        /// </summary>
        public static string LABEL_SELECT_CERT {
            get {
                return ResourceManager.GetString("LABEL_SELECT_CERT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select Driver 的當地語系化字串。
        /// </summary>
        public static string LABEL_SELECT_DRIVER {
            get {
                return ResourceManager.GetString("LABEL_SELECT_DRIVER", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Select Slot 的當地語系化字串。
        /// </summary>
        public static string LABEL_SELECT_SLOT {
            get {
                return ResourceManager.GetString("LABEL_SELECT_SLOT", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Warning: The certificate may be found in more than one slot,only NEW method could discriminate the correct certificate.
        ///(Or the process may get a wrong certificate) 的當地語系化字串。
        /// </summary>
        public static string LABEL_WARNING_1 {
            get {
                return ResourceManager.GetString("LABEL_WARNING_1", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 Warning: Please do not insert other card device.(or the process may cause FATAL ERROR) 的當地語系化字串。
        /// </summary>
        public static string LABEL_WARNING_2 {
            get {
                return ResourceManager.GetString("LABEL_WARNING_2", resourceCulture);
            }
        }
        
        /// <summary>
        ///   查詢類似 License information is invalid. 的當地語系化字串。
        /// </summary>
        public static string LICENSE_INFO_INVALID {
            get {
                return ResourceManager.GetString("LICENSE_INFO_INVALID", resourceCulture);
            }
        }
    }
}
