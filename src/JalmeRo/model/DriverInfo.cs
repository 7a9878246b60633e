/*
 * Holds the name, driver, ATR strings and type of one driver entry, with plain get/set properties
 * over private fields.
 */
using System;
using System.Collections.Generic;

namespace JalmeRo.model
{
    public class DriverInfo
    {
        private string _name = "";
        private string _driver = "";
        /// <summary>
        /// Starts as an empty list, so Atr is not null after the parameterless or name-only
        /// constructor; the four-argument constructor stores whatever list it is given, null
        /// included.
        /// </summary>
        private List<string> _atr = new List<string>();
        private string _type = "";

        /// <summary>
        /// Returning only the name lets list controls that call ToString show entries by name.
        /// </summary>
        public override string ToString()
        {
            return _name;
        }

        public DriverInfo()
        {
        }

        public DriverInfo(string strName, string strDriver, List<string> strAtr, string type)
        {
            _name = strName;
            _driver = strDriver;
            _atr = strAtr;
            _type = type;
        }

        public DriverInfo(string strName)
        {
            _name = strName;
        }
        /// <summary>
        /// Specifies Name
        /// </summary>
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }
        /// <summary>
        /// Specifies Driver
        /// </summary>
        public string Driver
        {
            get { return _driver; }
            set { _driver = value; }
        }
        /// <summary>
        /// Specifies Atr
        /// </summary>
        public List<string> Atr
        {
            get { return _atr; }
            set { _atr = value; }
        }
        /// <summary>
        /// Specifies Type
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        public void GetCardTypeArrayByAtrArray(string[] atrArray)
        {
        }
    }
}
