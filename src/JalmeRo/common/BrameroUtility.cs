/*
 * Static helpers that convert data between byte arrays, boxed object arrays, hex, Base64 and
 * code-page text, read and write files, and wrap AtxUtility calls for card readers and file
 * joining. The ByDataFormat methods are the central path: a code from the _DATA_FORMAT_ constants
 * picks the conversion, and any other code is handled as a raw object[] of boxed bytes. Code-page
 * conversions share the static ARES_codePage, so setCodePage affects every later call in the
 * process. Each AtxUtility wrapper creates a fresh AtxUtility instance. MergeP7kEnc and
 * SeparateP7v write and read the same length-prefixed file layout.
 */
using System;
using System.Text;
using LORLEMEXLib;
using System.IO;
using System.Windows.Forms;

using System.Security.Cryptography.Pkcs;

namespace JalmeRo.common
{
    /// <summary>
    /// 工具方法類
    /// </summary>
    class BrameroUtility
    {       
        #region static field

        /// <summary>
        /// Data-format codes shared by the conversion methods below. Callers pass these digits, so
        /// these values must not change.
        /// </summary>
        internal const string _DATA_FORMAT_HEX = "0";
        internal const string _DATA_FORMAT_B64 = "1";
        internal const string _DATA_FORMAT_BINARY = "2";
        internal const string _DATA_FORMAT_WIDECHAR = "3";

        /// <summary>
        /// Only this value selects SHA-256 in SetCmsHashAlg; any other value gives SHA-1.
        /// </summary>
        private const int DIGEST_ALGORITHM_SHA256 = 208;

        /// <summary>
        /// -1 means no code page has been set, and the AtxUtility default is left in place.
        /// </summary>
        static int ARES_codePage = -1;
        #endregion

        #region internal methods  

       /// <summary>
       /// Takes effect for every later call to WideCharToByteArray, WideCharToMultiByte and
       /// MultiByteToWideChar. Passing -1 returns to the AtxUtility default.
       /// </summary>
       internal static void setCodePage(int codepage)
       {
           ARES_codePage = codepage;
       }
       /// <summary>
       /// 讀取檔案，並回傳為byte[]
       /// </summary>
       /// <param name="filePath">讀取檔案的位置</param>
       /// <returns>byte[]</returns>
       internal static byte[] ReadFile(string filePath)
       {
           if (File.Exists(filePath))
           {
               FileStream fs = new FileStream(filePath, FileMode.Open, FileAccess.Read);
               byte[] buffer = null;

               try
               {
                   if (string.IsNullOrEmpty(filePath))
                   {
                       throw new BrameroException(MessageResource.ERROR_READFILE_FILEPATH_NULL);
                   }
                   int length = (int)fs.Length;
                   buffer = new byte[length];
                   int count;
                   int sum = 0;

                   // FileStream.Read may return fewer bytes than requested, so the loop keeps
                   // reading at offset sum until Read returns 0.
                   while ((count = fs.Read(buffer, sum, length - sum)) > 0)
                   {
                       sum += count;
                   }
               }
               finally
               {
                   fs.Close();
                   fs.Dispose();
               }

               return buffer;
           }
           else
           {
               // A missing file raises a plain Exception, not an BrameroException, though it carries
               // the same message.
               throw new Exception(MessageResource.ERROR_READFILE_FILEPATH_NULL);
           }
       }

       /// <summary>
       /// 寫檔，回傳寫檔結果為bool
       /// </summary>
       /// <param name="filePath">寫檔位置</param>
       /// <param name="data">byte，寫入資料</param>
       /// <returns>bool，寫檔結果</returns>
       internal static bool WriteFile(string filePath, byte[] data)
       {
           bool writeFlag = false;
           // FileMode.Create replaces any existing file. The method either returns true or lets
           // the write exception propagate after the finally block closes the stream; it never
           // returns false.
           FileStream fs = new FileStream(filePath, FileMode.Create, FileAccess.Write);

           try
           {
               fs.Write(data, 0, data.Length);
               writeFlag = true;
           }
           finally
           {
               fs.Close();
               fs.Dispose();
           }

           return writeFlag;
       }

