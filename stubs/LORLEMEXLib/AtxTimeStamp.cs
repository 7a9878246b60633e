// Stand-in for AtxTimeStamp of the native crypto toolkit LORLEMEXLib: RFC 3161 time-stamp
// requests over the SHA-1 of a content, and the checking of their responses, through BouncyCastle.
using System;
using System.Linq;
using Org.BouncyCastle.Math;
using Org.BouncyCastle.Security;
using Org.BouncyCastle.Tsp;
using Org.BouncyCastle.X509;

namespace LORLEMEXLib
{
    public class AtxTimeStamp
    {
        private byte[] content;
        private byte[] request;
        private TimeStampResponse response;

        public void SetContentData(ref object content)
        {
            this.content = Variant.ToBytes(content);
        }

        /// <summary>A request over the content's SHA-1, with a nonce, asking for the TSA's certificate.</summary>
        public void TSQEncodeSHA1()
        {
            TimeStampRequestGenerator generator = new TimeStampRequestGenerator();
            generator.SetCertReq(true);
            BigInteger nonce = new BigInteger(64, new SecureRandom());
            request = generator.Generate(TspAlgorithms.Sha1, DigestUtilities.CalculateDigest("SHA-1", content), nonce).GetEncoded();
        }

        public void GetTSQDataB64(ref object request)
        {
            request = Convert.ToBase64String(this.request);
        }

        public void SetTSRespDataB64(ref object response)
        {
            this.response = new TimeStampResponse(Convert.FromBase64String((string)response));
        }

        /// <summary>0 when the response holds a granted token whose signature verifies and, where
        /// a content was set, whose imprint is that content's SHA-1; 1 otherwise.</summary>
        public int VerifyTimeStampSHA1()
        {
            TimeStampToken token = response.TimeStampToken;
            if (token == null)
            {
                return 1;
            }
            try
            {
                token.Validate(SignerCertificate(token));
            }
            catch (Exception)
            {
                return 1;
            }
            if (content != null && !token.TimeStampInfo.GetMessageImprintDigest().SequenceEqual(DigestUtilities.CalculateDigest("SHA-1", content)))
            {
                return 1;
            }
            return 0;
        }

        public void GetTSTDataB64(ref object token)
        {
            token = Convert.ToBase64String(response.TimeStampToken.GetEncoded());
        }

        public void GetSignedDataTime(ref object time)
        {
            time = response.TimeStampToken.TimeStampInfo.GenTime.ToString("yyyy/MM/dd HH:mm:ss");
        }

        public void GetSignerCertB64(ref object certificate)
        {
            certificate = Convert.ToBase64String(SignerCertificate(response.TimeStampToken).GetEncoded());
        }

        private static X509Certificate SignerCertificate(TimeStampToken token)
        {
            return token.GetCertificates().EnumerateMatches(token.SignerID).First();
        }
    }
}
