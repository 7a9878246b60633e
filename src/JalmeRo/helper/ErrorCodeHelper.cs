using System;

namespace JalmeRo.helper
{
  /// <summary>
  /// Maps a failing operation's name plus its exception text to a Traditional Chinese message for
  /// display; holds no state.
  /// </summary>
  class ErrorCodeHelper
    {
        /// <summary>
        /// exMessage must not be null: the code checks below call IndexOf on it unconditionally, so
        /// a null message throws instead of producing text. callerFunctionName is matched by exact,
        /// case-sensitive comparison.
        /// </summary>
        public static string GenFriendlyErrorMessage(string exMessage, string callerFunctionName)
        {
            // Starts empty so that operations listed in the silent group return an empty string
            // unless a status code below matches.
            string name = "";
            string functionName = callerFunctionName;
            switch (functionName)
            {
                // Every listed case builds the same shape: a Chinese description of the operation,
                // then the exception text, then the caller name in parentheses. For example,
                // ("timeout", "Login") gives "登入失敗, timeout (Login)".
                case "Init":
                    name = "初始化發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "Finalize":
                    name = "Final時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // Shares its text with Finalize, so the returned message tells the two apart only
                // by the caller name in parentheses.
                case "Finalize_NoFreeLib":
                    name = "Final時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "Login":
                    name = "登入失敗, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "Logout":
                    name = "登出卡片時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SignData":
                    name = "對資料簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SignFile":
                    name = "對檔案簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeP7":
                    name = "產生P7封包時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeP7SignedData":
                    name = "簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "AddP7SignedData":
                    name = "加簽時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetUserCertFromToken":
                    name = "取得使用者憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCertFromToken":
                    name = "取得憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetSignCertificate":
                    name = "取得簽章憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByToken":
                    name = "使用卡片加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByCert":
                    name = "使用憑證加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeFileByCert":
                    name = "使用憑證加密檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "MergeP7kEnc":
                    name = "合併加密檔時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SeparateP7v":
                    name = "拆解加密檔時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByPwd":
                    name = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByPfx":
                    name = "使用軟體憑證加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeByToken":
                    name = "使用卡片解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeFileByToken":
                    name = "使用卡片解密檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeByPwd":
                    name = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeByPfx":
                    name = "使用軟體憑證解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeP7":
                    name = "解碼P7封包時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetTokenInfo":
                    name = "取得卡片資訊時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCardID":
                    name = "取得卡片序號時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCardType":
                    name = "取得卡片種類時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetAtrs":
                    name = "取得卡片ATR時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeCertificate":
                    name = "憑證解碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ReadFile":
                    name = "讀取檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "WriteFile":
                    name = "寫入檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "B64Decode":
                    name = "Base64字串解碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "B64Encode":
                    name = "編碼Base64字串時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // Both hex/Base64 conversions share one generic description; the caller name is
                // what distinguishes them.
                case "HexStringToB64":
                    name = "轉碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "B64ToHexString":
                    name = "轉碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DelTokenObj":
                    name = "刪除卡片物件時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCertLabelID":
                    name = "取得憑證Label及ID時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ImportPFXToToken":
                    name = "匯入軟體憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ImportCert":
                    name = "匯入憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "KeepPassword":
                    name = "記憶密碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "HCAGetCertificate1":
                    name = "取得HCA憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "setComPort":
                    name = "設定通訊埠時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetVersion":
                    name = "取得版本編號時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SetLicense":
                    name = "設定授權碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GenKeyPair":
                    name = "產生金鑰對時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GenCSR":
                    name = "產生憑證請求碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "UnblockPin":
                    name = "卡片解鎖時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ChangePin":
                    name = "更改Pin碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeTSRequest":
                    name = "產生時戳請求碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SendTSRequestToTSServer":
                    name = "取得時戳時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "decodeTSResponse":
                    name = "時戳封包解碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "VerifyB64SignedDataByVAServer":
                    name = "驗證伺服器連線時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeP7SignedDataByPFX":
                    name = "使用軟體憑證簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCertFromPFX":
                    name = "取得憑證時發生錯誤(PFX), " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // The "(PFX)" suffix is part of this message's text even though the operation name
                // is about time-stamp responses.
                case "VerifyTSResponse":
                    name = "驗證時戳封包時發生錯誤(PFX), " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // Same description as UnblockPin; only the parenthesised name differs.
                case "UnblockPin_client":
                    name = "卡片解鎖時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeRSAPublicKey":
                    name = "取得RAO公鑰時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "AESEncryptByPwd":
                    name = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "AESDecryptByPwd":
                    name = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // All the symmetric password ciphers (TripleDES, DES, RC2) reuse the generic
                // password encrypt or decrypt wording, so the cipher used is visible only through
                // the caller name.
                case "TripleDESEncryptByPwd":
                    name = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "TripleDESDecryptByPwd":
                    name = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DESEncryptByPwd":
                    name = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DESDecryptByPwd":
                    name = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "RC2EncryptByPwd":
                    name = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "RC2DecryptByPwd":
                    name = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // For LoadP11 the exception text is passed through as-is, without a prefix or the
                // caller name appended.
                case "LoadP11":
                    name = exMessage;
                    break;
                // These operations produce no message from the switch. Callers receive an empty
                // string here unless the exception text carries one of the codes checked
                // afterwards.
                case "GetCertSubjectCN":
                case "GetCertSubjectName":
                case "GetCertSubjectSN":
                case "GetCertIssuerName":
                case "GetCertSubjectO":
                case "GetCertBeginDate":
                case "GetCertEndDate":
                case "GetGCAOID":
                case "GetGCAOrganizationID":
                case "WaitForInsert":
                case "WaitForRemove":
                    break;
                // An unlisted operation name, or a name differing only in case from a listed one,
                // still yields the raw text followed by the caller name in parentheses.
                default:
                    name = exMessage + " (" + callerFunctionName + ")";
                    break;
            }
            // These checks run after the switch and are not else-linked, so each match overwrites
            // the operation-specific text, and if several codes appear the last check wins. For
            // example, a message containing both "000000A0" and "000000A4" ends up as the
            // locked-card text. The checks also apply to the silent cases above, so a PIN or lock
            // code still yields a message for them.
            if (exMessage.IndexOf("000000A0", 0) != -1)
                name = "密碼輸入錯誤, " + exMessage + " (" + callerFunctionName + ")";
            if (exMessage.IndexOf("000000A2", 0) != -1)
                name = "密碼輸入錯誤(長度不符合), " + exMessage + " (" + callerFunctionName + ")";
            if (exMessage.IndexOf("000000A4", 0) != -1)
                name = "已鎖卡, " + exMessage + " (" + callerFunctionName + ")";
            if (exMessage.IndexOf("00000100", 0) != -1)
                name = "Smart Card 已經登入, " + exMessage + " (" + callerFunctionName + ")";
            return name;
        }
    }
}