       /// <summary>
       /// 另存新檔功能
       /// </summary>
       /// <param name="byteData">資料檔案的amp;lt;c&amp;gt;byte[]&amp;lt;/c&amp;gt;</param>
       /// <param name="fileName">要存檔的檔名</param>
       /// <param name="openit">是否存檔後直接開啟該存檔，true為開啟，false不開啟，此為預設值。</param>  
       /// 
       internal static void SaveAs(byte[] byteData, String fileName, bool openit = false)
       {
           SaveFileDialog saveFileDialog1 = new SaveFileDialog();
           saveFileDialog1.InitialDirectory = @"C:\";
           saveFileDialog1.Filter = @"All files (*.*)|*.*";
           saveFileDialog1.Title = @"ARES uPKI - 另存新檔";
           saveFileDialog1.CheckPathExists = true;
           saveFileDialog1.FileName = fileName;

           // If the dialog is not confirmed with OK, nothing is written and no error is raised.
           DialogResult result = saveFileDialog1.ShowDialog();
           if (result.Equals(DialogResult.OK))
           {

               string realPath = Path.GetFullPath(saveFileDialog1.FileName);

               FileStream fs = new FileStream(realPath, FileMode.Create, FileAccess.Write);

               try
               {
                   fs.Write(byteData, 0, byteData.Length);
                   fs.Flush();

                   // The saved file is launched through Process.Start with the chosen file name,
                   // so it opens in whatever program the system associates with that file type.
                   if (openit)
                   {
                       System.Diagnostics.Process p = new System.Diagnostics.Process();
                       p.StartInfo.FileName = saveFileDialog1.FileName;
                       p.Start();
                   }
               }
               finally
               {
                   fs.Close();
                   fs.Dispose();
               }
           }
       }

       /// <summary>
       /// 編碼>Hex
       /// </summary>
       /// <param name="data">byte[]</param>
       /// <returns>Hex string</returns>
       internal static string EncodeHex(byte[] data)
       {
           // BitConverter produces "0A-FF"; removing the dashes and lowering the case gives
           // "0aff", two lowercase digits per byte. An empty array gives an empty string. Null is
           // not checked here, unlike in EncodeBase64.
           return BitConverter.ToString(data).Replace("-", "").ToLower();
       }

        /// <summary>
        /// 編碼>Base64
        /// </summary>
        /// <param name="data">byte[]</param>
        /// <returns>Base64 string</returns>
       internal static string EncodeBase64(byte[] data)
       {
           if (data == null)
           {
               throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
           }

           return Convert.ToBase64String(data);
       }

        /// <summary>
        /// 解碼>Hex
        /// </summary>
        /// <param name="hexString"></param>
        /// <returns>byte[]</returns>
       internal static byte[] DecodeHex(string hexString)
       {
           if (string.IsNullOrEmpty(hexString))
           {
               throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
           }

           int length = hexString.Length;
           // The input needs an even number of hex digits. Each pair at i and i+1 becomes
           // data[i/2], so "0aFF" gives {0x0A, 0xFF}. Convert.ToByte with base 16 accepts either
           // case and throws FormatException on non-hex characters. An odd length makes the last
           // Substring(i, 2) throw.
           byte[] data = new byte[length / 2];

           for (int i = 0; i < length; i += 2)
           {
               data[i / 2] = Convert.ToByte(hexString.Substring(i, 2), 16);
           }

           return data;
       }

       /// <summary>
       /// 解碼>Base64
       /// </summary>
       /// <param name="base64String"></param>
       /// <returns>byte[]</returns>
       internal static byte[] DecodeBase64(string base64String)
       {
           if (string.IsNullOrEmpty(base64String))
           {
               throw new BrameroException(MessageResource.ERROR_INPUT_PARAMETER_NULL);
           }

           System.Text.UTF8Encoding encoder = new System.Text.UTF8Encoding();
           System.Text.Decoder utf8Decode = encoder.GetDecoder();

           // Convert.FromBase64String throws FormatException for text that is not valid Base64.
           // The bytes returned are exactly the decoded data.
           byte[] decodedBytes = Convert.FromBase64String(base64String);

           utf8Decode.GetCharCount(decodedBytes, 0, decodedBytes.Length);

           return decodedBytes;
       }

