/*
 * Turns an error-message string into a four-digit result code. CodeMapping compares the message,
 * in a fixed order, against the texts in MessageResource and returns the constant paired with the
 * first text that matches. An empty message yields "0000", and a non-empty message that matches
 * none of the known texts yields "9999", so every non-null input gets a code. The messages it
 * recognises are the same MessageResource texts that BrameroPincode and BrameroUtility put into
 * the exceptions they throw. The class keeps no state, and each constant below is reached only
 * through its own comparison.
 */
using System;

namespace JalmeRo.common
{
    /// <summary>
    /// 錯誤訊息代碼對照=>對應正式3.0元件
    /// </summary>
    class BrameroCodeMapping
    {
        /// <summary>
        /// Codes are strings, not numbers, so the leading zeros are part of each value and callers
        /// receive text. "0000" stands for no message at all rather than for any particular error.
        /// </summary>
        internal const string _DEFAULT = "0000";
        /// <summary>
        /// Codes 0001 to 0027 are numbered in the same order in which CodeMapping tests their
        /// messages, so each constant's position matches its branch. 0001 is the result for the
        /// text BrameroPincode.GetPinCode throws when the PIN dialog is cancelled.
        /// </summary>
        internal const string _ERROR_CANCEL_BY_USER = "0001";
        internal const string _ERROR_CARD_NO_INITIALIZE = "0002";
        internal const string _ERROR_CARD_NO_LOGIN = "0003";
        /// <summary>
        /// Each message has its own code, even where two names look alike. If two MessageResource
        /// entries ever held identical text, only the code tested earlier could be returned.
        /// </summary>
        internal const string _ERROR_CERTIFICATE_NULL = "0004";
        internal const string _ERROR_INPUT_CERTIFICATE_NULL = "0005";
        /// <summary>
        /// 0006 corresponds to the text that BrameroUtility.SwitchToByteArray throws when its
        /// argument is neither a string nor an object[].
        /// </summary>
        internal const string _ERROR_INPUT_DATA_FORMAT = "0006";
        /// <summary>
        /// 0007 corresponds to the text that EncodeBase64, DecodeHex and DecodeBase64 in
        /// BrameroUtility throw for null or empty input.
        /// </summary>
        internal const string _ERROR_INPUT_PARAMETER_NULL = "0007";
        internal const string _ERROR_INPUT_PFXPATH = "0008";
        /// <summary>
        /// 0009 to 0011 are the three MULTI_ messages, and they are tested in the same order as
        /// their codes.
        /// </summary>
        internal const string _ERROR_MULTI_HANDLE = "0009";
        internal const string _ERROR_MULTI_HCA_CARDS = "0010";
        internal const string _ERROR_MULTI_SLOT = "0011";
        internal const string _ERROR_NOT_SUPPORT_CARD = "0012";
        internal const string _ERROR_NO_CERTIFICATE = "0013";
        internal const string _ERROR_NO_IC_CARD = "0014";
        internal const string _ERROR_NO_SLOT = "0015";
        /// <summary>
        /// 0016 to 0021 cover the password and PIN-code messages. Each is matched by exact text,
        /// never by shared wording.
        /// </summary>
        internal const string _ERROR_PASSWORD_NULL = "0016";
        internal const string _ERROR_PINCODE = "0017";
        internal const string _ERROR_PINCODE_FAIL = "0018";
        internal const string _ERROR_PINCODE_LENGTH = "0019";
        internal const string _ERROR_PINCODE_LOCKED = "0020";
        internal const string _ERROR_PINCODE_LOGINED = "0021";
        internal const string _ERROR_READ_DATA_NULL = "0022";
        /// <summary>
        /// 0023 covers the text that ReadFile and MergeP7kEnc use for a missing file. The mapping
        /// looks only at the message, so the same code results whether that text arrived in a
        /// BrameroException or in a plain Exception.
        /// </summary>
        internal const string _ERROR_READFILE_FILEPATH_NULL = "0023";
        internal const string _ERROR_UNKNOWN_CARD_TYPE = "0024";
        internal const string _ERROR_WRITEFILE_FILEPATH_NULL = "0025";
        /// <summary>
        /// Named without the _ERROR_ prefix, but matched exactly like the others, against
        /// MessageResource.LICENSE_INFO_INVALID.
        /// </summary>
        internal const string _LICENSE_INFO_INVALID = "0026";
        /// <summary>
        /// 0027 is the last specific code, and its message is the last one tested before the
        /// fallback.
        /// </summary>
        internal const string _ERROR_CARD_NO_DRIVER = "0027";
        /// <summary>
        /// 9999 is the catch-all for any non-empty message that equals none of the 27 known texts.
        /// </summary>
        internal const string _SYSTEM_ERROR = "9999";
        
