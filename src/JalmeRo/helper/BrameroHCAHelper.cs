/*
 * Reads one card's basic data block through one of two native libraries, then fills the internal
 * Bramero_HCA_* fields from fixed byte offsets in that block. The serial path reaches every card
 * function through HCA_GNFuncCall by function ID. The PC/SC path calls named functions against a
 * module handle. Both entry points follow the same order: open the port or module, read the basic
 * data into a shared array, then read type, key size and version. Version and key size are
 * combined into one of three version codes, which together with the type select a hospital or
 * person field layout. The serial number and dates are read last, and the port or module is closed
 * in a finally block only if opening succeeded.
 */
using System;
using System.Text;
using System.Security;
using System.Runtime.InteropServices;

namespace JalmeRo.helper
{
    /// <summary>
    /// Reads one health certificate card through either the serial reader library or the PC/SC
    /// module library, and copies what it finds into the internal Bramero_HCA_* fields. An instance
    /// keeps the buffers and module handle between calls, so each read should run to completion
    /// before another starts on the same instance.
    /// </summary>
    [SecuritySafeCritical]
    class BrameroHCAHelper
    {
        /// <summary>
        /// Card type codes compared with the type the library reports. Any other value matches no
        /// case in the entry points, so no hospital or person field is set, but the serial number
        /// and dates are still read.
        /// </summary>
        private const int _HCA_CARD_TYPE_HOSPITAL = 0;

        private const int _HCA_CARD_TYPE_PERSON = 1;

        /// <summary>
        /// Version codes stored in Bramero_HCA_CardVersion. Codes 1 and 2 equal the raw version
        /// numbers both libraries report; code 3 comes only from raw version 2 combined with key
        /// size 256.
        /// </summary>
        private const int _HCA1_CARD_VERSION_1024 = 1;

        private const int _HCA2_CARD_VERSION_1024 = 2;

        /// <summary>
        /// Example: raw version 2 with key size 256 gives 3, and raw version 2 with key size 128
        /// gives 2. Codes 2 and 3 share the HCA2 field layouts.
        /// </summary>
        private const int _HCA2_CARD_VERSION_2048 = 3;

        /// <summary>
        /// Function IDs passed as FuncID to HCA_GNFuncCall; each ID selects one operation of the
        /// serial reader library.
        /// </summary>
        private const int HCA_F_GetBasicData = 10101;
        private const int HCA_F_GetCardInfo = 10102;
        private const int HCA_F_GetCardType = 10103;
        private const int HCA_F_GetCardSN = 10104;

        /// <summary>
        /// Finalize is sent just before csCloseCom. GetCardVersion and GetKeySize return their
        /// result as the call's return value rather than through a buffer.
        /// </summary>
        private const int HCA_F_Finalize = 10216;
        private const int HCA_F_GetCardVersion = 10217;
        private const int HCA_F_GetKeySize = 10219;

        /// <summary>
        /// RS232讀卡機一般輸出參數空值
        /// </summary>
        private byte byNull = 0x00;

        /// <summary>
        /// 初次HCA讀卡機係統連接時插卡時卡機內存的BasicData
        /// 可以用於判定是否換卡
        /// </summary>
        internal byte[] byBasicData = new byte[1024];

        /// <summary>
        /// RS232讀卡機輸出緩衝
        /// </summary>
        private byte[] pbBuffer = new byte[256];

        /// <summary>
        /// RS232讀卡機輸出的詳細卡種
        /// </summary>
        private int dwCardVersion = BrameroHCAHelper._HCA1_CARD_VERSION_1024;

        /// <summary>
        /// PCSCReader輸出BasicData緩衝
        /// </summary>
        private byte[] pbBasicData = new byte[1024];

        /// <summary>
        /// PCSCReader輸出緩衝
        /// </summary>
        private byte[] pbBuffer2 = new byte[128];

        /// <summary>
        /// PCSCReader輸出BasicData緩衝長度
        /// </summary>
        private uint cbBasicData = 1024;

        /// <summary>
        /// PCSCReader模組handle
        /// </summary>
        private uint hICModule;

        /// <summary>
        /// None of these fields is cleared when a read starts. A read that fills the person fields
        /// leaves the hospital fields from an earlier card unchanged, and the reverse.
        /// </summary>
        internal string Bramero_HCA_CardInfoID = "";

        /// <summary>
        /// Stays -1 until a read gets past the version step. After that it holds 1, 2 or 3, because
        /// both version helpers throw on any other combination.
        /// </summary>
        internal int Bramero_HCA_CardVersion = -1;

        internal int Bramero_HCA_CardType = -1;

        /// <summary>
        /// Holds the decoded serial number: 12 characters on the serial path, and the reported
        /// length on the PC/SC path.
        /// </summary>
        internal string Bramero_HCA_CardSN = "";

        /// <summary>
        /// Issue, begin and end dates are each seven ASCII characters taken from the card-info
        /// block.
        /// </summary>
        internal string Bramero_HCA_IssueDate = "";

        internal string Bramero_HCA_BeginDate = "";

        internal string Bramero_HCA_EndDate = "";

        /// <summary>
        /// Raw key length the library reports. Only 128 and 256 lead to a version code; other
        /// values make the version step throw.
        /// </summary>
        internal int Bramero_HCA_KeySize = -1;

        /// <summary>
        /// Person fields are set only when the card type is 1 and the version code is 1, 2 or 3.
        /// </summary>
        internal string Bramero_HCA_PersonCHTName = "";

