/*
 * Encrypts strings to bytes and decrypts bytes back to strings with one of four block ciphers
 * chosen by the alg constant, where any value outside 0..3 falls back to AES. The two method pairs
 * differ in how they build key and IV. The full pair derives the key from password and salt with
 * Rfc2898DeriveBytes, takes the IV from a string and sets CBC mode. The Simple pair uses the MD5
 * hash of the password as both key and IV and keeps each algorithm's default mode and padding.
 * Each call stores a new transform in the shared encryptor or decryptor field, disposes it after
 * one use and clears all four algorithm objects in a finally block, so two calls running at once
 * on one instance would overwrite each other's transform.
 */
using System;
using System.IO;
using System.Text;
using System.Security.Cryptography;
using System.Windows.Forms;

using JalmeRo;
using JalmeRo.common;

namespace JalmeRo.helper
{
    /// <summary>
    /// Encryption module
    /// </summary>
    class CSharpEncryptHelper
    {
        /// <summary>
        /// AES ( 0 )
        /// </summary>
        internal const int _SYMMETRIC_ALGORITHM_AES = 0;

        /// <summary>
        /// 3DES ( 1 )
        /// </summary>
        internal const int _SYMMETRIC_ALGORITHM_3DES = 1;

        /// <summary>
        /// DES ( 2 )
        /// </summary>
        internal const int _SYMMETRIC_ALGORITHM_DES = 2;

        /// <summary>
        /// RC2 ( 3 )
        /// </summary>
        internal const int _SYMMETRIC_ALGORITHM_RC2 = 3;

        /// <summary>
        /// AES architecture
        /// </summary>
        private RijndaelManaged SymmetricKey_AES = new RijndaelManaged();

        /// <summary>
        /// 3DES architecture
        /// </summary>
        private TripleDESCryptoServiceProvider SymmetricKey_3DES = new TripleDESCryptoServiceProvider();

        /// <summary>
        /// DES architecture
        /// </summary>
        private DESCryptoServiceProvider SymmetricKey_DES = new DESCryptoServiceProvider();

        /// <summary>
        /// RC2 architecture
        /// </summary>
        private RC2CryptoServiceProvider SymmetricKey_RC2 = new RC2CryptoServiceProvider();

        /// <summary>
        /// Encryption module
        /// </summary>
        private ICryptoTransform encryptor;

        /// <summary>
        /// Decryption module
        /// </summary>
        private ICryptoTransform decryptor;

