// Stand-in for AtxToken of the native crypto toolkit LORLEMEXLib: a session on one token, its
// login and its PINs, through Pkcs11Interop.
using System;
using System.Text;
using Net.Pkcs11Interop.Common;
using Net.Pkcs11Interop.HighLevelAPI;

namespace LORLEMEXLib
{
    public class AtxToken
    {
        internal ISession Session;
        private ISlot slot;
        private ITokenInfo tokenInfo;

        /// <summary>The token's serial number as bytes, read by GetTokenInfo.</summary>
        public object SerialNumber
        {
            get { return Variant.FromBytes(Encoding.ASCII.GetBytes(tokenInfo.SerialNumber.Trim())); }
        }

        /// <summary>Opens a session on the slot of the driver loaded last.</summary>
        public void Init(int slotId)
        {
            Open(AtxTokenMgn.LastLoaded, slotId);
        }

        /// <summary>Opens a session on the slot of the given driver; throws for a token that is not initialised.</summary>
        public void Init2(int hlib, int slotId)
        {
            Open(AtxTokenMgn.Libraries[hlib], slotId);
        }

        public void Login(string pin)
        {
            Call("C_Login", () => Session.Login(CKU.CKU_USER, pin));
        }

        public void LoginSO(string soPin)
        {
            Call("C_Login", () => Session.Login(CKU.CKU_SO, soPin));
        }

        /// <summary>Sets a new user PIN; needs the security officer logged in.</summary>
        public void UnLockUserPin(string newPin)
        {
            Call("C_InitPIN", () => Session.InitPin(newPin));
        }

        public void ChangeUserPin(string oldPin, string newPin)
        {
            Call("C_SetPIN", () => Session.SetPin(oldPin, newPin));
        }

        public void Logout()
        {
            Call("C_Logout", () => Session.Logout());
        }

        public void GetTokenInfo()
        {
            tokenInfo = slot.GetTokenInfo();
        }

        /// <summary>Closes the session, where one is open.</summary>
        public void Final()
        {
            if (Session != null)
            {
                Session.Dispose();
                Session = null;
            }
        }

        private void Open(IPkcs11Library library, int slotId)
        {
            Final();
            slot = library.GetSlotList(SlotsType.WithTokenPresent).Find(s => (int)s.SlotId == slotId);
            if (slot == null)
            {
                throw new InvalidOperationException("C_OpenSession failed, CKR 0x" + ((uint)CKR.CKR_SLOT_ID_INVALID).ToString("X8"));
            }
            if (!slot.GetTokenInfo().TokenFlags.TokenInitialized)
            {
                throw new InvalidOperationException("C_OpenSession failed, CKR 0x" + ((uint)CKR.CKR_TOKEN_NOT_RECOGNIZED).ToString("X8"));
            }
            Session = slot.OpenSession(SessionType.ReadWrite);
        }

        /// <summary>Runs a PKCS#11 call, its failure carrying the return code as 8 hex digits.</summary>
        internal static void Call(string function, Action action)
        {
            try
            {
                action();
            }
            catch (Pkcs11Exception e)
            {
                throw new InvalidOperationException(function + " failed, CKR 0x" + ((uint)e.RV).ToString("X8"));
            }
        }
    }
}