       /// <summary>
       /// byte[]轉換為object[]
       /// </summary>
       /// <param name="bytedata">byte[]</param>
       /// <returns>object[]</returns>
       internal static object[] ByteToObject(byte[] bytedata)
       {
           // Each byte is boxed separately, giving the object[] form into which AtxUtility results
           // are cast elsewhere in this class.
           object[] objData = new object[bytedata.Length];

           for (int i = 0; i < bytedata.Length; i++)
           {
               objData[i] = bytedata[i];
           }

           return objData;
       }

       /// <summary>
       /// object[]轉換為byte[]
       /// </summary>
       /// <param name="binarydata">object[]</param>
       /// <returns>byte[]</returns>
       internal static byte[] ObjectToByte(object[] binarydata)
       {
           byte[] byteData = new byte[binarydata.Length];

           for (int i = 0; i < binarydata.Length; i++)
           {
               // Unboxing with (byte) requires every element to be a boxed byte. A boxed int or
               // any other type throws InvalidCastException, and a null element throws
               // NullReferenceException.
               byteData[i] = (byte)binarydata[i];
           }

           return byteData;
       }

       /// <summary>
       ///  String轉換為byte[]
       /// </summary>
       /// <param name="data">string</param>
       /// <returns>byte[]</returns>
       internal static byte[] StringToByteArray(string data)
       {
           // Uses UTF-8, unlike WideCharToByteArray, which uses the AtxUtility code page.
           return System.Text.Encoding.UTF8.GetBytes(data);
       }

      /// <summary>
      /// byte[]轉換為String
      /// </summary>
      /// <param name="data">byte[]</param>
      /// <returns>string</returns>
       internal static string ByteArrayToString(byte[] data)
       {
           return System.Text.Encoding.UTF8.GetString(data);
       }
       /// <summary>
       /// 把VariantArry 內容轉成UI的Hex字串
       /// </summary>
       /// <param name="binData">object</param>
       /// <returns>string</returns>
       internal static string PrintVar(Object binData)
       {
           AtxUtility atxUTL=new AtxUtility();
           return atxUTL.VARIANTToBSTR(binData);
       }

        /// <summary>
        /// 轉成MultiByte
        /// </summary>
        /// <param name="dataString">string</param>
        /// <returns>byte[]</returns>
       internal static byte[] WideCharToByteArray(string dataString)
       {
           AtxUtility atxUTL = new AtxUtility();

           // The code page is applied only after setCodePage has stored a value other than -1.
           if (ARES_codePage != -1)
           {
               atxUTL.CodePage = ARES_codePage;
           }
           // The AtxUtility result is cast to object[] and then unboxed byte by byte through
           // ObjectToByte.
           object[] dataByte = (object[])atxUTL.BSTR_WideCharToMultiByte(dataString);
          
           return BrameroUtility.ObjectToByte(dataByte);
       }

      
       /// <summary>
       /// 符合CSP元件的方法，為object的wideCharToMultiByte 方法
       /// </summary>
       /// <param name="data">string</param>
       /// <returns>object</returns>
       internal static object WideCharToMultiByte(string data)
       {
           AtxUtility atxUTL = new AtxUtility();

           if (ARES_codePage != -1)
           {
               atxUTL.CodePage = ARES_codePage;
           }
           return atxUTL.BSTR_WideCharToMultiByte(data);
       }

       /// <summary>
       /// 符合CSP元件的方法，為string 的MultiByteToWideChar 方法
       /// </summary>
       /// <param name="data">corresponding format</param>
       /// <returns>string</returns>
       internal static string MultiByteToWideChar(object data)
       {
           AtxUtility atxUTL = new AtxUtility();

           if (ARES_codePage != -1)
           {
               atxUTL.CodePage = ARES_codePage;
           }
           return atxUTL.BSTR_MultiByteToWideChar(data);
       }