        internal string Bramero_HCA_PersonENGName = "";

        internal string Bramero_HCA_PersonSEX = "";

        internal string Bramero_HCA_PersonBirthday = "";

        internal string Bramero_HCA_PersonID = "";

        internal string Bramero_HCA_PersonType = "";

        /// <summary>
        /// Hospital fields are set only when the card type is 0 and the version code is 1, 2 or 3.
        /// </summary>
        internal string Bramero_HCA_HospitalID = "";

        internal string Bramero_HCA_HospitalName = "";

        internal string Bramero_HCA_HospitalCardSequenceNumber = "";

        internal string Bramero_HCA_HospitalType1 = "";

        internal string Bramero_HCA_HospitalType2 = "";

        internal string Bramero_HCA_HospitalAddress = "";

        internal string Bramero_HCA_HospitalTel = "";

        internal string Bramero_HCA_HospitalOwner = "";


        #region RS232Reader api

        /// <summary>
        /// csOpenCom returns -1 on failure, which setComPortByRS232Reader turns into a
        /// BrameroException.
        /// </summary>
        [DllImport("CsHis.dll")]
        private static extern int csOpenCom(int pComNum);

        [DllImport("CsHis.dll")]
        private static extern int csCloseCom();
        
        /// <summary>
        /// OutBuf is passed as a ref to the first array element, so the native code writes into the
        /// caller's array from index 0. For data reads, P2 carries the number of bytes wanted, such
        /// as 1024, 12 or 21. For data reads 0 means success; for type, key size and version the
        /// return value is the result itself.
        /// </summary>
        [DllImport("CsHis.dll")]
        private static extern int HCA_GNFuncCall(int FuncID, byte[] InBuf, ref byte OutBuf, int P1, int P2, int P3, int P4, int P5);
  
        #endregion

        #region PCSCReader api

        /// <summary>
        /// Each function here returns a status where 0 means success. Results come back through ref
        /// parameters, and the module handle from InitModule is passed to every later call.
        /// </summary>
        [DllImport("HCAAPI.dll")]
        private static extern UInt32 InitModule(string pszModuleName, IntPtr pInitArgs, ref UInt32 pulModuleHandle);

        [DllImport("HCAAPI.dll")]
        private static extern UInt32 CloseModule(UInt32 pulModuleHandle);

        [DllImport("HCAAPI.dll")]
        private static extern UInt32 GetHCACardVersion(UInt32 ulModuleHandle, ref Int16 cardVer);

        [DllImport("HCAAPI.dll")]
        private static extern UInt32 GetHCACardType(UInt32 ulModuleHandle, ref Int16 cardType);

        /// <summary>
        /// basicData is the first element of the caller's array. lenBasicData goes in as the
        /// capacity and comes back as the length the library reports.
        /// </summary>
        [DllImport("HCAAPI.dll")]
        private static extern UInt32 GetHCABasicData(UInt32 ulModuleHandle, ref byte basicData, ref UInt32 lenBasicData);

        [DllImport("HCAAPI.dll")]
        private static extern UInt32 GetHCACardSN(UInt32 ulModuleHandle, ref byte cardSN, ref Int32 lenCardSN);

        [DllImport("HCAAPI.dll")]
        private static extern UInt32 GetHCACardInfo(UInt32 ulModuleHandle, ref byte cardInfo, ref Int32 lenCardInfo);

        [DllImport("HCAAPI.dll")]
        private static extern UInt32 GetHCAKeyLength(UInt32 ulModuleHandle, ref Int16 lenKeyLength);

        /// <summary>
        /// comPort is one-based, because setComPortByRS232Reader subtracts 1. Any BrameroException
        /// from the steps propagates to the caller after the port is closed, and fields already
        /// assigned by then keep their new values.
        /// </summary>
        internal void SaveHCACardInfoByRS232Reader(int comPort)
        {
            Boolean isCOMOpened = false;
            try
            {
                setComPortByRS232Reader(comPort);
                // The flag is set only after csOpenCom succeeds, so a failed open skips Finalize
                // and csCloseCom in the finally block.
                isCOMOpened = true;

                // Must run before the Save* calls below, which slice byBasicData at fixed offsets.
                getHCABasicDataByRS232Reader();

                Bramero_HCA_CardType = getHCACardTypeByRS232Reader();
                // Key size is read before the version because getHCACardVersionByRS232Reader needs
                // it to tell the 1024 and 2048 variants apart.
                Bramero_HCA_KeySize = getHCACardKeySizeByRS232Reader();
                Bramero_HCA_CardVersion = getHCACardVersionByRS232Reader(Bramero_HCA_KeySize);

                // Version codes 2 and 3 use the same HCA2 layout. A type or version outside the
                // listed cases fills no name fields.
                switch (Bramero_HCA_CardType)
                {
                    case BrameroHCAHelper._HCA_CARD_TYPE_HOSPITAL:
                        switch (Bramero_HCA_CardVersion)
                        {
                            case BrameroHCAHelper._HCA1_CARD_VERSION_1024:
                                SaveHCA1HospitalDataByRS232Reader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_1024:
                                SaveHCA2HospitalDataByRS232Reader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_2048:
                                SaveHCA2HospitalDataByRS232Reader();
                                break;
                        }
                        break;
                    case BrameroHCAHelper._HCA_CARD_TYPE_PERSON:
                        switch (Bramero_HCA_CardVersion)
                        {
                            case BrameroHCAHelper._HCA1_CARD_VERSION_1024:
                                SaveHCA1PersonDataByRS232Reader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_1024:
                                SaveHCA2PersonDataByRS232Reader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_2048:
                                SaveHCA2PersonDataByRS232Reader();
                                break;
                        }
                        break;
                }
                // Serial number and dates are read for every card type, including types that
                // matched no case above.
                Bramero_HCA_CardSN = getHCACardSerialNumberByRS232Reader();
                getHCACardDatesByRS232Reader();
            }
            finally
            {
                if (isCOMOpened)
                {
                    // An exception thrown while closing replaces any exception already propagating
                    // from the try block.
                    closeComPortByRS232Reader();
                }
            }
        }

