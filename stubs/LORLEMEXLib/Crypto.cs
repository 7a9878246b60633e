// Helpers shared by the LORLEMEXLib stand-in classes: algorithm codes and PFX reading.
using System;
using System.IO;
using Org.BouncyCastle.Crypto;
using Org.BouncyCastle.Pkcs;
using Org.BouncyCastle.X509;

namespace LORLEMEXLib
{
    internal static class Crypto
    {
        /// <summary>208 is SHA-256 with RSA; any other code, 203 among them, SHA-1 with RSA.</summary>
        internal static string HashName(int alg)
        {
            return alg == 208 ? "SHA-256" : "SHA-1";
        }

        /// <summary>The private key of a PFX and the certificate that goes with it.</summary>
        internal static void ReadPfx(byte[] pfx, string password, out AsymmetricKeyParameter key, out X509Certificate cert)
        {
            Pkcs12Store store = new Pkcs12StoreBuilder().Build();
            store.Load(new MemoryStream(pfx), password.ToCharArray());
            foreach (string alias in store.Aliases)
            {
                if (store.IsKeyEntry(alias))
                {
                    key = store.GetKey(alias).Key;
                    cert = store.GetCertificate(alias).Certificate;
                    return;
                }
            }
            throw new InvalidDataException("No private key in the PFX");
        }
    }
}
