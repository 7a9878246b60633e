// Stand-in for CPinCode of the native crypto toolkit LORLEMEXLib: the PIN cache, kept for the
// whole process as the toolkit keeps it, whichever instance is used.
namespace LORLEMEXLib
{
    public class CPinCode
    {
        private static string pinCode = "";
        private static string keepTime = "";
        private static int period;

        public void SetPeriod(int minutes)
        {
            period = minutes;
        }

        public int GetPeriod()
        {
            return period;
        }

        public void SavePinCode(string pin)
        {
            pinCode = pin;
        }

        public void GetPinCode(ref object pin)
        {
            pin = pinCode;
        }

        public void DelePinCode()
        {
            pinCode = "";
        }

        public void SetKeepTime(string time)
        {
            keepTime = time;
        }

        public void GetKeepTime(ref object time)
        {
            time = keepTime;
        }

        public void DeleteKeepTime()
        {
            keepTime = "";
        }
    }
}
