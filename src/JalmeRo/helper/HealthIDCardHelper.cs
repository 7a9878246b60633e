using System;
using System.Collections.Generic;
using System.Security;
using System.Text;

namespace JalmeRo.helper
{
    /// <summary>
    /// Reads a single record from a health ID card into the string fields below; callers read the
    /// fields only after ReadHealthIDCardInfo returns without throwing.
    /// </summary>
    [SecuritySafeCritical]
    class HealthIDCardHelper
    {
        #region imports
        /// <summary>     
        /// SCardEstablishContext establishes the resource manager context (the scope) < see cref="hContext"/> within which database operation are to be performed.
        /// </summary>
        /// <param name="dwScope">Scope of the resource manager context</param>
        /// <param name="notUsed1">NULL (not used)</param>
        /// <param name="notUsed2">NULL (not used)</param>
        /// <param name="phContext">Returns a handle to the established resource manager context</param>
        /// <returns>Returns SCARD_S_SUCCESS or error</returns>
        [System.Runtime.InteropServices.DllImport("WinScard.dll")]
        private static extern Int32 SCardEstablishContext(UInt32 dwScope, IntPtr notUsed1, IntPtr notUsed2, out IntPtr phContext);

        /// <summary>     
        /// SCardListReaders provides the list of readers within a set of named readers.
        /// It does not returns until either a list of readers is available or the resource manager is determined to be hung
        /// </summary>
        /// <param name="hContext">Handle that identifies resource manager context for operation</param>
        /// <param name="mszGroups">Names of reader groups defined to the system, as a multiple-string (a list of names)</param>
        /// <param name="mszReaders">Names of card readers (a list of names)</param>
        /// <param name="pcchReaders">Length of list of reader names(in bytes or ANSI characters)</param>
        /// <returns>Returns SCARD_S_SUCCESS or error</returns>
        [System.Runtime.InteropServices.DllImport("WinScard.dll", EntryPoint = "SCardListReadersA", CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private static extern Int32 SCardListReaders(IntPtr hContext, byte[] mszGroups, byte[] mszReaders, ref UInt32 pcchReaders);

        /// <summary>     
        /// SCardConnect establishes a connection (using a specific resource manager context) between the calling application and a smart card contained by a specific reader. 
        /// If no card exists in the specified reader, an error is returned
        /// </summary>
        /// <param name="hContext">Handle that identifies resource manager context for operation</param>
        /// <param name="cReaderName">Name of reader containing target smart card</param>
        /// <param name="dwShareMode">Share mode (this application must currently own all SCARD_SHARE_EXCLUSIVE)</param>
        /// <param name="dwPrefProtocol">Preferred protocols</param>
        /// <param name="phCard">Returns a Handle that identifies the connection to the smart card in the designated reader</param>
        /// <param name="ActiveProtocol">Returns an indication of the protocol now in use</param>
        /// <returns>Returns SCARD_S_SUCCESS or error</returns>
        [System.Runtime.InteropServices.DllImport("WinScard.dll")]
        private static extern Int32 SCardConnect(IntPtr hContext, string cReaderName, UInt32 dwShareMode, UInt32 dwPrefProtocol, ref IntPtr phCard, ref IntPtr ActiveProtocol);

        /// <summary>
        /// SCardDisconnect terminates a connection (opened by using the Channel.SCardConnect requestion) between the calling application and a smart card
        /// </summary>
        /// <param name="hCard">Handle to connection to smart card, supplied by SCardConnect</param>
        /// <param name="Disposition">Action to take on the card in the connected reader on close</param>
        /// <returns>Returns SCARD_S_SUCCESS or error</returns>
        [System.Runtime.InteropServices.DllImport("WinScard.dll")]
        private static extern Int32 SCardDisconnect(IntPtr hCard, int Disposition);


        /// <summary>
        /// SCardTransmit sends a service request to the smart card and expects to receive data back from the card SCARD_PCI_T0, SCARD_PCI_T1, or SCARD_IORECVPCI structures
        /// </summary>
        /// <param name="hCard">Reference value, returned from the SCardConnect</param>
        /// <param name="pioSendRequest">Protocol Control Information (PCI) for the sent APDU. </param>
        /// <param name="SendBuff">Command APDU sent to the card</param>
        /// <param name="SendBuffLen">Length, in bytes, of the command APDU.</param>
        /// <param name="pioRecvRequest">Protocol Control Information (PCI) for the response APDU, a buffer of types</param>
        /// <param name="RecvBuff">Response APDU received from the card</param>
        /// <param name="RecvBuffLen">Length, in bytes, of the RecvBuff buffer in and the received response APDU out.</param>
        /// <returns>Returns SCARD_S_SUCCESS or error</returns>
        [System.Runtime.InteropServices.DllImport("winscard.dll")]
        public static extern int SCardTransmit(
            IntPtr hCard,
            ref SCARD_IO_REQUEST pioSendRequest,
            ref byte SendBuff,
            uint SendBuffLen,
            ref SCARD_IO_REQUEST pioRecvRequest,
            out byte RecvBuff,
            ref uint RecvBuffLen);
        #endregion

        /// <summary>
        /// Passed to SCardTransmit by reference for both send and receive PCI; field order and uint
        /// widths must match the native layout.
        /// </summary>
        public struct SCARD_IO_REQUEST
        {
            public uint dwProtocol;
            /// <summary>
            /// Set to 8 below, the byte size of this two-uint struct.
            /// </summary>
            public uint cbPciLength;
        }

        #region variable
        /// <summary>
        /// Each field stays empty until a read succeeds, and keeps its previous value if a later
        /// read throws.
        /// </summary>
        internal string Bramero_HealthID_CardInfoSN = "";
        internal string Bramero_HealthID_CardInfoName = "";
        internal string Bramero_HealthID_CardInfoPersonID = "";
        internal string Bramero_HealthID_CardInfoBirthday = "";
        internal string Bramero_HealthID_CardInfoSEX = "";
        internal string Bramero_HealthID_CardInfoIssueDate = "";

        #endregion

        #region method

        /// <summary>
        /// Connects to readers in list order and stops at the first card that answers both APDUs;
        /// throws if no context, no reader list, a transmit failure, or no reader yields a card.
        /// </summary>
        internal void ReadHealthIDCardInfo()
        {
            int returnCode = 0;
            IntPtr phContext = new IntPtr();

            // Scope 2 is passed as the resource manager scope; a non-zero result skips everything
            // and throws with the raw code.
            returnCode = SCardEstablishContext(2, new IntPtr(), new IntPtr(), out phContext);
            if (returnCode == 0)
            {
                UInt32 pcchReaders = 0;

                // the arguments can be null for getting size 
                returnCode = SCardListReaders(phContext, null, null, ref pcchReaders);
                // assign the right size 
                byte[] mszreaders = new byte[pcchReaders];
                // get the readers information 
                returnCode = SCardListReaders(phContext, null, mszreaders, ref pcchReaders);
                // Only the second, sized call's result is checked; the size query result is
                // overwritten unchecked.
                if (returnCode == 0)
                {
                    // Convert the readers from a byte array to a string list
                    List<string> mszReaderList = new List<string>();

                    // The reader list is a multi-string: names separated by NUL and ended by an
                    // extra NUL, for example "A\0B\0\0" gives A and B.
                    System.Text.ASCIIEncoding ascEncoding = new System.Text.ASCIIEncoding();
                    string readers = ascEncoding.GetString(mszreaders);
                    int length = (int)pcchReaders;
                    int start = -1;
                    char cTerminator = '\0'; //null value
                    string aStr;
                    // With pcchReaders of 0 the loop is skipped, the list stays empty and the
                    // method ends in the no-slot exception.
                    if (length > 0)
                    {
                        // Stops when the remaining text begins with the final NUL; length tracks
                        // the characters left so each Substring stays in range.
                        while (readers[0] != cTerminator)
                        {
                            start = readers.IndexOf(cTerminator);
                            aStr = readers.Substring(0, start);
                            mszReaderList.Add(aStr);
                            // Subtracting the name plus its NUL: for "A\0B\0\0" (length 5) the
                            // first pass leaves 3 characters, "B\0\0".
                            length = length - (aStr.Length + 1);
                            readers = readers.Substring(start + 1, length);
                        }
                    }

                    IntPtr phCard = new IntPtr();
                    IntPtr ActiveProtocol = new IntPtr();
                    int errorCode = 0;
                    // Becomes true only after the data APDU succeeds; it decides whether the
                    // no-slot exception is thrown at the end.
                    Boolean InitStatus = false;

                    SCARD_IO_REQUEST ioRequest;
                    byte[] recvBuff;
                    uint recvBuffLen;
                    byte[] sendbuff;
                    foreach (string readerName in mszReaderList)
                    {
                        // A reader with no card makes SCardConnect fail without throwing, so the
                        // loop moves to the next reader.
                        try
                        {
                            //0x00000002 SCARD_SHARE_SHARED  	This application will allow others to share the reader. For example, this program uses SCardConnect to open a channel to a card reader that another application is already using. 
                            //0x00000003 SCARD_PROTOCOL_T0 | SCARD_PROTOCOL_T1 	Either protocol is acceptable.
                            //The hCard and dwActiveProtocol identify the designated card in the designated reader.
                            errorCode = SCardConnect(phContext, readerName, 2, 3, ref phCard, ref ActiveProtocol);
                            //return 0 is no error.
                            if (errorCode == 0)
                            {
                                //SCardConnect ok.
                                ioRequest = new SCARD_IO_REQUEST();
                                // The request always declares T1 regardless of the protocol
                                // SCardConnect returned in ActiveProtocol.
                                ioRequest.dwProtocol = 0x0002; //SCARD_PROTOCOL_T1
                                ioRequest.cbPciLength = 8;
                                recvBuff = null;
                                // Two bytes is room for the status word of the select response.
                                recvBuff = new byte[2];
                                recvBuffLen = (uint)(recvBuff.Length);
                                // apdu to select card.
                                sendbuff = null;
                                sendbuff = new byte[] { 0x00, 0xA4, 0x04, 0x00, 0x10, 0xD1, 0x58, //AID RID
                                        0x00, 0x00, 0x01, 0x00, 0x00, 0x00, 0x00, //AID PIX
                                        0x00, 0x00, 0x00, 0x00, 0x11, 0x00 }; //KRCID
                                // A card that does not answer with status 90 00 is no health card,
                                // so the next reader is tried.
                                errorCode = SCardTransmit(phCard, ref ioRequest, ref sendbuff[0], (uint)sendbuff.Length, ref ioRequest, out recvBuff[0], ref recvBuffLen);
                                if (errorCode == 0 && (recvBuff[recvBuffLen - 2] != 0x90 || recvBuff[recvBuffLen - 1] != 0x00))
                                    continue;
                                if (errorCode == 0)
                                {
                                    recvBuff = null;
                                    // 59 bytes of response; the parsing below reads offsets 0 to
                                    // 56.
                                    recvBuff = new byte[59];
                                    recvBuffLen = (uint)(recvBuff.Length);
                                    sendbuff = null;
                                    sendbuff = new byte[] { 0x00, 0xca, 0x11, 0x00, 0x02, 0x00, 0x00 };
                                    errorCode = SCardTransmit(phCard, ref ioRequest, ref sendbuff[0], (uint)sendbuff.Length, ref ioRequest, out recvBuff[0], ref recvBuffLen);
                                    if (errorCode == 0 && (recvBuff[recvBuffLen - 2] != 0x90 || recvBuff[recvBuffLen - 1] != 0x00))
                                        continue;
                                    if (errorCode == 0)
                                    {
                                        // Fixed layout: SN 0-11, name 12-31, person ID 32-41,
                                        // birthday 42-48, sex 49, issue date 50-56; the name is
                                        // Big5, the rest ASCII digits and letters.
                                        Bramero_HealthID_CardInfoSN = System.Text.Encoding.Default.GetString(recvBuff, 0, 12);
                                        Bramero_HealthID_CardInfoName = System.Text.Encoding.GetEncoding("BIG5").GetString(recvBuff, 12, 20);
                                        Bramero_HealthID_CardInfoPersonID = System.Text.Encoding.Default.GetString(recvBuff, 32, 10);
                                        // Birthday is built as 3+2+2 characters joined with
                                        // slashes, e.g. bytes "0650312" give "065/03/12".
                                        Bramero_HealthID_CardInfoBirthday = System.Text.Encoding.Default.GetString(recvBuff, 42, 3) + "/" +
                                                             System.Text.Encoding.Default.GetString(recvBuff, 45, 2) + "/" +
                                                             System.Text.Encoding.Default.GetString(recvBuff, 47, 2);
                                        Bramero_HealthID_CardInfoSEX = System.Text.Encoding.Default.GetString(recvBuff, 49, 1);
                                        Bramero_HealthID_CardInfoIssueDate = System.Text.Encoding.Default.GetString(recvBuff, 50, 3) + "/" +
                                                  System.Text.Encoding.Default.GetString(recvBuff, 53, 2) + "/" +
                                                  System.Text.Encoding.Default.GetString(recvBuff, 55, 2);
                                        InitStatus = true;
                                    }
                                    else
                                    {
                                        throw new Exception("SCardTransmit2 fail: " + errorCode.ToString("X8"));
                                    }
                                }
                                else
                                {
                                    throw new Exception("SCardTransmit1 fail: " + errorCode.ToString("X8"));
                                }
                                // Reached only after a full successful read, so later readers are
                                // not tried; a thrown error also leaves the loop.
                                break;
                            }
                            
                        }
                        finally
                        {
                            // Runs for every reader tried, including ones where SCardConnect
                            // failed.
                            SCardDisconnect(phCard, 0);

                        }
                    }
                    // Also hit when a reader list exists but every SCardConnect failed.
                    if(InitStatus==false) { 
                        throw new Exception(MessageResource.ERROR_NO_SLOT);
                    }
                }
                else
                {
                    throw new Exception("SCardListReaders fail: " + returnCode);
                }

            }
            else
            {
                throw new Exception("SCardEstablishContext fail: " + returnCode);
            }
        }
        #endregion
    }
}
