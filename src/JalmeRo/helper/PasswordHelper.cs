/*
 * Provides password-based symmetric encryption through one shared AtxPassbased instance.
 * EncodeByPwd sets the algorithm, encrypts, and serializes the resulting object array to bytes.
 * DecodeByPwd deserializes those bytes and decrypts them. DecryptUbKey decrypts a Base64 value
 * with a fixed built-in password and turns the hex output into text.
 */
using System;
using JalmeRo.common;

namespace JalmeRo.helper
{
    class PasswordHelper
    {
        /// <summary>
        /// Shared by all three methods; AlgID is assigned only in EncodeByPwd, so it stays on the
        /// instance for later calls.
        /// </summary>
        private static LORLEMEXLib.AtxPassbased _aresPass = new LORLEMEXLib.AtxPassbased
            ();

        /// <summary>
        /// 对称加密
        /// </summary>
        /// <param name="data">待加密的内容</param>
        /// <param name="pwd">加密用的密码(原文)</param>
        /// <param name="alg">算法类型</param>
        /// <returns>加密后的数据</returns>
        internal static byte[] EncodeByPwd(object data, string pwd, int alg)
        {
            if (data == null)
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            if (string.IsNullOrEmpty(pwd))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            _aresPass.AlgID = alg;
            Object[] envObj = (Object[])_aresPass.EncryptData(data, pwd);
            return BrameroUtility.ObjectToByte(envObj);
        }

        /// <summary>
        /// 对称解密
        /// </summary>
        /// <param name="envData">加密后的数据</param>
        /// <param name="pwd">加密用的密码</param>
        /// <returns>解密后的数据</returns>
        internal static object DecodeByPwd(byte[] envData, string pwd)
        {
            if (envData == null)
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            if (string.IsNullOrEmpty(pwd))
            {
                throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
            }

            // Rebuilds the object array that EncodeByPwd serialized, so that DecryptData receives
            // it.
            Object[] envObj = BrameroUtility.ByteToObject(envData);
            return (Object[])_aresPass.DecryptData(envObj, pwd);
        }

        //内部密钥 解密
        internal static string DecryptUbKey(string B64UbKey)
        {
            object EnvUbKey = BrameroUtility.BSTR_B64ToBin(B64UbKey) ;
            string hexUbKey = BrameroUtility.PrintVar(_aresPass.DecryptData(EnvUbKey, "YOUR_INTERNAL_KEY_PASSWORD"));
            // The decrypted value is printed as hex, converted back to bytes, then decoded from
            // multibyte into a string.
            return BrameroUtility.MultiByteToWideChar(BrameroUtility.BSTR_HexStringToBin(hexUbKey));
        }
    }
}
