using System.Runtime.InteropServices;

namespace ZeroConfigManagerLib;

/// <summary>
/// The zero-config event: every argument, even Port, arrives as a string, in this order. It is
/// compiled into the zero-config replacement (stubs/ZeroConfigManagerLib), so it is one managed
/// type and carries no COM type identifier.
/// </summary>
public delegate void _IZeroConfigEvents_ZeroConfigOnDataChangeEventHandler([MarshalAs(UnmanagedType.BStr)] string Hostname, [MarshalAs(UnmanagedType.BStr)] string Description, [MarshalAs(UnmanagedType.BStr)] string IPaddress, [MarshalAs(UnmanagedType.BStr)] string ServiceName, [MarshalAs(UnmanagedType.BStr)] string Port, [MarshalAs(UnmanagedType.BStr)] string Status, [MarshalAs(UnmanagedType.BStr)] string VendorId, [MarshalAs(UnmanagedType.BStr)] string TypeID, [MarshalAs(UnmanagedType.BStr)] string Slno, [MarshalAs(UnmanagedType.BStr)] string HWver, [MarshalAs(UnmanagedType.BStr)] string SWver);
