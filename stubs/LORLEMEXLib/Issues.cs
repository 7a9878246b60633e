// Titles of the open issues that fill the stand-in members still throwing NotImplementedException.
namespace LORLEMEXLib
{
    internal static class Issues
    {
        internal const string CardReaders = "[3/7] Card readers: PC/SC stand-in, ATRs, card types, health ID card";
        internal const string CardSession = "[4/7] Card session and signing: PKCS#11 through Pkcs11Interop, SoftHSM2 as the card, Init";
        internal const string CardObjects = "[5/7] Card objects, card encryption and PIN management";
        internal const string TimeStamps = "[7/7] Time stamps and validation: AtxTimeStamp and a TSA/VA server stand-in";
    }
}