        /// <summary>
        /// 目前為String or Object[]，利用type判斷
        /// </summary>
        /// <param name="data">object</param>
        /// <returns>byte[]</returns>
       internal static byte[] SwitchToByteArray(object data)
       {

           // The runtime type name decides the conversion: a string is encoded as UTF-8, an
           // object[] is unboxed as bytes, and anything else throws the data-format message. A
           // null argument throws NullReferenceException at GetType.
           switch (data.GetType().ToString())
           {
               case "System.String":
                   return BrameroUtility.StringToByteArray((string)data);
               case "System.Object[]":
                   return BrameroUtility.ObjectToByte((object[])data);
               default:
                   throw new BrameroException(MessageResource.ERROR_INPUT_DATA_FORMAT);
           }
       }

      /// <summary>
      ///  Object[] 轉換為int[]
      /// </summary>
      /// <param name="objArray">object[]</param>
      /// <returns>int[]</returns>
       internal static int[] ObjectArrayHandleToIntArray(Object[] objArray)
       {
           int length = objArray.Length;
           int[] intArray = new int[length];
           for (int i = 0; i < length; i++)
           {
               // Each element must be a boxed int; other boxed numeric types throw
               // InvalidCastException.
               intArray[i] = (int)objArray[i];
           }

           return intArray;
       }
       /// <summary>
       /// 轉換object轉byte[]
       /// </summary>
       /// <param name="dataType">string，3.0版 dataType 間的值</param>
       /// <param name="objectData">object</param>
       /// <returns>byte[]</returns>
       internal static byte[] ObjectSwitchToByteArrayByDataFormat(string dataType, Object objectData)
       {
           // Formats "0" and "1" expect a hex or Base64 string, and "3" expects a string converted
           // with the code page. Every other code, "2" included, expects an object[] of boxed
           // bytes. An object of the wrong type throws InvalidCastException at the cast.
           switch (dataType)
           {
               case _DATA_FORMAT_HEX:
                   return BrameroUtility.DecodeHex((string)objectData);
               case _DATA_FORMAT_B64:
                   return BrameroUtility.DecodeBase64((string)objectData);
               case _DATA_FORMAT_WIDECHAR:
                   return BrameroUtility.WideCharToByteArray((string)objectData);

               default:
                   return BrameroUtility.ObjectToByte((object[])objectData);
           }
       }

        /// <summary>
        /// 轉換object轉object[]
        /// </summary>
        /// <param name="dataType">string，3.0版 dataType 間的值</param>
        /// <param name="objectData">object</param>
        /// <returns>object[]</returns>
       internal static object[] ObjectSwitchToObjectArrayByDataFormat(string dataType, Object objectData)
       {
           // Goes through byte[], so the result holds boxed bytes whatever the input format was.
           byte[] byteData = BrameroUtility.ObjectSwitchToByteArrayByDataFormat(dataType, objectData);
           return BrameroUtility.ByteToObject(byteData);
       }

        /// <summary>
        /// byte[]依照data format格式，轉換object
        /// </summary>
        /// <param name="dataType">string，3.0版 dataType 間的值</param>
        /// <param name="byteData">byte[]</param>
        /// <returns>object</returns>
       internal static Object ByteArraySwitchToObjectByDataFormat(string dataType, byte[] byteData)
       {
           object[] objectData;
           // Mirrors ObjectSwitchToByteArrayByDataFormat: "0" returns lowercase hex, "1" returns
           // Base64, "3" returns text decoded with the code page, and any other code returns an
           // object[] of boxed bytes. Example: {0x0A, 0xFF} gives "0aff" with "0" and "Cv8=" with
           // "1".
           switch (dataType)
           {
               case _DATA_FORMAT_HEX:
                   return BrameroUtility.EncodeHex(byteData);
               case _DATA_FORMAT_B64:
                   return BrameroUtility.EncodeBase64(byteData);
               case _DATA_FORMAT_WIDECHAR:
                   objectData = BrameroUtility.ByteToObject(byteData);
                   return BrameroUtility.MultiByteToWideChar(objectData);
               default:
                   return BrameroUtility.ByteToObject(byteData);
           }
       }

