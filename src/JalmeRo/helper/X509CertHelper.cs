/*
 * Reads two standard extensions of an X.509 certificate: basic constraints, to tell whether the
 * certificate is a CA, and key usage, kept as text. DecodeExtension fills the two properties and
 * callers read them afterwards, as PfxHelper reads IsCaCert when it picks a signing certificate.
 */
using System;
using System.Collections.Generic;

using System.Security.Cryptography.X509Certificates;
using System.Collections;
using System.Security;
namespace JalmeRo.helper
{
    internal class X509CertHelper
    {

        private const String _EXTENSION_OID_BASIC_CONSTRAINTS = "2.5.29.19";
        private const String _EXTENSION_OID_KEY_USAGE = "2.5.29.15";

        //X509BasicConstraintsExtension
        private bool _isCaCert = false;
        //X509KeyUsageExtension
        private String _keyUsage = "none";

        #region Public Property
        public bool IsCaCert
        {
            get
            {
                return _isCaCert;
            }
            set
            {
                _isCaCert = value;
            }
        }

        public String KeyUsage
        {
            get
            {
                return _keyUsage;
            }
            set
            {
                _keyUsage = value;
            }
        }
        #endregion

        #region Public Method
        public void DecodeExtension(X509Certificate2 x509CertObj)
        {            
            IEnumerator x509Extensions = x509CertObj.Extensions.GetEnumerator();
            while (x509Extensions.MoveNext())
            {
                X509Extension tmpExtension =
                    (X509Extension)x509Extensions.Current;
                // An absent extension leaves its field unchanged, so a fresh object reports false
                // and "none", while a reused object keeps its earlier results.
                if (tmpExtension.Oid.Value.Equals(_EXTENSION_OID_BASIC_CONSTRAINTS))
                {
                    // The cast works because .NET creates typed extension objects for these
                    // well-known OIDs.
                    X509BasicConstraintsExtension basicExtension =
                        (X509BasicConstraintsExtension)tmpExtension;
                    _isCaCert = basicExtension.CertificateAuthority;
                }

                if (tmpExtension.Oid.Value.Equals(_EXTENSION_OID_KEY_USAGE))
                {
                    X509KeyUsageExtension keyUsage = (X509KeyUsageExtension)tmpExtension;
                    // KeyUsages is a flags enum, so the text lists every set flag, for example
                    // "DigitalSignature, NonRepudiation".
                    _keyUsage = "" + keyUsage.KeyUsages;
                }
            }
        }
        #endregion

    }
}
