/*
 * Sends HTTP POST requests and URL-encodes strings. PostParameterToServer sends a string that is
 * already form-encoded and returns the trimmed text reply. PostByteArrayToServer sends raw bytes
 * and returns the whole reply body as bytes. UrlEncode turns a string into UTF-8 bytes,
 * percent-escapes every byte outside a small safe set and writes spaces as '+', giving text that
 * can be joined into the parameters passed to PostParameterToServer.
 */
using System.Net;
using System.IO;
using System.Text;
using System;

namespace JalmeRo.helper
{
    class HttpHelper
    {
        /// <summary>
        /// ฟังก์ชันสำหรับส่ง parameters ไปยัง URL ที่ระบุ
        /// แบบ POST
        /// </summary>
        /// <param name="url">URL ของ server ที่ต้องการส่ง parameters ไป</param>
        /// <param name="parameters">parameters ที่ต้องการส่งไป server ในรูปแบบที่ url encoded แล้ว</param>
        /// <returns>return ค่าที่ถูกส่งกลับมาจาก server</returns>
        public static string PostParameterToServer(string url, string parameters)
        {
            // Content type, method and ContentLength are all set before GetRequestStream, because
            // WebRequest does not let them change once the request stream has been obtained.
            WebRequest req = WebRequest.Create(url);
            req.ContentType = "application/x-www-form-urlencoded";
            req.Method = "POST";


            // Convert POST data to a byte array
            byte[] postBytes = Encoding.ASCII.GetBytes(parameters);
            // ContentLength is the ASCII byte count. Encoding.ASCII turns any non-ASCII character
            // into '?', so parameters must already be percent-encoded, for example with UrlEncode.
            req.ContentLength = postBytes.Length;

            // Get request stream and then write the POST data to it
            Stream requestStream = req.GetRequestStream();
            requestStream.Write(postBytes, 0, postBytes.Length);
            // Closing the stream ends the request body before GetResponse is called.
            requestStream.Close();

            // Get response
            using (WebResponse response = req.GetResponse())
            {
                if (response == null) return null;

                using (StreamReader sr = new StreamReader(response.GetResponseStream()))
                {
                    // StreamReader decodes the reply as UTF-8 unless a byte order mark says
                    // otherwise. Trim then removes leading and trailing whitespace, such as a
                    // final newline.
                    return sr.ReadToEnd().Trim();
                }
            }
        }

        /// <summary>
        /// ฟังก์ชันสำหรับส่ง array ของ byte ไปยัง URL ที่ระบุ
        /// แบบ POST
        /// </summary>
        /// <param name="url">URL ของ server ที่ต้องการส่ง array ของ byte ไป</param>
        /// <param name="byteData">array ของ  byte ที่ต้องการส่งไป server</param>
        /// <returns>return array ของ  byte ที่ถูกส่งกลับมาจาก server</returns>
        public static byte[] PostByteArrayToServer(string url, byte[] byteData)
        {
            // The bytes are sent unchanged under a form-urlencoded content type. ContentLength
            // comes from the array, so a null array fails here with an exception.
            WebRequest request = WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
            request.ContentLength = byteData.Length;

            using (Stream requestStream = request.GetRequestStream())
            {
                requestStream.Write(byteData, 0, byteData.Length);
                requestStream.Close();
            }
            //close connection.
            ((HttpWebRequest)request).KeepAlive = false;

            using (var stream = request.GetResponse().GetResponseStream())
            {
                using (var ms = new MemoryStream())
                {
                    // The reply is copied in 4 KB chunks until Read returns 0. A 10,000-byte body,
                    // for example, arrives in reads of at most 4096 bytes each, and ms ends up
                    // holding all of it.
                    var data = new byte[1024 * 4];
                    try
                    {
                        int count = stream.Read(data, 0, data.Length);
                        while (count > 0)
                        {
                            ms.Write(data, 0, count);
                            count = stream.Read(data, 0, data.Length);
                        }
                    }
                    finally
                    {
                        stream.Close();
                    }
                    return ms.ToArray();
                }
            }
        }

        #region UrlEncode
        /// <summary>
        /// ฟังก์ชันสำหรับ UrlEncode string โดยแปลงเป็น byte แบบ UTF-8 ก่อน
        /// </summary>
        /// <param name="str">string ที่ต้องการ encode</param>
        /// <returns>string ที่ถูก encode แล้ว</returns>
        public static string UrlEncode(string str)
        {
            // UTF-8 is the fixed encoding, so a non-ASCII character becomes several escapes; for
            // example 'é' (bytes C3 A9) becomes "%c3%a9".
            return UrlEncode(str, Encoding.UTF8);
        }

