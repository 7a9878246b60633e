/*
 * Pairs a slot number with its list of certificates; ToString shows only the number, for example
 * "SlotID=3".
 */
using System.Collections.Generic;
using System.Security.Cryptography.X509Certificates;


namespace JalmeRo.model
{
    public class SlotInfo
    {

        private int _slotId;
        /// <summary>
        /// Stays null until set, since nothing here creates the list.
        /// </summary>
        private List<CertInfo> _certList;

        public override string ToString()
        {
            return "SlotID=" + this._slotId;
        }

        public int SlotId
        {
            get { return _slotId; }
            set { _slotId = value; }
        }
        public List<CertInfo> CertList
        {
            get { return _certList; }
            set { _certList = value; }
        }
    }
}
