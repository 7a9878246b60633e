using System.Windows.Forms;
using LORLEMEXLib;
using JalmeRo.common;

namespace JalmeRo.helper
{
    /// <summary>
    /// TimeStamp module
    /// </summary>
    class BrameroTimeStampHelper
    {
        /// <summary>
        /// TimeStamp object
        /// </summary>
        private AtxTimeStamp _brameroTimeStamp = new AtxTimeStamp();

        /// <summary>
        /// Initialization AtxTimeStamp
        /// </summary>
        public BrameroTimeStampHelper()
        {
        }

        /// <summary>
        /// Set Content
        /// </summary>
        /// <param name="byteContentData">C# byte content</param>
        internal void SetContentData(byte[] byteContentData)
        {
            // The library takes content as an object by reference, so the bytes are converted
            // first.
            object objContentData = BrameroUtility.ByteToObject(byteContentData);
            _brameroTimeStamp.SetContentData(ref objContentData);
        }

        /// <summary>
        /// Verify Data without Original content
        /// TimeStampTRespDataB64
        /// </summary>
        /// <param name="tsResponseDataB64"></param>
        /// <returns>Status 1:success else:nonsuccess</returns>
        internal int DecodeTSRespDataB64(string tsResponseDataB64)
        {
            // Verification uses whatever content this instance last received through
            // SetContentData, if any; nothing here sets it.
            object objTSResponseData = tsResponseDataB64;
            _brameroTimeStamp.SetTSRespDataB64(ref objTSResponseData);
            // The library status is returned unchanged; 1 means success.
            return _brameroTimeStamp.VerifyTimeStampSHA1();
        }

        /// <summary>
        /// Verify Data With Original content
        /// </summary>
        /// <param name="tsResponseDataB64">TimeStamp reponse</param>
        /// <param name="sourceData">Original content</param>
        /// <returns>Success( 1 ) Fail ( 0 )</returns>
        internal int VerifyTSRespDataB64(string tsResponseDataB64, byte[] sourceData)
        {
            // Replaces any content set earlier on this instance before the response is checked
            // against it.
            object objContentData = BrameroUtility.ByteToObject(sourceData);
            _brameroTimeStamp.SetContentData(ref objContentData);
            object objTSResponseData = tsResponseDataB64;
            _brameroTimeStamp.SetTSRespDataB64(ref objTSResponseData);
            return _brameroTimeStamp.VerifyTimeStampSHA1();
        }

        /// <summary>
        /// Get Time Stamp Response
        /// </summary>
        /// <returns>Time Stamp Response (B64 format)</returns>
        internal string GetTSTDataB64()
        {
            // The getters read state left by an earlier response or request call on this instance;
            // a null result comes back as null, and a non-string result makes the cast throw.
            object objTST = null;
            _brameroTimeStamp.GetTSTDataB64(ref objTST);
            return (string)objTST;
        }

        /// <summary>
        /// Get Time Stamp Time
        /// </summary>
        /// <returns>Time</returns>
        internal string GetSignedDataTime()
        {
            object objSignedDataTime = null;
            _brameroTimeStamp.GetSignedDataTime(ref objSignedDataTime);
            return (string)objSignedDataTime;
        }

        /// <summary>
        /// Get Digital Certificate
        /// </summary>
        /// <returns>Certificate (Base 64)</returns>
        internal string GetSignerCertB64()
        {
            object objSignerCert = null;
            _brameroTimeStamp.GetSignerCertB64(ref objSignerCert);
            return (string)objSignerCert;
        }

        /// <summary>
        /// Make Timestamp Request
        /// </summary>
        /// <param name="sourceData">Data Content</param>
        /// <returns>Time Stamp Request</returns>
        internal string EncodeTSRequest(byte[] sourceData)
        {
            // Only null is rejected here; an empty array is passed on to the library.
            if (sourceData == null)
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            object objTSrequestData = null;

            object objContentData = BrameroUtility.ByteToObject(sourceData);
            _brameroTimeStamp.SetContentData(ref objContentData);

            // Order matters: content first, then encoding, then reading the Base64 request.
            _brameroTimeStamp.TSQEncodeSHA1();
            _brameroTimeStamp.GetTSQDataB64(ref objTSrequestData);

            return (string)objTSrequestData;
        }
    }
}