        private static string UrlEncode(string str, Encoding e)
        {
            // A null string gives an empty string rather than null, so callers can concatenate the
            // result directly.
            if (str == null)
            {
                return "";
            }
            // The encoded bytes are all ASCII (safe letters, '+', '%' and hex digits), so decoding
            // them as ASCII loses nothing.
            return Encoding.ASCII.GetString(UrlEncodeToBytes(str, e));
        }

        private static byte[] UrlEncodeToBytes(string str, Encoding e)
        {

            if (str == null) return null;

            byte[] bytes = e.GetBytes(str);
            // Passing false lets the same array come back when nothing needs escaping. That causes
            // no sharing here, because GetBytes has just created the array.
            return HttpHelper.UrlEncode(bytes, 0, bytes.Length, false /*alwaysCreateNewReturnValue*/);
        }
        private static byte[] UrlEncode(byte[] bytes, int offset, int count, bool alwaysCreateNewReturnValue)
        {
            byte[] buffer = UrlEncode(bytes, offset, count);

            // The result is cloned only when a copy is requested and the helper handed back the
            // very same array. In that mode a caller never receives its input array.
            if ((alwaysCreateNewReturnValue && (buffer != null)) && (buffer == bytes))
            {
                return (byte[])buffer.Clone();
            }
            return buffer;
        }

        private static byte[] UrlEncode(byte[] bytes, int offset, int count)
        {
            // A null array with count zero gives null instead of an exception; any other bad range
            // throws from ValidateUrlEncodingParameters.
            if (!ValidateUrlEncodingParameters(bytes, offset, count))
            {
                return null;
            }

            // spaceCount counts spaces (one byte each as '+') and unsafeCount other unsafe bytes
            // (three bytes each as %xx), so the output is count + 2*unsafeCount, e.g. "a b&" gives
            // 4 + 2 = 6 bytes, "a+b%26".
            int spaceCount = 0;
            int unsafeCount = 0;
            for (int i = 0; i < count; i++)
            {
                char ch = (char)bytes[offset + i];
                if (ch == ' ')
                {
                    spaceCount++;
                }
                else if (!IsUrlSafeChar(ch))
                {
                    unsafeCount++;
                }
            }
            // When no byte needs escaping, the input array itself is returned whole, without
            // copying.
            if ((spaceCount == 0) && (unsafeCount == 0))
            {
                return bytes;
            }
            byte[] buffer = new byte[count + (unsafeCount * 2)];
            int position = 0;
            for (int j = 0; j < count; j++)
            {
                byte value = bytes[offset + j];
                char ch = (char)value;
                // The safe test comes first and a space is not safe, so spaces reach the second
                // branch and become '+' (0x2b).
                if (IsUrlSafeChar(ch))
                {
                    buffer[position++] = value;
                }
                else if (ch == ' ')
                {
                    buffer[position++] = 0x2b;
                }
                else
                {
                    // Each remaining byte becomes '%' (0x25) followed by two lowercase hex digits,
                    // high nibble first; for example '&' (0x26) gives "%26".
                    buffer[position++] = 0x25;
                    buffer[position++] = (byte)IntToHex((value >> 4) & 15);
                    buffer[position++] = (byte)IntToHex(value & 15);
                }
            }
            return buffer;
        }

        private static bool ValidateUrlEncodingParameters(byte[] bytes, int offset, int count)
        {
            // A null array is accepted only with count zero. It is reported as false, so the
            // caller returns null.
            if ((bytes == null) && (count == 0))
            {
                return false;
            }
            if (bytes == null)
            {
                throw new ArgumentNullException("bytes");
            }
            // offset may equal the array length, which together with count zero describes an empty
            // range.
            if ((offset < 0) || (offset > bytes.Length))
            {
                throw new ArgumentOutOfRangeException("offset");
            }
            if ((count < 0) || ((offset + count) > bytes.Length))
            {
                throw new ArgumentOutOfRangeException("count");
            }
            return true;
        }

        private static char IntToHex(int n)
        {
            // Values 0-9 map to '0'-'9' (from 0x30) and 10-15 map to lowercase 'a'-'f' (from
            // 0x61); for example 12 gives 'c'.
            if (n <= 9)
            {
                return (char)(n + 0x30);
            }
            return (char)((n - 10) + 0x61);
        }

        private static bool IsUrlSafeChar(char ch)
        {
            // Letters, digits and ( ) * - . _ ! pass unchanged. Everything else, including '+',
            // ',' and any byte at or above 0x80, is escaped by the caller.
            if ((((ch >= 'a') && (ch <= 'z')) || ((ch >= 'A') && (ch <= 'Z'))) || ((ch >= '0') && (ch <= '9')))
            {
                return true;
            }
            switch (ch)
            {
                case '(':
                case ')':
                case '*':
                case '-':
                case '.':
                case '_':
                case '!':
                    return true;

                case '+':
                case ',':
                    return false;
            }
            return false;
        }
        #endregion
    }
}
