using System.Runtime.InteropServices;

namespace ZalviZa
{
    /// <summary>
    /// COM type equivalence matches this delegate by the GUID and name pair given here.
    /// </summary>
    [TypeIdentifierAttribute("860D05B4-C4F6-4FA5-AB4C-6D00E681A035", "ZalviZa._ISyderelOPCEvents_SyderelOPCOnLogUpdateEventHandler")]
    public delegate void _ISyderelOPCEvents_SyderelOPCOnLogUpdateEventHandler([MarshalAsAttribute(System.Runtime.InteropServices.UnmanagedType.BStr)] string Description);
}
