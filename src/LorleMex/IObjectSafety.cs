/*
 * Declares the COM safety-options interface under its fixed GUID, through which a control reports
 * and accepts its interface safety options.
 */
using System;
using System.Runtime.InteropServices;

namespace LorleMex {
[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("CB5BDC81-93C1-11cF-8F20-00805F2CD064")]
public interface IObjectSafety
{
	void GetInterfaceSafetyOptions(
		[In] Int32 riid,
		[Out] out Int32 pdwSupportedOptions,
		[Out] out Int32 pdwEnabledOptions);

	void SetInterfaceSafetyOptions(
		[In] Int32 riid,
		[In] Int32 pdwSupportedOptions,
		[In] Int32 pdwEnabledOptions);
}
}
