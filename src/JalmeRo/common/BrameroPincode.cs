/*
 * Decides which PIN to use, and can keep a PIN for a limited number of minutes through a CPinCode
 * object. keepPassword sets the keep period, renewPassword stores a PIN with a start time when
 * that period is positive, and getSavedPassword returns the stored PIN only while the period has
 * not run out. GetPinCode then prefers a still-valid saved PIN, then the PIN the caller passed,
 * and otherwise asks the user through PincodeForm.
 */
using System;
using System.Globalization;
using System.Windows.Forms;
using JalmeRo.view;
using LORLEMEXLib;


namespace JalmeRo.common
{
    /// <summary>
    /// 保留Pincode，CPinCode
    /// </summary>
    class BrameroPincode
    {

        /// <summary>
        /// Each instance creates its own CPinCode. The stored PIN, the period and the keep time are
        /// read and written only through this object.
        /// </summary>
        private CPinCode _aresPincode;
        /// <summary>
        /// Static, so a title set through any instance is used by every later PIN dialog in the
        /// process.
        /// </summary>
        private static string LicenseTitle = "";

        public BrameroPincode()
        {
            _aresPincode = new CPinCode();
        }

        public void InputTitle(string Title)
        {
            LicenseTitle = Title;
        }

        /// <summary>
        /// 設定保留時間
        /// </summary>
        /// <param name="keepMin">時間，以分鐘為單位</param>
        public void keepPassword(int keepMin)
        {
            _aresPincode.SetPeriod(keepMin);

            // A period of zero also overwrites the stored PIN with an empty string, which
            // getSavedPassword treats as nothing saved.
            if (keepMin == 0)
            {
                _aresPincode.SavePinCode("");
            }
        }

        /// <summary>
        /// 更新password
        /// </summary>
        /// <param name="pinCode">PIN碼</param>
        public void renewPassword(string pinCode)
        {
            // The old PIN and keep time are removed first. With a period of zero or less, the
            // method therefore ends with no PIN stored.
            _aresPincode.DelePinCode();
            _aresPincode.DeleteKeepTime();
            int period = _aresPincode.GetPeriod();

            if (period > 0)
            {

                // The keep time is stamped only when no still-valid PIN is reported. Its format
                // must match the ParseExact pattern in getSavedPassword.
                if (!isPasswordKeep())
                {
                    _aresPincode.SetKeepTime(DateTime.Now.ToString("yyyyMMddHHmmss"));
                }

                _aresPincode.SavePinCode(pinCode);
            }
        }

        /// <summary>
        /// 取得保留的密碼
        /// </summary>
        /// <returns>密碼明碼</returns>
        public string getSavedPassword()
        {
            object savedPass = null;

            object keepTime = null;
            _aresPincode.GetPinCode(ref savedPass);
            string _savedPass = (string)savedPass;

            if (string.IsNullOrEmpty(_savedPass))
            {
                return "";
            }

            _aresPincode.GetKeepTime(ref keepTime);

            // ParseExact throws if the stored keep time is missing or is not in yyyyMMddHHmmss
            // form.
            DateTime _keepTime = DateTime.ParseExact((string)keepTime, "yyyyMMddHHmmss", CultureInfo.InvariantCulture);
            int period = _aresPincode.GetPeriod();
            // The period is in minutes. Example: a period of 5 gives 300 seconds, so a PIN kept at
            // 10:00:00 is still returned at 10:05:00 (300 s, not greater than the period) but not
            // at 10:05:01 (301 s).
            double _period = period * 60;

            if ((DateTime.Now - _keepTime).TotalSeconds > _period)
            {
                return "";
            }

            return _savedPass;
        }

        /// <summary>
        /// 查詢是否保留Pin
        /// </summary>
        /// <returns>true or false</returns>
        public bool isPasswordKeep()
        {
            // Validity is decided entirely by getSavedPassword, so an expired PIN counts as not
            // kept.
            if (string.IsNullOrEmpty(getSavedPassword()))
            {
                return false;
            }
            else
            {
                return true;
            }

        }

        /// <summary>
        /// 取得保留的Period
        /// </summary>
        /// <returns>保留Period</returns>
        public int getPeriod()
        {
            return _aresPincode.GetPeriod();
        }

        /// <summary>
        /// 取得輸入的密碼，已經做判斷
        /// </summary>
        /// <param name="pinCode"></param>
        /// <returns></returns>
        public string GetPinCode(string pinCode)
        {
            string finalPinCode = "";
            // Order of preference: a still-valid saved PIN wins even when the caller passes
            // pinCode. A non-empty pinCode comes next. The dialog is shown only when both are
            // empty.
            string keptPin = getSavedPassword();

            if (string.IsNullOrEmpty(keptPin))
            {
                if (string.IsNullOrEmpty(pinCode))
                {
                    PincodeForm formPincode = new PincodeForm();
                    PincodeForm.InputTitle(LicenseTitle);
                    formPincode.TopLevel = true;
                    // ShowDialog blocks until the form closes, so IsCancel and GetPincode are read
                    // only after the user has finished.
                    formPincode.ShowDialog();

                    if (formPincode.IsCancel)
                    {
                        // CodeMapping turns this message into code 0001.
                        throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
                    }

                    finalPinCode = formPincode.GetPincode();
                }
                else
                {
                    finalPinCode = pinCode;
                }
            }
            else
            {
                finalPinCode = keptPin;
            }

            return finalPinCode;
        }
    }
}
