// Stand-in for AtxUtility of the native crypto toolkit LORLEMEXLib (a COM library this machine
// lacks): conversions between text, hex, Base64 and COM variant byte arrays, and file helpers.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Threading;

namespace LORLEMEXLib
{
    public class AtxUtility
    {
        /// <summary>Windows ANSI code page used when none is set: Big5.</summary>
        public const int DefaultCodePage = 950;

        public int CodePage { get; set; } = DefaultCodePage;

        public string VARIANTToBSTR(object binData)
        {
            return Variant.ToHex(Variant.ToBytes(binData));
        }

        public object BSTR_WideCharToMultiByte(string data)
        {
            return Variant.FromBytes(Encoding.GetEncoding(CodePage).GetBytes(data));
        }

        /// <summary>Takes bytes, or the hex text of bytes, and decodes them in CodePage.</summary>
        public string BSTR_MultiByteToWideChar(object data)
        {
            byte[] bytes = data is string ? Variant.FromHex((string)data) : Variant.ToBytes(data);
            return Encoding.GetEncoding(CodePage).GetString(bytes);
        }

        public string BSTR_BinToHexString(object bin)
        {
            return Variant.ToHex(Variant.ToBytes(bin));
        }

        public object BSTR_HexStringToBin(string hexString)
        {
            return Variant.FromBytes(Variant.FromHex(hexString));
        }

        public object BSTR_B64ToBin(string b64String)
        {
            return Variant.FromBytes(Convert.FromBase64String(b64String));
        }

        public string BSTR_BinToB64(object binString)
        {
            return Convert.ToBase64String(Variant.ToBytes(binString));
        }

        /// <summary>Writes the bytes to the file, replacing it; 1 when written.</summary>
        public object WriteFile(string filePath, object data)
        {
            File.WriteAllBytes(filePath, Variant.ToBytes(data));
            return 1;
        }

        /// <summary>Writes the bytes with an fopen mode: "wb" replaces, "ab" appends.</summary>
        public object WriteFileEx(string filePath, string mode, object data)
        {
            byte[] bytes = Variant.ToBytes(data);
            using (FileStream fs = new FileStream(filePath, Variant.Mode(mode), FileAccess.Write))
            {
                fs.Write(bytes, 0, bytes.Length);
            }
            return 1;
        }

        /// <summary>Copies length bytes from offset of one file into another (length 0: to the end).</summary>
        public object WriteFileToFile(string srcFile, string dstFile, string mode, int offset, int length)
        {
            return WriteFileEx(dstFile, mode, ReadFileEx(srcFile, offset, length, 1));
        }

        /// <summary>Reads length bytes from offset of a file (length 0: to the end).</summary>
        public object ReadFileEx(string filePath, int offset, int length, int binary)
        {
            byte[] all = File.ReadAllBytes(filePath);
            if (length == 0)
            {
                length = all.Length - offset;
            }
            byte[] part = new byte[length];
            Array.Copy(all, offset, part, 0, length);
            return Variant.FromBytes(part);
        }

        /// <summary>The ATR of each reader holding a card; null when none does.</summary>
        public object GetCardsATR()
        {
            List<byte[]> atrs = PcSc.Atrs();
            if (atrs.Count == 0)
            {
                return null;
            }
            return atrs.ConvertAll(atr => (object)Variant.FromBytes(atr)).ToArray();
        }

        /// <summary>10 while the card whose ATR (hex) begins the given text stays within a short wait, 0 once it is gone.</summary>
        public int WaitForRemove(ref object ATR, int timeout, string readerName)
        {
            return WaitFor((string)ATR, false);
        }

        /// <summary>10 while no card whose ATR (hex) begins the given text comes within a short wait, 0 once one is in.</summary>
        public int WaitForInsert(ref object ATR, int timeout, string readerName)
        {
            return WaitFor((string)ATR, true);
        }

        public object USTC_HCC_ID()
        {
            return Variant.FromBytes(PcSc.Transmit(GetCardId));
        }

        public object USTC_FISC_ID()
        {
            return Variant.FromBytes(PcSc.Transmit(GetCardId));
        }

        /// <summary>GET DATA for the card's serial number.</summary>
        private static readonly byte[] GetCardId = { 0x00, 0xCA, 0x00, 0x5A, 0x00 };

        private static int WaitFor(string atr, bool present)
        {
            for (int i = 0; i < 5; i++)
            {
                if (PcSc.Atrs().Exists(a => atr.StartsWith(Variant.ToHex(a))) == present)
                {
                    return 0;
                }
                Thread.Sleep(100);
            }
            return 10;
        }
    }

    /// <summary>COM variant byte arrays (object[] of boxed bytes) and their text forms.</summary>
    internal static class Variant
    {
        internal static byte[] ToBytes(object data)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            if (data is byte[])
            {
                return (byte[])data;
            }
            if (data is string)
            {
                return Encoding.GetEncoding(AtxUtility.DefaultCodePage).GetBytes((string)data);
            }
            object[] items = (object[])data;
            byte[] bytes = new byte[items.Length];
            for (int i = 0; i < items.Length; i++)
            {
                bytes[i] = Convert.ToByte(items[i]);
            }
            return bytes;
        }

        internal static object[] FromBytes(byte[] bytes)
        {
            object[] items = new object[bytes.Length];
            for (int i = 0; i < bytes.Length; i++)
            {
                items[i] = bytes[i];
            }
            return items;
        }

        internal static string ToHex(byte[] bytes)
        {
            return BitConverter.ToString(bytes).Replace("-", "");
        }

        internal static byte[] FromHex(string hex)
        {
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(2 * i, 2), 16);
            }
            return bytes;
        }

        internal static FileMode Mode(string mode)
        {
            return mode.StartsWith("a") ? FileMode.Append : FileMode.Create;
        }
    }
}