        /// <summary>
        /// Encryption
        /// </summary>
        /// <param name="PlainText">Content need encrypt</param>
        /// <param name="Password">Encrypt Password</param>
        /// <param name="Salt">Encrypt Salt</param>
        /// <param name="HashAlgorithm">Hash Algorithm</param>
        /// <param name="PasswordIterations">Password Iterations</param>
        /// <param name="InitialVector">Initial Vector</param>
        /// <param name="KeySize">Key Length</param>
        /// <param name="alg">Encrypt legitimation</param>
        /// <returns>Encrypt Content</returns>
        internal byte[] EncryptByCSharp(String PlainText, String Password, String Salt, String HashAlgorithm, int PasswordIterations, String InitialVector, int KeySize, int alg = _SYMMETRIC_ALGORITHM_AES)
        {
            byte[] resultContent = null;

            try
            {
                // Null or empty plain text is rejected before any key work; the BrameroException
                // still passes through the finally block, which clears the algorithm objects, and
                // then reaches the caller.
                if (String.IsNullOrEmpty(PlainText))
                {
                    throw new BrameroException(MessageResource.ERROR_READ_DATA_NULL);
                }

                if (String.IsNullOrEmpty(Password))
                {
                    throw new BrameroException(MessageResource.ERROR_PASSWORD_NULL);
                }

                // Salt, HashAlgorithm and InitialVector use an empty string to mean "use the
                // default", so callers must pass "" rather than null; a null here makes the Equals
                // call throw NullReferenceException.
                if (Salt.Equals(""))
                {
                    Salt = "ARESRD12";
                }

                if (HashAlgorithm.Equals(""))
                {
                    HashAlgorithm = "SHA1";
                }

                // -1 selects 2000 iterations; any other value is passed through unchanged, and
                // Rfc2898DeriveBytes throws for a count below 1.
                if (PasswordIterations.Equals(-1))
                {
                    PasswordIterations = 2000;
                }

                // The IV is the ASCII bytes of this string, so its character count is the IV
                // length in bytes, and decryption must rebuild it from the same string.
                if (InitialVector.Equals(""))
                {
                    InitialVector = "2A0R8E7S3R3D6102";
                }

                // -1 selects a 256-bit key; KeySize is in bits and is divided by 8 below, so it
                // should be a multiple of 8 and a size the chosen cipher accepts.
                if (KeySize.Equals(-1))
                {
                    KeySize = 256;
                }

                // Plain text is UTF-8 encoded and DecryptByCSharp decodes it as UTF-8, so
                // non-ASCII text survives the round trip; salt and IV go through ASCII, which
                // turns non-ASCII characters into '?'.
                byte[] inputContent = Encoding.UTF8.GetBytes(PlainText);
                byte[] saltContent = Encoding.ASCII.GetBytes(Salt);
                byte[] IVContent = Encoding.ASCII.GetBytes(InitialVector);

                // Rfc2898DeriveBytes (PBKDF2 over HMAC-SHA1) turns password and salt into key
                // bytes; it throws if the salt is shorter than 8 bytes, a length the 8-character
                // default meets.
                using (Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes(Password, saltContent, PasswordIterations))
                {
                    // Example: KeySize 256 asks for 256 / 8 = 32 bytes, which gives AES-256; 3DES
                    // needs 16 or 24 bytes and DES 8 (KeySize 64), so one KeySize does not suit
                    // every alg value.
                    byte[] keyBytes = passwordBytes.GetBytes(KeySize / 8);

                    // Any alg outside 0..3 takes the default branch and behaves exactly like alg
                    // 0.
                    switch (alg)
                    {
                        case _SYMMETRIC_ALGORITHM_AES:
                            SymmetricKey_AES.Mode = CipherMode.CBC;
                            encryptor = SymmetricKey_AES.CreateEncryptor(keyBytes, IVContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_3DES:
                            SymmetricKey_3DES.Mode = CipherMode.CBC;
                            encryptor = SymmetricKey_3DES.CreateEncryptor(keyBytes, IVContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_DES:
                            SymmetricKey_DES.Mode = CipherMode.CBC;
                            encryptor = SymmetricKey_DES.CreateEncryptor(keyBytes, IVContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_RC2:
                            SymmetricKey_RC2.Mode = CipherMode.CBC;
                            encryptor = SymmetricKey_RC2.CreateEncryptor(keyBytes, IVContent);
                            break;
                        default:
                            SymmetricKey_AES.Mode = CipherMode.CBC;
                            encryptor = SymmetricKey_AES.CreateEncryptor(keyBytes, IVContent);
                            break;
                    }
                }

                // The using block disposes the transform held in the field, so every call has to
                // create a new one as above; the local name shadows the field.
                using (ICryptoTransform encryptor = this.encryptor)
                {
                    using (MemoryStream memoryStream = new MemoryStream())
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, encryptor, CryptoStreamMode.Write))
                        {
                            cryptoStream.Write(inputContent, 0, inputContent.Length);
                            // FlushFinalBlock writes the padded last block, so it has to run
                            // before ToArray. Example under AES with 16-byte blocks: 20 input
                            // bytes give 32 output bytes, and exactly 16 input bytes also give 32,
                            // because a whole padding block is added.
                            cryptoStream.FlushFinalBlock();
                            resultContent = memoryStream.ToArray();
                            memoryStream.Close();
                            cryptoStream.Close();
                        }
                    }
                }
            }
            finally
            {
                // Runs on success and on failure, so the algorithm objects are cleared even when
                // one of the validation checks above throws.
                SymmetricKey_AES.Clear();
                SymmetricKey_3DES.Clear();
                SymmetricKey_DES.Clear();
                SymmetricKey_RC2.Clear();
            }

            return resultContent;
        }

