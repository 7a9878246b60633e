/*
 * Maps smart-card ATRs and PKCS#11 library names to DriverInfo entries, using a fixed table that
 * _InitDriverList rebuilds on every lookup. GetDriverInfoByDetectATR reads the ATRs of the
 * inserted cards and upper-cases them. It resolves each ATR to a table entry or an Unknown
 * placeholder through GetDistinctDriverListByAtrList. It then returns a single result, throws, or
 * asks the user to choose in a DriverSelector dialog. GetDriverInfoByP11Driver does the reverse
 * lookup by library file name, and newDriverInfo is the only state kept between calls.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using JalmeRo.model;
using JalmeRo.view;

namespace JalmeRo.common
{
	class BrameroDriver
	{

		/// <summary>
		/// Stays null until AddDriverInfo runs; only the unknown-card check in
		/// GetDriverInfoByDetectATR reads it, and it is never added to the table.
		/// </summary>
		DriverInfo newDriverInfo = null;

		public const String DRIVER_NAME_HICOS = "HiCOS";
		/// <summary>
		/// Static fields rather than constants, read each time the table is built, so assigning
		/// them changes the library names of both HCA entries in later lookups.
		/// </summary>
		public static String DRIVER_P11_HCA_PCSC = "HCAPKCS11.dll";
		public static String DRIVER_P11_HCA_RS232 = "HCACSPKCS11.dll";
        public const String DRIVER_NAME_HCA_PCSC = "HCA-PCSC";
		public const String DRIVER_NAME_HCA_RS232 = "HCA-RS232";
		public const String DRIVER_NAME_Schlumberger = "Schlumberger";
        public const String DRIVER_NAME_Gemalto = "Gemalto";
		public const String DRIVER_NAME_USTC_HCC = "USTC_HCC";
		public const String DRIVER_NAME_USTC_FISC = "USTC_FISC";
        public const String DRIVER_NAME_SafeNet = "SafeNet";
        public const String DRIVER_NAME_UNKNOWN = "Unknown";

		public const String DRIVER_TYPE_HiCOS = "HiCOS";
        public const String DRIVER_TYPE_HCA = "HCA";
        public const String DRIVER_TYPE_Schlumberger = "Schlumberger";
		public const String DRIVER_TYPE_Gemalto = "Gemalto";
		public const String DRIVER_TYPE_HCC = "HCC";
        public const String DRIVER_TYPE_SafeNet = "SafeNet";
        
        /// <summary>
        /// Wraps the single ATR in a one-item list and replaces any earlier newDriverInfo; after
        /// this call a lone unknown card passes detection instead of throwing.
        /// </summary>
        public void AddDriverInfo(String tokenName, String atr, string driverName,string tokenType){
				List<String> atrList = new List<String>();
				atrList.Add(atr);
				newDriverInfo = new DriverInfo(tokenName, driverName, atrList, tokenType);
        }

		public DriverInfo GetDriverInfoByP11Driver(String p11Driver)
		{
			// Find returns the first entry whose library name equals the argument exactly and
			// case-sensitively; an empty string matches the USTC_HCC entry, whose library name is
			// empty.
			List<DriverInfo> d = this._InitDriverList();

	    DriverInfo driver = d.Find(c => c.Driver.Equals(p11Driver));

	    if (driver == null)
	    {
                driver = new DriverInfo(DRIVER_NAME_UNKNOWN);
	    }

            return driver;
            
		}


		public DriverInfo GetDriverInfoByDetectATR()
		{
			// A non-null but empty array gives an empty driver list, which skips both checks below
			// and opens the selector with nothing in it.
			object[] cardAtrArray = BrameroUtility.GetCardsATR();

			if (cardAtrArray == null)
			{
				throw new BrameroException(MessageResource.ERROR_NO_IC_CARD);
			}

			String[] atrStringArray = new String[cardAtrArray.Length];
			for (int i = 0; i < cardAtrArray.Length; i++)
			{
				// Table ATRs are written in upper-case hex, so the converted ATR is upper-cased
				// before it is compared with them.
				atrStringArray[i] = BrameroUtility.BSTR_BinToHexString(cardAtrArray[i]).ToUpper();
			}

			List<DriverInfo> driverList = this.GetDistinctDriverListByAtrList(atrStringArray,true);

			// Example: two inserted HiCOS cards resolve to the same table entry, giving one item
			// that is returned without a dialog; a HiCOS card plus a Gemalto card gives two items
			// and goes on to the HCA check and the selector.
			if (driverList.Count.Equals(1))
			{
				DriverInfo Driver = driverList[0];
				// A lone Unknown result throws unless AddDriverInfo was called earlier, in which
				// case the Unknown placeholder itself is returned.
				if (Driver.Name.Equals(DRIVER_NAME_UNKNOWN) && (newDriverInfo == null))
				{
					throw new BrameroException(MessageResource.ERROR_UNKNOWN_CARD_TYPE);
				}


				return Driver;
			}

			// Reached only with several distinct drivers. Any HCA among them aborts with a plain
			// Exception, not an BrameroException.
			for (int i = 0; i < driverList.Count; i++)
			{
				if (driverList[i].Type.Equals(DRIVER_TYPE_HCA))
				{
					throw new Exception(MessageResource.ERROR_MULTI_HCA_CARDS);
				}
			}


			DriverSelector driverSelector = new DriverSelector(driverList);
			driverSelector.TopLevel = true;
			driverSelector.ShowDialog();

			if (!driverSelector.IsCancel)
			{
				return driverSelector.GetSelectedDriver();
			}
			else
			{
				throw new BrameroException(MessageResource.ERROR_CANCEL_BY_USER);
			}
		}




		/// <summary>
		/// With isDistinct false the result holds one entry per ATR in input order, Unknown
		/// included, so its indexes line up with atrStringArray.
		/// </summary>
		public List<DriverInfo> GetDistinctDriverListByAtrList(string[] atrStringArray,Boolean isDistinct)
		{
		    List<DriverInfo> distinctDriverList = new List<DriverInfo>();
		    
			List<DriverInfo> d = this._InitDriverList();

			for (int i = 0; i < atrStringArray.Length; i++)
			{
				// Takes the first table entry whose ATR list contains this ATR, so table order
				// decides which entry wins.
				DriverInfo tmpDriver = d.Find(c => (c.Atr.Contains(atrStringArray[i])));

				if (tmpDriver == null)
				{
					tmpDriver = new DriverInfo(DRIVER_NAME_UNKNOWN);
				}
				
				if (isDistinct)
				{
					// Known entries come from the one table built above, so two ATRs of the same
					// driver find the same object and the second is skipped here.
					if (!distinctDriverList.Contains(tmpDriver))
						    distinctDriverList.Add(tmpDriver);
					
				}else
				{
					distinctDriverList.Add(tmpDriver);
				}

			}
			
		    return distinctDriverList;
		}


		private List<DriverInfo> _InitDriverList()
		{
			List<DriverInfo> driverList = new List<DriverInfo>();


			List<String> AtrListOfHicos = new List<String>();
			AtrListOfHicos.Add("3BB794008131FE6553504B32339000D1");
			AtrListOfHicos.Add("3BB811008131FA524348544D4F494341A7");
			AtrListOfHicos.Add("3BB813008131FA524348544D4F494341A5");
			AtrListOfHicos.Add("3BB818008131FA524348544D4F494341AE");
			AtrListOfHicos.Add("3BD8960081B1FE451F0743485447504B494ADD");
			driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_HICOS, "HiCOSPKCS11.dll", AtrListOfHicos, BrameroDriver.DRIVER_TYPE_HiCOS ));

		    List<String> AtrListOfHCA = new List<String>();
		    AtrListOfHCA.Add("3BFF1800FF8131FE455448434331305445434F474449433228");
			AtrListOfHCA.Add("3BFD1300008131FE454A434F50323176323331474454E1");
			AtrListOfHCA.Add("3BF61800FF8131FE454A32413038301B");
			AtrListOfHCA.Add("3BEB0000813120454A434F503331333647445478");
            AtrListOfHCA.Add("3BF91800008131FE4550565F4A3244303831B6");

            driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_HCA_PCSC, DRIVER_P11_HCA_PCSC,
		                                         AtrListOfHCA, BrameroDriver.DRIVER_TYPE_HCA));

		    
		    // With an empty ATR list this entry never matches during detection and is reached only
		    // through GetDriverInfoByP11Driver with the RS232 library name.
		    List<String> AtrListOfHCA_RS232 = new List<String>();

            driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_HCA_RS232, DRIVER_P11_HCA_RS232,
		                                         AtrListOfHCA_RS232, BrameroDriver.DRIVER_TYPE_HCA));


            List<String> AtrListOfSchlumberger = new List<String>();
            AtrListOfSchlumberger.Add("3B759400006202020101");
            driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_Schlumberger, "slbck.dll", AtrListOfSchlumberger, BrameroDriver.DRIVER_TYPE_Schlumberger));

            List<String> AtrListOfGemalto = new List<String>();
            AtrListOfGemalto.Add("3B7D94000080318065B08311C0A983009000");
            driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_Gemalto, "gclib.dll", AtrListOfGemalto, BrameroDriver.DRIVER_TYPE_Gemalto));


            List<String> AtrListOfHCC = new List<String>();
            AtrListOfHCC.Add("3BFF1800FF8131FE455448434331305445434F4744484E3224");
            driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_USTC_HCC, "", AtrListOfHCC, BrameroDriver.DRIVER_TYPE_HCC));


            List<String> AtrListOfSafeNet = new List<String>();
            AtrListOfSafeNet.Add("3BFF1100008131FE4D8025A00000005657444B3333300600D0");
            driverList.Add(new DriverInfo(BrameroDriver.DRIVER_NAME_SafeNet, "dkck201.dll", AtrListOfSafeNet, BrameroDriver.DRIVER_TYPE_SafeNet));


			return driverList;
		}

	}
}
