using System.Runtime.InteropServices;

namespace ZalviZa
{
    /// <summary>
    /// The OPC server's log event. It is compiled into the server's stand-in (stubs/ZalviZa), so
    /// it is one managed type and carries no COM type identifier.
    /// </summary>
    public delegate void _ISyderelOPCEvents_SyderelOPCOnLogUpdateEventHandler([MarshalAs(UnmanagedType.BStr)] string Description);
}
