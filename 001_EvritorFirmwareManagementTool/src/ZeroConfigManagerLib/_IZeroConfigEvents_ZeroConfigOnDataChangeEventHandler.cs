using System.Runtime.InteropServices;

namespace ZeroConfigManagerLib;

/// <summary>
/// The GUID and name make this delegate type-equivalent to the COM library's own; every argument,
/// even Port, arrives as a BSTR string, in this order.
/// </summary>
[TypeIdentifier("B96EB682-8AFD-491E-B138-7837F6DCCB08", "ZeroConfigManagerLib._IZeroConfigEvents_ZeroConfigOnDataChangeEventHandler")]
public delegate void _IZeroConfigEvents_ZeroConfigOnDataChangeEventHandler([MarshalAs(UnmanagedType.BStr)] string Hostname, [MarshalAs(UnmanagedType.BStr)] string Description, [MarshalAs(UnmanagedType.BStr)] string IPaddress, [MarshalAs(UnmanagedType.BStr)] string ServiceName, [MarshalAs(UnmanagedType.BStr)] string Port, [MarshalAs(UnmanagedType.BStr)] string Status, [MarshalAs(UnmanagedType.BStr)] string VendorId, [MarshalAs(UnmanagedType.BStr)] string TypeID, [MarshalAs(UnmanagedType.BStr)] string Slno, [MarshalAs(UnmanagedType.BStr)] string HWver, [MarshalAs(UnmanagedType.BStr)] string SWver);
