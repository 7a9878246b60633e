/*
 * Builds a Chinese-language error message for a failed operation from an exception's text and the
 * name of the operation that raised it. One string switch picks a phrase for that name and appends
 * the original text and the name in parentheses. For some names the text is passed through
 * unchanged, and for others the result is left empty. Four substring checks on the exception text
 * then run after the switch and can replace whatever the switch produced.
 */
using System;

namespace JalmeRo.helper
{
  /// <summary>
  /// Top-level class with no access modifier, so it is internal to this assembly. It holds only a
  /// static method and keeps no state, so calls need no instance and no set order.
  /// </summary>
  class ErrorCodeHelper
    {
        /// <summary>
        /// Returns the display text for one failure. A null exMessage makes the IndexOf checks
        /// below throw NullReferenceException. A null callerFunctionName matches no case, falls to
        /// default and ends in " ()".
        /// </summary>
        public static string GenFriendlyErrorMessage(string exMessage, string callerFunctionName)
        {
            // The switch leaves this starting value for the group of names that set nothing, so
            // those calls return an empty string unless a code check below matches.
            string message = "";
            // Matching is exact and case-sensitive. A name is used as it stands, e.g.
            // "decodeTSResponse" and "setComPort" start lowercase, and "login" would not hit the
            // "Login" case but would fall to default. Most cases share one shape: a phrase naming
            // the failed step, ", ", the exception text, then the name in parentheses. For
            // example, Login with "timeout" gives "登入失敗, timeout (Login)".
            switch (callerFunctionName)
            {
                case "Init":
                    message = "初始化發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // Finalize and Finalize_NoFreeLib produce the same phrase and differ only in the
                // name shown in parentheses.
                case "Finalize":
                    message = "Final時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "Finalize_NoFreeLib":
                    message = "Final時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "Login":
                    message = "登入失敗, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "Logout":
                    message = "登出卡片時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SignData":
                    message = "對資料簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SignFile":
                    message = "對檔案簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeP7":
                    message = "產生P7封包時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeP7SignedData":
                    message = "簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "AddP7SignedData":
                    message = "加簽時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetUserCertFromToken":
                    message = "取得使用者憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCertFromToken":
                    message = "取得憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetSignCertificate":
                    message = "取得簽章憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByToken":
                    message = "使用卡片加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByCert":
                    message = "使用憑證加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeFileByCert":
                    message = "使用憑證加密檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "MergeP7kEnc":
                    message = "合併加密檔時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // SeparateP7v reuses the same shape as MergeP7kEnc above it, with a phrase about
                // taking apart rather than merging.
                case "SeparateP7v":
                    message = "拆解加密檔時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByPwd":
                    message = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeByPfx":
                    message = "使用軟體憑證加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeByToken":
                    message = "使用卡片解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeFileByToken":
                    message = "使用卡片解密檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeByPwd":
                    message = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeByPfx":
                    message = "使用軟體憑證解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeP7":
                    message = "解碼P7封包時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetTokenInfo":
                    message = "取得卡片資訊時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCardID":
                    message = "取得卡片序號時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCardType":
                    message = "取得卡片種類時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetAtrs":
                    message = "取得卡片ATR時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DecodeCertificate":
                    message = "憑證解碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ReadFile":
                    message = "讀取檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "WriteFile":
                    message = "寫入檔案時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "B64Decode":
                    message = "Base64字串解碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "B64Encode":
                    message = "編碼Base64字串時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // HexStringToB64 and B64ToHexString share one generic conversion phrase, so only
                // the trailing name tells the two directions apart.
                case "HexStringToB64":
                    message = "轉碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "B64ToHexString":
                    message = "轉碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DelTokenObj":
                    message = "刪除卡片物件時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCertLabelID":
                    message = "取得憑證Label及ID時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ImportPFXToToken":
                    message = "匯入軟體憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ImportCert":
                    message = "匯入憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "KeepPassword":
                    message = "記憶密碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "HCAGetCertificate1":
                    message = "取得HCA憑證時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "setComPort":
                    message = "設定通訊埠時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetVersion":
                    message = "取得版本編號時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SetLicense":
                    message = "設定授權碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GenKeyPair":
                    message = "產生金鑰對時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GenCSR":
                    message = "產生憑證請求碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "UnblockPin":
                    message = "卡片解鎖時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "ChangePin":
                    message = "更改Pin碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeTSRequest":
                    message = "產生時戳請求碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "SendTSRequestToTSServer":
                    message = "取得時戳時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "decodeTSResponse":
                    message = "時戳封包解碼時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "VerifyB64SignedDataByVAServer":
                    message = "驗證伺服器連線時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // The PFX-based cases here and below carry "(PFX)" or the software-certificate
                // wording in their phrases. VerifyTSResponse also carries "(PFX)" even though its
                // name has no PFX in it.
                case "EncodeP7SignedDataByPFX":
                    message = "使用軟體憑證簽章時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "GetCertFromPFX":
                    message = "取得憑證時發生錯誤(PFX), " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "VerifyTSResponse":
                    message = "驗證時戳封包時發生錯誤(PFX), " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // UnblockPin_client reuses the phrase of UnblockPin, so the two are told apart
                // only by the name in parentheses.
                case "UnblockPin_client":
                    message = "卡片解鎖時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "EncodeRSAPublicKey":
                    message = "取得RAO公鑰時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // All eight password cipher names (AES, TripleDES, DES, RC2, each with an encrypt
                // and a decrypt form) map onto just two phrases, one for encrypt and one for
                // decrypt. The algorithm shows only through the trailing name.
                case "AESEncryptByPwd":
                    message = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "AESDecryptByPwd":
                    message = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "TripleDESEncryptByPwd":
                    message = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "TripleDESDecryptByPwd":
                    message = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DESEncryptByPwd":
                    message = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "DESDecryptByPwd":
                    message = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "RC2EncryptByPwd":
                    message = "使用密碼加密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                case "RC2DecryptByPwd":
                    message = "使用密碼解密時發生錯誤, " + exMessage + " (" + callerFunctionName + ")";
                    break;
                // LoadP11 returns the exception text as it is, with no phrase and no trailing
                // name. A matching code check below can still replace it.
                case "LoadP11":
                    message = exMessage;
                    break;
                // These names fall through to one shared break without assigning anything, so
                // message stays empty. A caller gets "" for these unless the exception text holds
                // one of the four codes below.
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
                // Any other name, including null, still gets the trailing name but no phrase. For
                // example, ("bad input", "Foo") gives "bad input (Foo)".
                default:
                    message = exMessage + " (" + callerFunctionName + ")";
                    break;
            }
            // The four checks run after the switch, in this order, and each one that matches
            // overwrites message. If the text contains more than one code, the last match wins.
            // For example, text holding both "000000A0" and "000000A4" ends with the locked-card
            // phrase. A matching code also replaces the empty result and the unchanged LoadP11
            // text. The one-argument-plus-start-index IndexOf overload compares using the current
            // culture.
            if (exMessage.IndexOf("000000A0", 0) != -1)
                message = "密碼輸入錯誤, " + exMessage + " (" + callerFunctionName + ")";
            // "000000A2" and "000000A0" differ in one character, so text holding only "000000A2"
            // does not trigger the check above. Each code needs its own substring match.
            if (exMessage.IndexOf("000000A2", 0) != -1)
                message = "密碼輸入錯誤(長度不符合), " + exMessage + " (" + callerFunctionName + ")";
            if (exMessage.IndexOf("000000A4", 0) != -1)
                message = "已鎖卡, " + exMessage + " (" + callerFunctionName + ")";
            // This check runs last, so the already-logged-in phrase replaces any of the three
            // earlier code phrases when its code is present too.
            if (exMessage.IndexOf("00000100", 0) != -1)
                message = "Smart Card 已經登入, " + exMessage + " (" + callerFunctionName + ")";
            // The result is never null. It is either empty, the plain exception text, or the text
            // wrapped with a phrase and/or the trailing name.
            return message;
        }
    }
}