        /// <summary>
        /// object[]依照data format格式，轉換object
        /// </summary>
        /// <param name="dataType">string，3.0版 dataType 間的值</param>
        /// <param name="objData">object[]</param>
        /// <returns>object</returns>
       internal static object ObjectArraySwitchToObjectByDataFormat(string dataType, object[] objData)
       {
           // Unboxing happens first, so a non-byte element fails before any format is applied.
           byte[] byteData = BrameroUtility.ObjectToByte( objData);
           return BrameroUtility.ByteArraySwitchToObjectByDataFormat(dataType, byteData);
       }


       /// <summary>
       /// 二元形式為16進位的字串
       /// </summary>
       /// <param name="bin">object</param>
       /// <returns>string 16進位</returns>
       internal static string BSTR_BinToHexString(object bin)
       {
           // This and the next three methods are thin pass-throughs to a new AtxUtility; this
           // class adds no checks or conversions to them.
           AtxUtility atxUTL = new AtxUtility();
           return atxUTL.BSTR_BinToHexString(bin);
       }

       /// <summary>
       /// BSTR_HexStringToBin
       /// </summary>
       /// <param name="hexString">16進位</param>
       /// <returns>object 二元</returns>
       internal static object BSTR_HexStringToBin(string hexString)
       {
           AtxUtility atxUTL = new AtxUtility();
           return atxUTL.BSTR_HexStringToBin(hexString);
       }

       /// <summary>
       ///  Base64String 轉換為binary的 object
       /// </summary>
       /// <param name="b64String">Base64String 字串</param>
       /// <returns>object</returns>
       internal static object BSTR_B64ToBin(string b64String)
       {
           AtxUtility atxUTL = new AtxUtility();
           return atxUTL.BSTR_B64ToBin(b64String);
       }

       /// <summary>
       /// binaryString轉換為BSTR_BinToB64
       /// </summary>
       /// <param name="binString">object </param>
       /// <returns>string</returns>
       internal static string BSTR_BinToB64(object binString)
       {
           AtxUtility atxUTL = new AtxUtility();
           return atxUTL.BSTR_BinToB64(binString);
       }

       /// <summary>
       /// 取得所有讀卡機ATR的陣列
       /// </summary>
       /// <returns></returns>
       internal static object[] GetCardsATR()
       {
           AtxUtility atxUTL = new AtxUtility();
           // The cast throws InvalidCastException if AtxUtility returns anything other than an
           // object[].
           return (object[])atxUTL.GetCardsATR();
       }
	
        /// <summary>
        /// 合併p7k與enc
        /// </summary>
        /// <param name="p7kFile">路徑</param>
        /// <param name="encFile">路徑</param>
        /// <param name="p7vFile">路徑</param>
        /// <returns></returns>
       internal static void MergeP7kEnc(string p7kFile, string encFile, string p7vFile)
       {
           string hexStrLen1 = "";
           if (File.Exists(p7kFile))
           {
               FileStream fs = new FileStream(p7kFile, FileMode.Open, FileAccess.Read);

               try
               {
                   int length = (int)fs.Length;
                   hexStrLen1 = Convert.ToString(length, 16);

                   // The length is written in hex and left-padded with padLen - 1 zeros to eight
                   // digits. For example, "1a3" (length 3, padLen 6) becomes "000001a3". Eight hex
                   // digits convert to four bytes below.
                   int padLen = 9 - hexStrLen1.Length;

                   for (int i = 1; i < padLen; i++)
                   {
                       hexStrLen1 = "0" + hexStrLen1;
                   }
               }
               finally
               {
                   fs.Close();
                   fs.Dispose();
               }
           }
           else
           {
               throw new Exception(MessageResource.ERROR_READFILE_FILEPATH_NULL);
           }

           string hexStrLen2 = "";
           if (File.Exists(encFile))
           {
               FileStream fs = new FileStream(encFile, FileMode.Open, FileAccess.Read);

               try
               {
                   int length = (int)fs.Length;
                   hexStrLen2 = Convert.ToString(length, 16);

                   int padLen = 9 - hexStrLen2.Length;

                   for (int i = 1; i < padLen; i++)
                   {
                       hexStrLen2 = "0" + hexStrLen2;
                   }
               }
               finally
               {
                   fs.Close();
                   fs.Dispose();
               }

           }
           else
           {
               throw new Exception(MessageResource.ERROR_READFILE_FILEPATH_NULL);
           }

           AtxUtility atxUTL = new AtxUtility();
           // The p7v file is built as four length bytes for p7k, four length bytes for enc, then
           // the p7k bytes, then the enc bytes. SeparateP7v reads this same layout back.
           object[] data1 = (object[])atxUTL.BSTR_HexStringToBin(hexStrLen1);
           object[] data2 = (object[])atxUTL.BSTR_HexStringToBin(hexStrLen2);
           // The "ab" mode appends, so the order of these four calls is the order of the sections
           // in the file.
           atxUTL.WriteFileEx(p7vFile, "ab", data1);
           atxUTL.WriteFileEx(p7vFile, "ab", data2);
           atxUTL.WriteFileToFile(p7kFile, p7vFile, "ab", 0, 0);
           atxUTL.WriteFileToFile(encFile, p7vFile, "ab", 0, 0);
       }

