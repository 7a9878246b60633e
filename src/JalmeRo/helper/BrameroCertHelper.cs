using System;
using System.Windows.Forms;
using LORLEMEXLib;
using JalmeRo.common;

namespace JalmeRo.helper
{
    /// <summary>
    /// Certification module
    /// </summary>
    class BrameroCertHelper
    {
        /// <summary>
        /// CertFormatBase64 ( 0 )
        /// </summary>
        internal static int _CERT_FORMAT_BASE64 = 0;

        /// <summary>
        /// CertFormatHex ( 1 )
        /// </summary>
        internal static int _CERT_FORMAT_HEX = 1;

        /// <summary>
        /// Certification
        /// </summary>
        private AtxCertificate _brameroCertificate = new AtxCertificate();

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="binaryCert">Digital Certificate format C# byte</param>
        internal BrameroCertHelper(object[] binaryCert)
        {
            // Stores the certificate as given; every getter below reads from whatever the
            // certificate library parsed out of it.
            _brameroCertificate.BinaryCert = binaryCert;
        }

        /// <summary>
        /// Initialization
        /// </summary>
        /// <param name="certFormat">Certificate format 0:Base64 1:Hex</param>
        /// <param name="certContent">A string of digital certificates</param>
        internal BrameroCertHelper(int certFormat, string certContent)
        {
            // Only format 0 or 1 loads anything; any other value leaves the certificate empty.
            if (certFormat == _CERT_FORMAT_BASE64)
            {
                _brameroCertificate.B64Cert = certContent;
            }
            if (certFormat == _CERT_FORMAT_HEX)
            {
                _brameroCertificate.HexCert = certContent;
            }
        }

        /// <summary>
        /// Digital Certificates common name
        /// </summary>
        /// <returns>Digital Certificates common name</returns>
        internal string getCommonName()
        {
            return _brameroCertificate.CommonName;
        }

        /// <summary>
        /// Digital Certificates Main topic
        /// </summary>
        /// <returns>Digital Certificates Main topic</returns>
        internal string getSubject()
        {
            return _brameroCertificate.SubjectString;
        }

        /// <summary>
        /// Digital Certificates Series
        /// </summary>
        /// <returns>Digital Certificates Series</returns>
        internal string getSerialNumber()
        {
            return _brameroCertificate.SerialNumber;
        }

        /// <summary>
        /// Digital Certificates Issuer
        /// </summary>
        /// <returns>Digital Certificates Issuer</returns>
        internal string getIssuerName()
        {
            return _brameroCertificate.IssuerString;
        }

        /// <summary>
        /// Digital Certificates Organization ID
        /// </summary>
        /// <returns>Digital Certificates Organization ID</returns>
        internal string getOrganizationID()
        {
            return _brameroCertificate.OrganizationID;
        }

        /// <summary>
        /// Digital Certificates Effective Date
        /// </summary>
        /// <returns>Digital Certificates Effective Date</returns>
        internal string getBeginDate()
        {
            // Both dates come back as strings in the library's own format; nothing here parses
            // them.
            return _brameroCertificate.FromDate;
        }

        /// <summary>
        /// Digital Certificates Expiration Date
        /// </summary>
        /// <returns>Digital Certificates Expiration Date</returns>
        internal string getEndDate()
        {
            return _brameroCertificate.ToDate;
        }

        /// <summary>
        /// Digital Certificates Citizen ID
        /// </summary>
        /// <returns>Digital Certificates Citizen ID</returns>
        internal string getCitizenID()
        {
            return _brameroCertificate.CitizenID;
        }

        /// <summary>
        /// Authority verify
        /// </summary>
        /// <param name="hexLicenseString">HEX Authorization string</param>
        /// <param name="LicenseInfo">Authorization content</param>
        /// <returns>True : Success</returns>
        internal Boolean verifyLicenseSignature(string hexLicenseString, string LicenseInfo)
        {
            // The hex-to-binary conversion runs outside the try, so its failures reach the caller
            // instead of turning into false.
            object signature = BrameroUtility.BSTR_HexStringToBin(hexLicenseString);
            // Stays -1 if the verification call throws, which the check below turns into false.
            int status = -1;
            try
            {
                // The signature must be PKCS#1 MD5-with-RSA over LicenseInfo, checked against the
                // key in this certificate.
                status = _brameroCertificate.verifyDataSignature(AtxCommonEnum.E_PKCS1_MD5_WITH_RSA_ENCRYPTION, signature, LicenseInfo);
            }
            catch (Exception)
            {
            }

            // Only status 1 counts as valid; every other status and any exception give false.
            if (status == 1)
            {
                return true;
            }

            return false;
        }

        /// <summary>
        /// Digital Certificates verify
        /// </summary>
        /// <param name="byteRootCert">Root Certificates</param>
        /// <returns>True : Success</returns>
        internal Boolean validate(byte[] byteRootCert)
        {
            // The root certificate bytes go through the conversion the library needs; exceptions
            // from this call are not caught.
            int i = _brameroCertificate.validate(BrameroUtility.ByteToObject(byteRootCert));
            // Only 1 is a successful validation; any other value gives false.
            if (i == 1)
            {
                return true;
            }
            return false;
        }
    }
}