        /// <summary>
        /// Comparison uses string.Equals, which is ordinal and case-sensitive. A message with
        /// different casing, surrounding whitespace or extra text therefore falls through to 9999.
        /// A null message throws NullReferenceException at the first Equals call instead of mapping
        /// to a code. Example: a message equal to MessageResource.ERROR_PINCODE_LOCKED passes the
        /// empty check and 19 earlier comparisons, then matches on the twentieth and returns
        /// "0020".
        /// </summary>
        internal static string CodeMapping(string message)
        {
           
            // The empty check runs before every resource comparison, so an empty message always
            // maps to 0000 and never reaches the unknown-error fallback.
            if (message.Equals(""))
            {
                return _DEFAULT;
            }

            // From here on, each else nests one level deeper, and the first equal text returns at
            // once. Order alone decides the result if two texts coincide.
            if (message.Equals(MessageResource.ERROR_CANCEL_BY_USER))
            {
                return _ERROR_CANCEL_BY_USER;
            }
            else
            {
                // Reached only when the message is non-empty and is not the cancel text.
                if (message.Equals(MessageResource.ERROR_CARD_NO_INITIALIZE))
                {
                    return _ERROR_CARD_NO_INITIALIZE;
                }
                else
                {
                    if (message.Equals(MessageResource.ERROR_CARD_NO_LOGIN))
                    {
                        return _ERROR_CARD_NO_LOGIN;
                    }
                    else
                    {
                        // 0004 and 0005 are separate messages; the one with INPUT in its name is a
                        // different text and gets its own code.
                        if (message.Equals(MessageResource.ERROR_CERTIFICATE_NULL))
                        {
                            return _ERROR_CERTIFICATE_NULL;
                        }
                        else
                        {
                            if (message.Equals(MessageResource.ERROR_INPUT_CERTIFICATE_NULL))
                            {
                                return _ERROR_INPUT_CERTIFICATE_NULL;
                            }
                            else
                            {
                                if (message.Equals(MessageResource.ERROR_INPUT_DATA_FORMAT))
                                {
                                    return _ERROR_INPUT_DATA_FORMAT;
                                }
                                else
                                {
                                    if (message.Equals(MessageResource.ERROR_INPUT_PARAMETER_NULL))
                                    {
                                        return _ERROR_INPUT_PARAMETER_NULL;
                                    }
                                    else
                                    {
                                        // 0008 is returned only for the exact PFX-path text; any
                                        // other wording about the path falls through to later
                                        // tests.
                                        if (message.Equals(MessageResource.ERROR_INPUT_PFXPATH))
                                        {
                                            return _ERROR_INPUT_PFXPATH;
                                        }
                                        else
                                        {
                                            if (message.Equals(MessageResource.ERROR_MULTI_HANDLE))
                                            {
                                                return _ERROR_MULTI_HANDLE;
                                            }
                                            else
                                            {
                                                if (message.Equals(MessageResource.ERROR_MULTI_HCA_CARDS))
                                                {
                                                    return _ERROR_MULTI_HCA_CARDS;
                                                }
                                                else
                                                {
                                                    if (message.Equals(MessageResource.ERROR_MULTI_SLOT))
                                                    {
                                                        return _ERROR_MULTI_SLOT;
                                                    }
                                                    else
                                                    {
                                                        // 0012 comes before the unknown-card-type test
                                                        // (0024), so the two card-type messages never
                                                        // compete, as long as their texts differ.
                                                        if (message.Equals(MessageResource.ERROR_NOT_SUPPORT_CARD))
                                                        {
                                                            return _ERROR_NOT_SUPPORT_CARD;
                                                        }
                                                        else
                                                        {
                                                            // 0013, 0014 and 0015 are the no-certificate,
                                                            // no-IC-card and no-slot messages, tested one after
                                                            // another.
                                                            if (message.Equals(MessageResource.ERROR_NO_CERTIFICATE))
                                                            {
                                                                return _ERROR_NO_CERTIFICATE;
                                                            }
                                                            else
                                                            {
                                                                if (message.Equals(MessageResource.ERROR_NO_IC_CARD))
                                                                {
                                                                    return _ERROR_NO_IC_CARD;
                                                                }
                                                                else
                                                                {

                                                                    if (message.Equals(MessageResource.ERROR_NO_SLOT))
                                                                    {
                                                                        return _ERROR_NO_SLOT;
                                                                    }
                                                                    else
                                                                    {
                                                                        if (message.Equals(MessageResource.ERROR_PASSWORD_NULL))
                                                                        {
                                                                            return _ERROR_PASSWORD_NULL;
                                                                        }
                                                                        else
                                                                        {
                                                                            // ERROR_PINCODE is tested before _FAIL, _LENGTH,
                                                                            // _LOCKED and _LOGINED. Matching is whole-text
                                                                            // equality, so a message that only starts with the
                                                                            // same words does not match here.
                                                                            if (message.Equals(MessageResource.ERROR_PINCODE))
                                                                            {
                                                                                return _ERROR_PINCODE;
                                                                            }
                                                                            else
                                                                            {

                                                                                if (message.Equals(MessageResource.ERROR_PINCODE_FAIL))
                                                                                {
                                                                                    return _ERROR_PINCODE_FAIL;
                                                                                }
                                                                                else
                                                                                {
                                                                                    if (message.Equals(MessageResource.ERROR_PINCODE_LENGTH))
                                                                                    {
                                                                                        return _ERROR_PINCODE_LENGTH;
                                                                                    }
                                                                                    else
                                                                                    {
                                                                                        if (message.Equals(MessageResource.ERROR_PINCODE_LOCKED))
                                                                                        {
                                                                                            return _ERROR_PINCODE_LOCKED;
                                                                                        }
                                                                                        else
                                                                                        {
                                                                                            if (message.Equals(MessageResource.ERROR_PINCODE_LOGINED))
                                                                                            {
                                                                                                return _ERROR_PINCODE_LOGINED;
                                                                                            }
                                                                                            else
                                                                                            {
                                                                                                if (message.Equals(MessageResource.ERROR_READ_DATA_NULL))
                                                                                                {
                                                                                                    return _ERROR_READ_DATA_NULL;
                                                                                                }
                                                                                                else
                                                                                                {
                                                                                                    // The read-path text (0023) and the write-path text
                                                                                                    // (0025) are kept apart, with the unknown-card-type
                                                                                                    // test between them.
                                                                                                    if (message.Equals(MessageResource.ERROR_READFILE_FILEPATH_NULL))
                                                                                                    {
                                                                                                        return _ERROR_READFILE_FILEPATH_NULL;
                                                                                                    }
                                                                                                    else
                                                                                                    {
                                                                                                        if (message.Equals(MessageResource.ERROR_UNKNOWN_CARD_TYPE))
                                                                                                        {
                                                                                                            return _ERROR_UNKNOWN_CARD_TYPE;
                                                                                                        }
                                                                                                        else
                                                                                                        {
                                                                                                            if (message.Equals(MessageResource.ERROR_WRITEFILE_FILEPATH_NULL))
                                                                                                            {
                                                                                                                return _ERROR_WRITEFILE_FILEPATH_NULL;
                                                                                                            }
                                                                                                            else
                                                                                                            {
                                                                                                                // Reached only after all 25 earlier message texts
                                                                                                                // failed to match.
                                                                                                                if (message.Equals(MessageResource.LICENSE_INFO_INVALID))
                                                                                                                {
                                                                                                                    return _LICENSE_INFO_INVALID;
                                                                                                                }
                                                                                                                else
                                                                                                                {
                                                                                                                    // The final specific comparison; a non-match here
                                                                                                                    // leaves only the fallback.
                                                                                                                    if (message.Equals(MessageResource.ERROR_CARD_NO_DRIVER))
                                                                                                                    {
                                                                                                                        return _ERROR_CARD_NO_DRIVER;
                                                                                                                    }
                                                                                                                    else
                                                                                                                    {
                                                                                                                        // Only a non-empty message that equals none of the
                                                                                                                        // 27 texts reaches this return.
                                                                                                                        return _SYSTEM_ERROR;
                                                                                                                    }

                                                                                                                }
                                                                                                            }
                                                                                                        }
                                                                                                    }
                                                                                                }
                                                                                            }
                                                                                        }
                                                                                    }
                                                                                }

                                                                            }
                                                                        }
                                                                    }
                                                                }
                                                            }
                                                        }
                                                    }
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }


        }
    }
}
