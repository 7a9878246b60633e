// Stand-in for AtxTimeStamp of the native crypto toolkit LORLEMEXLib: RFC 3161 time-stamp
// requests and the checking of their responses.
using System;

namespace LORLEMEXLib
{
    public class AtxTimeStamp
    {
        public void SetContentData(ref object content)
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public void TSQEncodeSHA1()
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public void GetTSQDataB64(ref object request)
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public void SetTSRespDataB64(ref object response)
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public int VerifyTimeStampSHA1()
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public void GetTSTDataB64(ref object token)
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public void GetSignedDataTime(ref object time)
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }

        public void GetSignerCertB64(ref object certificate)
        {
            throw new NotImplementedException(Issues.TimeStamps);
        }
    }
}