        /// <summary>
        /// Throws BrameroException when csOpenCom returns -1.
        /// </summary>
        private void setComPortByRS232Reader(int ComPort)
        {
            int result = -1;
            // The library takes a zero-based port number, for example comPort 3 is passed as 2.
            result = csOpenCom(ComPort - 1);
            if (result == -1)
            {
                throw new BrameroException("setComPort error");
            }
        }

        private void closeComPortByRS232Reader()
        {
            int result = -1;
            byte[] outBuf = new byte[10];
            // The Finalize call's return value is not checked; only csCloseCom's -1 raises an
            // exception. outBuf only receives the call's output.
            BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_Finalize, null, ref outBuf[0], 0, 0, 0, 0, 0);
            result = csCloseCom();
            if (result == -1)
            {
                throw new BrameroException("closeComPort error");
            }
        }

        private void getHCABasicDataByRS232Reader()
        {
            int rc = -1;
            // P2 gives the full 1024-byte capacity of byBasicData. Any nonzero rc throws before
            // the type or version is read.
            rc = BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_GetBasicData, null, ref byBasicData[0], 0, byBasicData.Length, 0, 0, 0);
            if (rc != 0)
            {
                throw new BrameroException("getBasicData error");
            }
        }

        private int getHCACardTypeByRS232Reader()
        {
            // The return value is taken as the card type without a status check; it goes straight
            // into the type switch in the entry point.
            return BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_GetCardType, null, ref byNull, 0, 0, 0, 0, 0);
        }

        private int getHCACardKeySizeByRS232Reader()
        {
            // The returned value is used as the key size as-is and compared with 128 or 256 in
            // getHCACardVersionByRS232Reader.
            return BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_GetKeySize, null, ref byNull, 0, 0, 0, 0, 0);
        }

        private int getHCACardVersionByRS232Reader(int keySize)
        {
            // The raw version is kept in dwCardVersion and then mapped. Raw 2 with key 256 gives
            // 3; raw 2 with key 128 gives 2; raw 1 with key 128 gives 1. Any other pair, such as
            // raw 1 with key 256, throws.
            dwCardVersion = BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_GetCardVersion, null, ref byNull, 0, 0, 0, 0, 0);
            if (dwCardVersion == BrameroHCAHelper._HCA2_CARD_VERSION_1024)
            {
                if (keySize == 256)
                {
                    return BrameroHCAHelper._HCA2_CARD_VERSION_2048;
                }
                else if (keySize == 128)
                {
                    return BrameroHCAHelper._HCA2_CARD_VERSION_1024;
                }
                else
                {
                    throw new BrameroException("unknown HCA Card");
                }
            }
            else if (dwCardVersion == BrameroHCAHelper._HCA1_CARD_VERSION_1024)
            {
                if (keySize == 128)
                {
                    return BrameroHCAHelper._HCA1_CARD_VERSION_1024;
                }
                else
                {
                    throw new BrameroException("unknown HCA Card");
                }
            }
            else
            {
                throw new BrameroException("unknown HCA Card");
            }
        }

        private string getHCACardSerialNumberByRS232Reader()
        {
            // Asks for 12 bytes into a 13-byte buffer and decodes the 12.
            byte[] cardSN = new byte[13];
            int rc = BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_GetCardSN, null, ref cardSN[0], 0, 12, 0, 0, 0);
            if (rc != 0)
            {
                throw new BrameroException("getCardSN error");
            }
            else
            {
                return Encoding.ASCII.GetString(cardSN, 0, 12);
            }
        }

        private void getHCACardDatesByRS232Reader()
        {
            byte[] cardInfo = new byte[21];
            // The 21 bytes hold three seven-character dates back to back. The PC/SC path reads the
            // same three fields starting one byte later.
            int rc = BrameroHCAHelper.HCA_GNFuncCall(BrameroHCAHelper.HCA_F_GetCardInfo, null, ref cardInfo[0], 0, 21, 0, 0, 0);
            if (rc != 0)
            {
                throw new BrameroException("getCardInfo error");
            }
            // Offsets 0, 7 and 14 each take seven bytes, so bytes 0–6 hold the issue date, 7–13
            // the begin date and 14–20 the end date.
            Bramero_HCA_IssueDate = System.Text.ASCIIEncoding.ASCII.GetString(cardInfo, 0, 7);
            Bramero_HCA_BeginDate = System.Text.ASCIIEncoding.ASCII.GetString(cardInfo, 7, 7);
            Bramero_HCA_EndDate = System.Text.ASCIIEncoding.ASCII.GetString(cardInfo, 14, 7);
        }

        /// <summary>
        /// HCA1 hospital layout in byBasicData: ID 0–9, name 10–69, sequence 70–71, type1 72–73,
        /// type2 74–75, address 76–164, telephone 165–188, owner 189–248.
        /// </summary>
        private string getHCA1HospitalIDByRS232Reader()
        {
            Array.Copy(byBasicData, pbBuffer, 10);
            // The zero lands just past the decoded count, so it does not end the string. Each
            // decoded string keeps any padding bytes from the card.
            pbBuffer[10] = 0;
            return System.Text.ASCIIEncoding.ASCII.GetString(pbBuffer, 0, 10);
        }

        private string getHCA1HospitalNameByRS232Reader()
        {
            Array.Copy(byBasicData, 10, pbBuffer, 0, 60);
            pbBuffer[60] = 0;
            // Names, addresses and owners are decoded as BIG5; IDs, codes and telephone numbers
            // are decoded as ASCII.
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 60);
        }

        private string getHCA1HospitalSeqNumByRS232Reader()
        {
            Array.Copy(byBasicData, 70, pbBuffer, 0, 2);
            pbBuffer[2] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 2);
        }

        private string getHCA1HospitalType1ByRS232Reader()
        {
            Array.Copy(byBasicData, 72, pbBuffer, 0, 2);
            pbBuffer[2] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 2);
        }

        private string getHCA1HospitalType2ByRS232Reader()
        {
            Array.Copy(byBasicData, 74, pbBuffer, 0, 2);
            pbBuffer[2] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 2);
        }

        private string getHCA1HospitalAddressByRS232Reader()
        {
            Array.Copy(byBasicData, 76, pbBuffer, 0, 89);
            // No zero is written here; the exact byte count passed to GetString bounds the decoded
            // text.
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 89);
        }

        private string getHCA1HospitalTelByRS232Reader()
        {
            Array.Copy(byBasicData, 165, pbBuffer, 0, 24);
            pbBuffer[24] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 24);
        }

        private string getHCA1HospitalOwnerByRS232Reader()
        {
            Array.Copy(byBasicData, 189, pbBuffer, 0, 60);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 60);
        }

        /// <summary>
        /// HCA2 hospital layout: ID 0–9, name 10–109, sequence 110–111, type1 112–113, type2
        /// 114–115, address 116–204, telephone 205–228, owner 229–288.
        /// </summary>
        private string getHCA2HospitalIDByRS232Reader()
        {
            // The shared pbBuffer is replaced here with an 11-byte array: the 10 ID characters,
            // which are decoded, and the zero. The getters after this one depend on the sizes left
            // by the one before, so they have to be called in the order shown in
            // SaveHCA2HospitalDataByRS232Reader.
            pbBuffer = new byte[11];
            Array.Copy(byBasicData, pbBuffer, 10);
            pbBuffer[10] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 10);
        }

        private string getHCA2HospitalNameByRS232Reader()
        {
            // At 101 bytes this buffer holds the 100 name bytes plus a zero. It also holds every
            // later write in this path, the largest being 89 address bytes plus the zero at index
            // 89.
            pbBuffer = new byte[101];
            Array.Copy(byBasicData, 10, pbBuffer, 0, 100);
            pbBuffer[100] = 0;
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 100);
        }

        private string getHCA2HospitalSeqNumByRS232Reader()
        {
            Array.Copy(byBasicData, 110, pbBuffer, 0, 2);
            pbBuffer[2] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 2);
        }

        private string getHCA2HospitalType1ByRS232Reader()
        {
            Array.Copy(byBasicData, 112, pbBuffer, 0, 2);
            pbBuffer[2] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 2);
        }

        private string getHCA2HospitalType2ByRS232Reader()
        {
            Array.Copy(byBasicData, 114, pbBuffer, 0, 2);
            pbBuffer[2] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 2);
        }

        private string getHCA2HospitalAddressByRS232Reader()
        {
            Array.Copy(byBasicData, 116, pbBuffer, 0, 89);
            pbBuffer[89] = 0;
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 89);
        }

        private string getHCA2HospitalTelByRS232Reader()
        {
            Array.Copy(byBasicData, 205, pbBuffer, 0, 24);
            pbBuffer[24] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 24);
        }

        private string getHCA2HospitalOwnerByRS232Reader()
        {
            Array.Copy(byBasicData, 229, pbBuffer, 0, 60);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 60);
        }

        /// <summary>
        /// Each getter reads its own slice of byBasicData, so this relies on
        /// getHCABasicDataByRS232Reader having filled it in the same read.
        /// </summary>
        private void SaveHCA1HospitalDataByRS232Reader()
        {
            Bramero_HCA_HospitalID = getHCA1HospitalIDByRS232Reader();
            Bramero_HCA_HospitalName = getHCA1HospitalNameByRS232Reader();
            Bramero_HCA_HospitalCardSequenceNumber = getHCA1HospitalSeqNumByRS232Reader();
            Bramero_HCA_HospitalType1 = getHCA1HospitalType1ByRS232Reader();
            Bramero_HCA_HospitalType2 = getHCA1HospitalType2ByRS232Reader();
            Bramero_HCA_HospitalAddress = getHCA1HospitalAddressByRS232Reader();
            Bramero_HCA_HospitalTel = getHCA1HospitalTelByRS232Reader();
            Bramero_HCA_HospitalOwner = getHCA1HospitalOwnerByRS232Reader();
        }

        private void SaveHCA2HospitalDataByRS232Reader()
        {
            Bramero_HCA_HospitalID = getHCA2HospitalIDByRS232Reader();
            Bramero_HCA_HospitalName = getHCA2HospitalNameByRS232Reader();
            Bramero_HCA_HospitalCardSequenceNumber = getHCA2HospitalSeqNumByRS232Reader();
            Bramero_HCA_HospitalType1 = getHCA2HospitalType1ByRS232Reader();
            Bramero_HCA_HospitalType2 = getHCA2HospitalType2ByRS232Reader();
            Bramero_HCA_HospitalAddress = getHCA2HospitalAddressByRS232Reader();
            Bramero_HCA_HospitalTel = getHCA2HospitalTelByRS232Reader();
            Bramero_HCA_HospitalOwner = getHCA2HospitalOwnerByRS232Reader();
        }

        /// <summary>
        /// HCA1 person layout: Chinese name 0–11 (BIG5), English name 12–41, sex 42, birthday
        /// 43–49, ID 50–60, type 61.
        /// </summary>
        private string getHCA1PersonCHTNameByRS232Reader()
        {
            Array.Copy(byBasicData, pbBuffer, 12);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 12);
        }

        private string getHCA1PersonENGNameByRS232Reader()
        {
            Array.Copy(byBasicData, 12, pbBuffer, 0, 30);
            pbBuffer[30] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 30);
        }

        private string getHCA1PersonSEXByRS232Reader()
        {
            // Sex and person type are single bytes, so they are copied directly rather than with
            // Array.Copy.
            pbBuffer[0] = byBasicData[42];
            pbBuffer[1] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 1);
        }

        private string getHCA1PersonBirthdayByRS232Reader()
        {
            Array.Copy(byBasicData, 43, pbBuffer, 0, 7);
            pbBuffer[7] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 7);
        }

        private string getHCA1PersonIDByRS232Reader()
        {
            Array.Copy(byBasicData, 50, pbBuffer, 0, 11);
            pbBuffer[11] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 11);
        }

        private string getHCA1PersonTypeByRS232Reader()
        {
            pbBuffer[0] = byBasicData[61];
            pbBuffer[1] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 1);
        }

        /// <summary>
        /// HCA2 person layout: Chinese name 0–39 (BIG5), English name 40–139, sex 140, birthday
        /// 141–147, ID 148–157, type 158.
        /// </summary>
        private string getHCA2PersonCHTNameByRS232Reader()
        {
            Array.Copy(byBasicData, pbBuffer, 40);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer, 0, 40);
        }

        private string getHCA2PersonENGNameByRS232Reader()
        {
            Array.Copy(byBasicData, 40, pbBuffer, 0, 100);
            pbBuffer[100] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 100);
        }

        private string getHCA2PersonSEXByRS232Reader()
        {
            pbBuffer[0] = byBasicData[140];
            pbBuffer[1] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 1);
        }

        private string getHCA2PersonBirthdayByRS232Reader()
        {
            Array.Copy(byBasicData, 141, pbBuffer, 0, 7);
            pbBuffer[7] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 7);
        }

        private string getHCA2PersonIDByRS232Reader()
        {
            Array.Copy(byBasicData, 148, pbBuffer, 0, 10);
            pbBuffer[10] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 10);
        }

        private string getHCA2PersonTypeByRS232Reader()
        {
            pbBuffer[0] = byBasicData[158];
            pbBuffer[1] = 0;
            return Encoding.ASCII.GetString(pbBuffer, 0, 1);
        }

        /// <summary>
        /// Writes only the person fields; the hospital fields keep whatever they held before.
        /// </summary>
        private void SaveHCA1PersonDataByRS232Reader()
        {
            Bramero_HCA_PersonCHTName = getHCA1PersonCHTNameByRS232Reader();
            Bramero_HCA_PersonENGName = getHCA1PersonENGNameByRS232Reader();
            Bramero_HCA_PersonSEX = getHCA1PersonSEXByRS232Reader();
            Bramero_HCA_PersonBirthday = getHCA1PersonBirthdayByRS232Reader();
            Bramero_HCA_PersonID = getHCA1PersonIDByRS232Reader();
            Bramero_HCA_PersonType = getHCA1PersonTypeByRS232Reader();
        }

        private void SaveHCA2PersonDataByRS232Reader()
        {
            Bramero_HCA_PersonCHTName = getHCA2PersonCHTNameByRS232Reader();
            Bramero_HCA_PersonENGName = getHCA2PersonENGNameByRS232Reader();
            Bramero_HCA_PersonSEX = getHCA2PersonSEXByRS232Reader();
            Bramero_HCA_PersonBirthday = getHCA2PersonBirthdayByRS232Reader();
            Bramero_HCA_PersonID = getHCA2PersonIDByRS232Reader();
            Bramero_HCA_PersonType = getHCA2PersonTypeByRS232Reader();
        }


        #endregion

        #region PCSCReader

        /// <summary>
        /// Same sequence as the RS232 path, but through the PC/SC module library.
        /// </summary>
        internal void SaveHCACardInfoByPCSCReader()
        {
            // Set only after InitModule succeeds, so CloseModule in the finally block runs only
            // against a handle that was opened.
            Boolean isCardInit = false;

            try
            {
                InitHCACardByPCSCReader();
                isCardInit = true;

                //Save BasicData
                getHCABasicDataByPCSCReader();

                //CardType
                Bramero_HCA_CardType = getHCACardTypeByPCSCReader();

                //Ketsize, 為判定卡種及末來加解密功能使用
                Bramero_HCA_KeySize = getHCACardKeySizeByPCSCReader();

                //經過keysize判別為卡種Version
                Bramero_HCA_CardVersion = getHCACardVersionByPCSCReader(Bramero_HCA_KeySize);

                // As on the serial path, version codes 2 and 3 share the HCA2 layouts, and an
                // unmatched type or version fills no name fields.
                switch (Bramero_HCA_CardType)
                {
                    case BrameroHCAHelper._HCA_CARD_TYPE_HOSPITAL:
                        switch (Bramero_HCA_CardVersion)
                        {
                            case BrameroHCAHelper._HCA1_CARD_VERSION_1024:
                                SaveHCA1HospitalDataByPCSCReader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_1024:
                                SaveHCA2HospitalDataByPCSCReader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_2048:
                                SaveHCA2HospitalDataByPCSCReader();
                                break;
                        }
                        break;
                    case BrameroHCAHelper._HCA_CARD_TYPE_PERSON:
                        switch (Bramero_HCA_CardVersion)
                        {
                            case BrameroHCAHelper._HCA1_CARD_VERSION_1024:
                                SaveHCA1PersonDataByPCSCReader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_1024:
                                SaveHCA2PersonDataByPCSCReader();
                                break;
                            case BrameroHCAHelper._HCA2_CARD_VERSION_2048:
                                SaveHCA2PersonDataByPCSCReader();
                                break;
                        }
                        break;
                }
                // Serial number and dates are read for every card type, through the same module
                // handle.
                Bramero_HCA_CardSN = getHCACardSerialNumberByPCSCReader();
                getHCACardDatesByPCSCReader();
            }
            finally
            {
                if (isCardInit)
                {
                    FinalHCACardByPCSC();
                }
            }

        }

        private void InitHCACardByPCSCReader()
        {
            // The module handle is written into hICModule, which every later PC/SC call in this
            // read uses until FinalHCACardByPCSC runs.
            UInt32 rc = InitModule("HCAPKCS11", IntPtr.Zero, ref hICModule);
            if (rc != 0)
            {
                throw new BrameroException("Initial HCA error, " + rc);
            }

        }

        private void FinalHCACardByPCSC()
        {
            UInt32 rc = CloseModule(hICModule);
            if (rc == 0)
            {
                // The handle is cleared only when CloseModule reports success. On failure it keeps
                // its value and the exception replaces any exception already propagating.
                hICModule = 0x0000;
            }
            else
            {
                throw new BrameroException("final HCA error, " + rc);
            }
        }

        private void getHCABasicDataByPCSCReader()
        {
            // cbBasicData is passed by ref and the library sets it to the length read, so each
            // read starts again from the buffer's whole length.
            cbBasicData = (uint)pbBasicData.Length;
            UInt32 rc = GetHCABasicData(hICModule, ref pbBasicData[0], ref cbBasicData);

            if (rc != 0)
            {
                throw new BrameroException("Get HCA BasicData error, " + rc);
            }
        }

        private int getHCACardTypeByPCSCReader()
        {
            Int16 cardType = 0;
            UInt32 rc = GetHCACardType(hICModule, ref cardType);
            if (rc == 0)
            {
                // The Int16 from the library is widened to int and compared with the type codes 0
                // and 1.
                return cardType;
            }
            else
            {
                throw new BrameroException("Get HCA CardType error, " + rc);
            }
        }

        private int getHCACardKeySizeByPCSCReader()
        {
            Int16 keySize = 0;
            UInt32 rc = GetHCAKeyLength(hICModule, ref keySize);

            if (rc == 0)
            {
                return keySize;
            }
            else
            {
                throw new BrameroException("Get HCA KeySize error, " + rc);
            }
        }



        private int getHCACardVersionByPCSCReader(int keySize)
        {
            Int16 version = 0;
            // The mapping uses only the version value. If the library leaves it at 0, the last
            // branch throws "unknown HCA Card". Pairs map as on the serial path, for example
            // version 1 with key 128 gives 1.
            UInt32 rc = GetHCACardVersion(hICModule, ref version);
            if (version == 2)
            {
                if (keySize == 256)
                {
                    return BrameroHCAHelper._HCA2_CARD_VERSION_2048;
                }
                else if (keySize == 128)
                {
                    return BrameroHCAHelper._HCA2_CARD_VERSION_1024;
                }
                else
                {
                    throw new BrameroException("unknown HCA Card");
                }
            }
            else if (version == 1)
            {
                if (keySize == 128)
                {
                    return BrameroHCAHelper._HCA1_CARD_VERSION_1024;
                }
                else
                {
                    throw new BrameroException("unknown HCA Card");
                }
            }
            else
            {
                throw new BrameroException("unknown HCA Card");
            }

        }

        private string getHCACardSerialNumberByPCSCReader()
        {
            // Only the cbCardSN bytes the library reports are decoded.
            byte[] cardSN = new byte[20];
            // The length goes in as the 20-byte capacity and comes back as the length the library
            // reports.
            int cbCardSN = 20;
            UInt32 rc = GetHCACardSN(hICModule, ref cardSN[0], ref cbCardSN);

            if (rc == 0)
            {
                // Example: if the library reports 12, exactly cardSN[0..11] is decoded and the
                // rest of the array is ignored.
                return Encoding.ASCII.GetString(cardSN, 0, cbCardSN);
            }
            else
            {
                throw new BrameroException("Get HCA SerialNumber error, " + rc);
            }
        }

        private void getHCACardDatesByPCSCReader()
        {
            byte[] byCardInfo = new byte[50];
            // The reported length is not used afterwards; the dates are always taken from fixed
            // offsets in the 50-byte buffer.
            int lenCardInfo = 50;
            UInt32 rc = GetHCACardInfo(hICModule, ref byCardInfo[0], ref lenCardInfo);

            if (rc != 0)
            {
                throw new BrameroException("Get HCA SerialNumber error, " + rc);
            }

            //byCardInfo[1~7]發行日期, [8~14]開始啟用日, [15~21]停用日.
            Bramero_HCA_IssueDate = Encoding.ASCII.GetString(byCardInfo, 1, 7);
            // Offsets here are 1, 8 and 15, one byte later than the serial path's 0, 7 and 14.
            // Each field is still seven bytes.
            Bramero_HCA_BeginDate = Encoding.ASCII.GetString(byCardInfo, 8, 7);
            Bramero_HCA_EndDate = Encoding.ASCII.GetString(byCardInfo, 15, 7);
        }

        /// <summary>
        /// Reads only the serial number, opening and closing the module around it; no other field
        /// is touched. InitModule runs outside the try block, so a failed open skips CloseModule.
        /// </summary>
        internal string AtxGetHCACardSNByPCSCReader()
        {
            InitHCACardByPCSCReader();
            try
            {
                return getHCACardSerialNumberByPCSCReader();
            }
            finally
            {
                FinalHCACardByPCSC();
            }
        }

        /// <summary>
        /// Each PC/SC getter allocates a buffer of exactly the field length, so GetString with no
        /// count decodes the whole slice. Unlike the serial getters, the call order does not
        /// matter. Offsets match the serial HCA1 hospital layout.
        /// </summary>
        private string getHCA1HospitalIDByPCSCReader()
        {
            pbBuffer2 = new byte[10];
            Array.Copy(pbBasicData, pbBuffer2, 10);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1HospitalNameByPCSCReader()
        {
            pbBuffer2 = new byte[60];
            Array.Copy(pbBasicData, 10, pbBuffer2, 0, 60);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 60);
        }

        private string getHCA1HospitalSeqNumByPCSCReader()
        {
            pbBuffer2 = new byte[2];
            Array.Copy(pbBasicData, 70, pbBuffer2, 0, 2);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1HospitalType1ByPCSCReader()
        {
            pbBuffer2 = new byte[2];
            Array.Copy(pbBasicData, 72, pbBuffer2, 0, 2);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1HospitalType2ByPCSCReader()
        {
            pbBuffer2 = new byte[2];
            Array.Copy(pbBasicData, 74, pbBuffer2, 0, 2);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1HospitalAddressByPCSCReader()
        {
            pbBuffer2 = new byte[89];
            Array.Copy(pbBasicData, 76, pbBuffer2, 0, 89);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 89);
        }

        private string getHCA1HospitalTelByPCSCReader()
        {
            pbBuffer2 = new byte[24];
            Array.Copy(pbBasicData, 165, pbBuffer2, 0, 24);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1HospitalOwnerByPCSCReader()
        {
            pbBuffer2 = new byte[60];
            Array.Copy(pbBasicData, 189, pbBuffer2, 0, 60);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 60);
        }

        /// <summary>
        /// Offsets match the serial HCA2 hospital layout: ID 0–9 through owner 229–288.
        /// </summary>
        private string getHCA2HospitalIDByPCSCReader()
        {
            pbBuffer2 = new byte[10];
            Array.Copy(pbBasicData, pbBuffer2, 10);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2HospitalNameByPCSCReader()
        {
            pbBuffer2 = new byte[100];
            Array.Copy(pbBasicData, 10, pbBuffer2, 0, 100);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 100);
        }

        private string getHCA2HospitalSeqNumByPCSCReader()
        {
            pbBuffer2 = new byte[2];
            Array.Copy(pbBasicData, 110, pbBuffer2, 0, 2);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2HospitalType1ByPCSCReader()
        {
            pbBuffer2 = new byte[2];
            Array.Copy(pbBasicData, 112, pbBuffer2, 0, 2);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2HospitalType2ByPCSCReader()
        {
            pbBuffer2 = new byte[2];
            Array.Copy(pbBasicData, 114, pbBuffer2, 0, 2);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2HospitalAddressByPCSCReader()
        {
            pbBuffer2 = new byte[89];
            Array.Copy(pbBasicData, 116, pbBuffer2, 0, 89);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 89);
        }

        private string getHCA2HospitalTelByPCSCReader()
        {
            pbBuffer2 = new byte[24];
            Array.Copy(pbBasicData, 205, pbBuffer2, 0, 24);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2HospitalOwnerByPCSCReader()
        {
            pbBuffer2 = new byte[60];
            Array.Copy(pbBasicData, 229, pbBuffer2, 0, 60);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 60);
        }

        /// <summary>
        /// Writes only the hospital fields from pbBasicData, which getHCABasicDataByPCSCReader must
        /// have filled in the same read.
        /// </summary>
        private void SaveHCA1HospitalDataByPCSCReader()
        {
            Bramero_HCA_HospitalID = getHCA1HospitalIDByPCSCReader();
            Bramero_HCA_HospitalName = getHCA1HospitalNameByPCSCReader();
            Bramero_HCA_HospitalCardSequenceNumber = getHCA1HospitalSeqNumByPCSCReader();
            Bramero_HCA_HospitalType1 = getHCA1HospitalType1ByPCSCReader();
            Bramero_HCA_HospitalType2 = getHCA1HospitalType2ByPCSCReader();
            Bramero_HCA_HospitalAddress = getHCA1HospitalAddressByPCSCReader();
            Bramero_HCA_HospitalTel = getHCA1HospitalTelByPCSCReader();
            Bramero_HCA_HospitalOwner = getHCA1HospitalOwnerByPCSCReader();
        }

        private void SaveHCA2HospitalDataByPCSCReader()
        {
            Bramero_HCA_HospitalID = getHCA2HospitalIDByPCSCReader();
            Bramero_HCA_HospitalName = getHCA2HospitalNameByPCSCReader();
            Bramero_HCA_HospitalCardSequenceNumber = getHCA2HospitalSeqNumByPCSCReader();
            Bramero_HCA_HospitalType1 = getHCA2HospitalType1ByPCSCReader();
            Bramero_HCA_HospitalType2 = getHCA2HospitalType2ByPCSCReader();
            Bramero_HCA_HospitalAddress = getHCA2HospitalAddressByPCSCReader();
            Bramero_HCA_HospitalTel = getHCA2HospitalTelByPCSCReader();
            Bramero_HCA_HospitalOwner = getHCA2HospitalOwnerByPCSCReader();
        }

        /// <summary>
        /// Offsets match the serial HCA1 person layout: Chinese name 0–11 through type 61.
        /// </summary>
        private string getHCA1PersonCHTNameByPCSCReader()
        {
            pbBuffer2 = new byte[12];
            Array.Copy(pbBasicData, pbBuffer2, 12);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 12);
        }

        private string getHCA1PersonENGNameByPCSCReader()
        {
            pbBuffer2 = new byte[30];
            Array.Copy(pbBasicData, 12, pbBuffer2, 0, 30);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1PersonSEXByPCSCReader()
        {
            // A one-byte buffer, so the decoded string is always exactly one character.
            pbBuffer2 = new byte[1];
            pbBuffer2[0] = pbBasicData[42];
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1PersonBirthdayByPCSCReader()
        {
            pbBuffer2 = new byte[7];
            Array.Copy(pbBasicData, 43, pbBuffer2, 0, 7);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1PersonIDByPCSCReader()
        {
            pbBuffer2 = new byte[11];
            Array.Copy(pbBasicData, 50, pbBuffer2, 0, 11);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA1PersonTypeByPCSCReader()
        {
            pbBuffer2 = new byte[1];
            pbBuffer2[0] = pbBasicData[61];
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        /// <summary>
        /// Offsets match the serial HCA2 person layout: Chinese name 0–39 through type 158.
        /// </summary>
        private string getHCA2PersonCHTNameByPCSCReader()
        {
            pbBuffer2 = new byte[40];
            Array.Copy(pbBasicData, pbBuffer2, 40);
            return Encoding.GetEncoding("BIG5").GetString(pbBuffer2, 0, 40);
        }

        private string getHCA2PersonENGNameByPCSCReader()
        {
            pbBuffer2 = new byte[100];
            Array.Copy(pbBasicData, 40, pbBuffer2, 0, 100);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2PersonSEXByPCSCReader()
        {
            pbBuffer2 = new byte[1];
            pbBuffer2[0] = pbBasicData[140];
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2PersonBirthdayByPCSCReader()
        {
            pbBuffer2 = new byte[7];
            Array.Copy(pbBasicData, 141, pbBuffer2, 0, 7);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2PersonIDByPCSCReader()
        {
            pbBuffer2 = new byte[10];
            Array.Copy(pbBasicData, 148, pbBuffer2, 0, 10);
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private string getHCA2PersonTypeByPCSCReader()
        {
            pbBuffer2 = new byte[1];
            pbBuffer2[0] = pbBasicData[158];
            return Encoding.ASCII.GetString(pbBuffer2);
        }

        private void SaveHCA1PersonDataByPCSCReader()
        {
            Bramero_HCA_PersonCHTName = getHCA1PersonCHTNameByPCSCReader();
            Bramero_HCA_PersonENGName = getHCA1PersonENGNameByPCSCReader();
            Bramero_HCA_PersonSEX = getHCA1PersonSEXByPCSCReader();
            Bramero_HCA_PersonBirthday = getHCA1PersonBirthdayByPCSCReader();
            Bramero_HCA_PersonID = getHCA1PersonIDByPCSCReader();
            Bramero_HCA_PersonType = getHCA1PersonTypeByPCSCReader();
        }

        /// <summary>
        /// Used for both version codes 2 and 3, because key size does not change the field layout.
        /// </summary>
        private void SaveHCA2PersonDataByPCSCReader()
        {
            Bramero_HCA_PersonCHTName = getHCA2PersonCHTNameByPCSCReader();
            Bramero_HCA_PersonENGName = getHCA2PersonENGNameByPCSCReader();
            Bramero_HCA_PersonSEX = getHCA2PersonSEXByPCSCReader();
            Bramero_HCA_PersonBirthday = getHCA2PersonBirthdayByPCSCReader();
            Bramero_HCA_PersonID = getHCA2PersonIDByPCSCReader();
            Bramero_HCA_PersonType = getHCA2PersonTypeByPCSCReader();
        }

        #endregion

    }
}