       /// <summary>
       /// 拆分P7V
       /// </summary>
       /// <param name="p7vFile">路徑</param>
       /// <param name="p7kFile">路徑</param>
       /// <param name="encFile">路徑</param>
       /// <returns></returns>
       internal static void SeparateP7v(string p7vFile, string p7kFile, string encFile)
       {
           AtxUtility atxUTL = new AtxUtility();
           // The reads at offsets 0 and 4, four bytes each, match the two length fields that
           // MergeP7kEnc writes.
           object[] data1 = (object[])atxUTL.ReadFileEx(p7vFile, 0, 4, 1);
           string hexStrLen1 = atxUTL.BSTR_BinToHexString(data1);

           object[] data2 = (object[])atxUTL.ReadFileEx(p7vFile, 4, 4, 1);
           string hexStrLen2 = atxUTL.BSTR_BinToHexString(data2);

           // Example: length bytes 00 00 01 a3 give "000001a3", so p7kLen is 419. Convert.ToInt32
           // with base 16 accepts either case.
           int p7kLen = Convert.ToInt32(hexStrLen1, 16);
           int encLen = Convert.ToInt32(hexStrLen2, 16);

           // Data starts at offset 8, after both length fields, and enc begins right after the
           // p7kLen bytes of p7k. The "wb" mode writes each output file from its start.
           atxUTL.WriteFileToFile(p7vFile, p7kFile, "wb", 8, p7kLen);
           atxUTL.WriteFileToFile(p7vFile, encFile, "wb", 8 + p7kLen, encLen);
       }
	
       /// <summary>
       /// 移除時的等待
       /// </summary>
       /// <param name="ATR">Object[]</param>
       internal static int WaitForRemove(object ATR)
       {
           AtxUtility atxUTL = new AtxUtility();

           // The remaining arguments are fixed, and the AtxUtility result is returned unchanged.
           // Anything AtxUtility assigns to ATR stays in this local parameter and does not reach
           // the caller.
           return atxUTL.WaitForRemove(ref ATR, 0, "");
       }

       internal static int WaitForInsert(object ATR)
       {
           AtxUtility atxUTL = new AtxUtility();

           // Same pattern as WaitForRemove, using the insert call of AtxUtility.
           return atxUTL.WaitForInsert(ref ATR, 0, "");
       }

       internal static CmsSigner SetCmsHashAlg(CmsSigner cmsSigner, int alg)
       {
           // The given CmsSigner is changed in place and also returned. SHA-256 is chosen only for
           // DIGEST_ALGORITHM_SHA256; every other value, unknown ones included, falls back to
           // SHA-1. The OIDs come from CryptoConfig.MapNameToOID.
           switch (alg)
           {
               case DIGEST_ALGORITHM_SHA256:
                   cmsSigner.DigestAlgorithm = new System.Security.Cryptography.Oid(System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA256"));
                   break;
               default:
                   cmsSigner.DigestAlgorithm = new System.Security.Cryptography.Oid(System.Security.Cryptography.CryptoConfig.MapNameToOID("SHA1"));
                   break;
           }

           return cmsSigner;
       }

      
        #endregion
    }
}
