// Stand-in for AtxToken of the native crypto toolkit LORLEMEXLib: a session on one token, its
// login and its PINs.
using System;

namespace LORLEMEXLib
{
    public class AtxToken
    {
        public object SerialNumber
        {
            get { throw new NotImplementedException(Issues.CardSession); }
        }

        public void Init(int slot)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void Init2(int hlib, int slot)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void Login(string pin)
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void LoginSO(string soPin)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void UnLockUserPin(string newPin)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void ChangeUserPin(string oldPin, string newPin)
        {
            throw new NotImplementedException(Issues.CardObjects);
        }

        public void Logout()
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void GetTokenInfo()
        {
            throw new NotImplementedException(Issues.CardSession);
        }

        public void Final()
        {
        }
    }
}
