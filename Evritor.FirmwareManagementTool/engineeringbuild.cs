namespace Evritor.FirmwareManagementTool
{
    /// <summary>
    /// Whether this is an engineering build: one compiled with the ENGINEERING symbol.
    /// </summary>
    public static class engineeringbuild
    {
        public static bool RunAsEngineering()
        {
#if ENGINEERING
            return true;
#else
            return false;
#endif
        }
    }
}
