// Stand-in for AtxTokenMgn of the native crypto toolkit LORLEMEXLib: loads a PKCS#11 driver and
// lists the slots that hold a token.
using System;

namespace LORLEMEXLib
{
    public class AtxTokenMgn
    {
        public int hlib
        {
            get { throw new NotImplementedException(Issues.CardSession); }
        }

        public void Init(string p11Driver)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public int GetSlotsCnt()
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public object[] GetSlots()
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public int GetSlot(int index)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void FreeLibrary()
        {
        }

        public void Final()
        {
        }
    }
}