        /// <summary>
        /// Decryption
        /// </summary>
        /// <param name="CipherTextBytes">Content need decrypt</param>
        /// <param name="Password">Decrypt Password</param>
        /// <param name="Salt">Decrypt Salt</param>
        /// <param name="HashAlgorithm">Hash Algorithm</param>
        /// <param name="PasswordIterations">Password Iterations</param>
        /// <param name="InitialVector">Initial Vector</param>
        /// <param name="KeySize">Key Length</param>
        /// <param name="alg">Encrypt legitimation</param>
        /// <returns>Decrypt Content</returns>
        internal string DecryptByCSharp(byte[] CipherTextBytes, String Password, String Salt, String HashAlgorithm, int PasswordIterations, String InitialVector, int KeySize, int alg = _SYMMETRIC_ALGORITHM_AES)
        {
            // Returns an empty string only when the cipher text decrypts to zero bytes. A
            // password, salt, IV or alg that does not match the encryption usually shows up as a
            // CryptographicException from the padding check, not as garbage text.
            string resultContent = "";

            try
            {
                // Only null is rejected; unlike the encrypt side, an empty array is not checked
                // here.
                if (CipherTextBytes == null)
                {
                    throw new BrameroException(MessageResource.ERROR_READ_DATA_NULL);
                }

                if (String.IsNullOrEmpty(Password))
                {
                    throw new BrameroException(MessageResource.ERROR_PASSWORD_NULL);
                }

                // These defaults must match those in EncryptByCSharp exactly, because key and IV
                // are rebuilt from them; changing one side alone makes data written earlier
                // unreadable.
                if (Salt.Equals(""))
                {
                    Salt = "ARESRD12";
                }

                if (HashAlgorithm.Equals(""))
                {
                    HashAlgorithm = "SHA1";
                }

                if (PasswordIterations.Equals(-1))
                {
                    PasswordIterations = 2000;
                }

                if (InitialVector.Equals(""))
                {
                    InitialVector = "2A0R8E7S3R3D6102";
                }

                if (KeySize.Equals(-1))
                {
                    KeySize = 256;
                }

                byte[] IVContent = Encoding.ASCII.GetBytes(InitialVector);
                byte[] saltContent = Encoding.ASCII.GetBytes(Salt);

                // Uses the same derivation as encryption, so the same password, salt, iteration
                // count and KeySize produce the same key bytes.
                using (Rfc2898DeriveBytes passwordBytes = new Rfc2898DeriveBytes(Password, saltContent, PasswordIterations))
                {
                    byte[] keyBytes = passwordBytes.GetBytes(KeySize / 8);

                    switch (alg)
                    {
                        case _SYMMETRIC_ALGORITHM_AES:
                            SymmetricKey_AES.Mode = CipherMode.CBC;
                            decryptor = SymmetricKey_AES.CreateDecryptor(keyBytes, IVContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_3DES:
                            SymmetricKey_3DES.Mode = CipherMode.CBC;
                            decryptor = SymmetricKey_3DES.CreateDecryptor(keyBytes, IVContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_DES:
                            SymmetricKey_DES.Mode = CipherMode.CBC;
                            decryptor = SymmetricKey_DES.CreateDecryptor(keyBytes, IVContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_RC2:
                            SymmetricKey_RC2.Mode = CipherMode.CBC;
                            decryptor = SymmetricKey_RC2.CreateDecryptor(keyBytes, IVContent);
                            break;
                        default:
                            SymmetricKey_AES.Mode = CipherMode.CBC;
                            decryptor = SymmetricKey_AES.CreateDecryptor(keyBytes, IVContent);
                            break;
                    }
                }

                // Plain text is never longer than its padded cipher text, so a buffer of the
                // cipher text's length can hold it; readCount records how many bytes are real once
                // the padding is removed.
                byte[] byteTemp = new byte[CipherTextBytes.Length];
                Int32 readCount = 0;

                using (ICryptoTransform decryptor = this.decryptor)
                {
                    using (MemoryStream memoryStream = new MemoryStream(CipherTextBytes))
                    {
                        using (CryptoStream cryptoStream = new CryptoStream(memoryStream, decryptor, CryptoStreamMode.Read))
                        {
                            readCount = cryptoStream.Read(byteTemp, 0, byteTemp.Length);
                            memoryStream.Close();
                            cryptoStream.Close();
                        }
                    }

                    // Only the first readCount bytes are decoded, so the unused tail of byteTemp
                    // does not add NUL characters to the result.
                    resultContent = Encoding.UTF8.GetString(byteTemp, 0, readCount);
                }
            }
            finally
            {
                SymmetricKey_AES.Clear();
                SymmetricKey_3DES.Clear();
                SymmetricKey_DES.Clear();
                SymmetricKey_RC2.Clear();
            }

            return resultContent;
        }

        /// <summary>
        /// Encryption
        /// </summary>
        /// <param name="string_secretContent">Content need encrypt</param>
        /// <param name="string_pwd">Encrypt password</param>
        /// <param name="alg">Encrypt legitimation</param>
        /// <returns>Encrypt Content</returns>
        internal byte[] EncryptByCSharpSimple(string string_secretContent, string string_pwd, int alg = _SYMMETRIC_ALGORITHM_AES)
        {
            byte[] resultContent = null;

            try
            {
                // Same input rules as EncryptByCSharp: null or empty content and password are
                // rejected, but this pair takes no salt, IV or iteration settings.
                if (String.IsNullOrEmpty(string_secretContent))
                {
                    throw new BrameroException(MessageResource.ERROR_READ_DATA_NULL);
                }

                if (String.IsNullOrEmpty(string_pwd))
                {
                    throw new BrameroException(MessageResource.ERROR_PASSWORD_NULL);
                }

                byte[] inputContent = Encoding.UTF8.GetBytes(string_secretContent);
                // The password's UTF-8 bytes are later hashed with MD5 into a fixed 16-byte value,
                // so a password of any length works and the key depends on nothing else.
                byte[] passContent = Encoding.UTF8.GetBytes(string_pwd);

                using (MD5CryptoServiceProvider md5_Service = new MD5CryptoServiceProvider())
                {

                    byte[] keyContent = md5_Service.ComputeHash(passContent);

                    switch (alg)
                    {
                        case _SYMMETRIC_ALGORITHM_AES:
                            // The same 16 bytes serve as key and IV; for AES this means a 128-bit
                            // key and an IV that matches AES's 16-byte block.
                            encryptor = SymmetricKey_AES.CreateEncryptor(keyContent, keyContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_3DES:
                            // A 16-byte key gives two-key Triple DES.
                            encryptor = SymmetricKey_3DES.CreateEncryptor(keyContent, keyContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_DES:
                            // DES takes an 8-byte key, the first half of the MD5 hash.
                            Array.Resize(ref keyContent, 8);
                            encryptor = SymmetricKey_DES.CreateEncryptor(keyContent, keyContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_RC2:
                            // RC2 takes the 16 bytes as a 128-bit key.
                            encryptor = SymmetricKey_RC2.CreateEncryptor(keyContent, keyContent);
                            break;
                        default:
                            encryptor = SymmetricKey_AES.CreateEncryptor(keyContent, keyContent);
                            break;
                    }
                }

                // Mode and padding are not set in this method, so the algorithm objects' current
                // values apply, which are CBC and PKCS7 unless changed.
                using (encryptor)
                {
                    // TransformFinalBlock encrypts the whole input in one call and adds padding;
                    // for example, 5 UTF-8 bytes under AES come back as 16.
                    resultContent = encryptor.TransformFinalBlock(inputContent, 0, inputContent.Length);
                }
            }
            finally
            {
                SymmetricKey_AES.Clear();
                SymmetricKey_3DES.Clear();
                SymmetricKey_DES.Clear();
                SymmetricKey_RC2.Clear();
            }

            return resultContent;
        }

        /// <summary>
        /// Decryption
        /// </summary>
        /// <param name="byte_ciphertext">Content need decrypt</param>
        /// <param name="string_pwd">Decrypt password</param>
        /// <param name="alg">Encrypt legitimation</param>
        /// <returns>Decrypt Content</returns>
        internal string DecryptByCSharpSimple(byte[] byte_ciphertext, string string_pwd, int alg = _SYMMETRIC_ALGORITHM_AES)
        {
            string resultContent = "";

            try
            {
                if (byte_ciphertext == null)
                {
                    throw new BrameroException(MessageResource.ERROR_READ_DATA_NULL);
                }

                if (String.IsNullOrEmpty(string_pwd))
                {
                    throw new BrameroException(MessageResource.ERROR_PASSWORD_NULL);
                }

                byte[] passContent = Encoding.UTF8.GetBytes(string_pwd);
                byte[] detext;

                using (MD5CryptoServiceProvider md5_Service = new MD5CryptoServiceProvider())
                {

                    // The password must be hashed exactly as in EncryptByCSharpSimple, including
                    // the UTF-8 step, or the key will differ.
                    byte[] keyContent = md5_Service.ComputeHash(passContent);

                    switch (alg)
                    {
                        case _SYMMETRIC_ALGORITHM_AES:
                            decryptor = SymmetricKey_AES.CreateDecryptor(keyContent, keyContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_3DES:
                            decryptor = SymmetricKey_3DES.CreateDecryptor(keyContent, keyContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_DES:
                            // DES takes an 8-byte key, the first half of the MD5 hash.
                            Array.Resize(ref keyContent, 8);
                            decryptor = SymmetricKey_DES.CreateDecryptor(keyContent, keyContent);
                            break;
                        case _SYMMETRIC_ALGORITHM_RC2:
                            decryptor = SymmetricKey_RC2.CreateDecryptor(keyContent, keyContent);
                            break;
                        default:
                            decryptor = SymmetricKey_AES.CreateDecryptor(keyContent, keyContent);
                            break;
                    }
                }

                using (decryptor)
                {
                    // TransformFinalBlock removes the padding; a mismatched password or alg
                    // usually throws CryptographicException here.
                    detext = decryptor.TransformFinalBlock(byte_ciphertext, 0, byte_ciphertext.Length);
                }
                resultContent = Encoding.UTF8.GetString(detext);
            }
            finally
            {
                // Clears the algorithm objects whether decryption succeeded or threw.
                SymmetricKey_AES.Clear();
                SymmetricKey_3DES.Clear();
                SymmetricKey_DES.Clear();
                SymmetricKey_RC2.Clear();
            }

            return resultContent;
        }
    }
}
