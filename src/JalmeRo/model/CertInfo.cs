using System;

namespace JalmeRo.model
{
    /// <summary>
    /// 憑證資訊物件
    /// </summary>
    public class CertInfo
    {
        #region static field / property 
       
        //GetCertList 方法輸入參數 KeyUsage 之值使用此兩值
        /// <summary>
        /// 空為全部
        /// </summary>
        public const int KEY_USAGE_ALL = 0;
        /// <summary>
        /// 只挑數益簽署用
        /// </summary>
        public const int KEY_USAGE_SIGN = 1;
        /// <summary>
        /// 只挑密益加密用
        /// </summary>
        public const int KEY_USAGE_ENCRYPT = 2;

        #endregion

        #region fields 
        String _subject;
        object _certId;
        object[] _content;
        string _keyUsage;
        #endregion

        #region public methods
      
        /// <summary>
        /// 重寫ToString return Subject
        /// </summary>
        /// <returns>憑證主體資訊(Subject)</returns>
        public override string ToString()
        {
            // List controls show certificates through ToString, so they display the subject. This
            // returns null when Subject has not been set.
            return Subject;
        }
        #endregion

        #region properties
    
        /// <summary>
        /// 憑證BinData
        /// </summary>
        public object[] Content
        {
            get { return _content; }
            set { _content = value; }
        }
        /// <summary>
        /// 憑證ID
        /// </summary>
        public object CertId
        {
            get { return _certId; }
            set { _certId = value; }
        }
        /// <summary>
        /// 憑證所屬Key Usage
        /// </summary>
        public string KeyUsage
        {
            // Stored as a string, separately from the integer KEY_USAGE_* constants that callers
            // pass as a filter.
            get { return _keyUsage; }
            set { _keyUsage = value; }
        }
        /// <summary>
        /// 憑證主體資訊
        /// </summary>
        public String Subject
        {
            get { return _subject; }
            set { _subject = value; }
        }
        #endregion

    }
}
