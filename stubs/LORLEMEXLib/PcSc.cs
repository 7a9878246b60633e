// The PC/SC calls the LORLEMEXLib stand-in makes, through WinScard.dll as the toolkit does.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;

namespace LORLEMEXLib
{
    internal static class PcSc
    {
        [DllImport("WinScard.dll")]
        private static extern int SCardEstablishContext(uint scope, IntPtr reserved1, IntPtr reserved2, out IntPtr context);

        [DllImport("WinScard.dll")]
        private static extern int SCardReleaseContext(IntPtr context);

        [DllImport("WinScard.dll", CharSet = CharSet.Ansi)]
        private static extern int SCardListReadersA(IntPtr context, string groups, byte[] names, ref uint length);

        [DllImport("WinScard.dll", CharSet = CharSet.Ansi)]
        private static extern int SCardConnectA(IntPtr context, string name, uint share, uint protocols, out IntPtr card, out uint active);

        [DllImport("WinScard.dll")]
        private static extern int SCardDisconnect(IntPtr card, uint disposition);

        [DllImport("WinScard.dll")]
        private static extern int SCardStatusA(IntPtr card, IntPtr name, IntPtr nameLength, out uint state, out uint protocol, byte[] atr, ref uint atrLength);

        [DllImport("WinScard.dll")]
        private static extern int SCardTransmit(IntPtr card, ref Request sendPci, byte[] send, uint sendLength, IntPtr recvPci, byte[] recv, ref uint recvLength);

        [StructLayout(LayoutKind.Sequential)]
        private struct Request
        {
            public uint Protocol;
            public uint Length;
        }

        /// <summary>The ATR of the card in each reader that holds one.</summary>
        internal static List<byte[]> Atrs()
        {
            List<byte[]> atrs = new List<byte[]>();
            ForEachCard(card =>
            {
                byte[] atr = new byte[64];
                uint length = (uint)atr.Length, state, protocol;
                if (SCardStatusA(card, IntPtr.Zero, IntPtr.Zero, out state, out protocol, atr, ref length) == 0)
                {
                    Array.Resize(ref atr, (int)length);
                    atrs.Add(atr);
                }
                return false;
            });
            return atrs;
        }

        /// <summary>Sends the APDUs to each card in turn and gives the data of the last answer of the first card that answers them all.</summary>
        internal static byte[] Transmit(params byte[][] apdus)
        {
            byte[] answer = null;
            ForEachCard(card =>
            {
                foreach (byte[] apdu in apdus)
                {
                    Request request = new Request { Protocol = 2, Length = 8 };
                    byte[] recv = new byte[258];
                    uint length = (uint)recv.Length;
                    int rc = SCardTransmit(card, ref request, apdu, (uint)apdu.Length, IntPtr.Zero, recv, ref length);
                    if (rc != 0 || length < 2 || recv[length - 2] != 0x90)
                    {
                        answer = null;
                        return false;
                    }
                    answer = new byte[length - 2];
                    Array.Copy(recv, answer, answer.Length);
                }
                return true;
            });
            if (answer == null)
            {
                throw new InvalidOperationException("No card answers");
            }
            return answer;
        }

        /// <summary>Connects to each reader holding a card until the action returns true.</summary>
        private static void ForEachCard(Func<IntPtr, bool> action)
        {
            IntPtr context;
            if (SCardEstablishContext(2, IntPtr.Zero, IntPtr.Zero, out context) != 0)
            {
                return;
            }
            try
            {
                uint length = 0;
                if (SCardListReadersA(context, null, null, ref length) != 0)
                {
                    return;
                }
                byte[] names = new byte[length];
                if (SCardListReadersA(context, null, names, ref length) != 0)
                {
                    return;
                }
                foreach (string name in Encoding.Default.GetString(names, 0, (int)length).Split(new[] { '\0' }, StringSplitOptions.RemoveEmptyEntries))
                {
                    IntPtr card;
                    uint active;
                    if (SCardConnectA(context, name, 2, 3, out card, out active) != 0)
                    {
                        continue;
                    }
                    try
                    {
                        if (action(card))
                        {
                            return;
                        }
                    }
                    finally
                    {
                        SCardDisconnect(card, 0);
                    }
                }
            }
            finally
            {
                SCardReleaseContext(context);
            }
        }
    }
}
