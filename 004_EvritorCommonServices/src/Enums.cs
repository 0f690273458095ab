namespace Evritor.CommonServices {
    
    
    #region Enums
    /// <summary>
    /// Configuration setting - options available for reset on upgrade
    /// 
    /// </summary>
    public enum ConfigOptions
    {
        /// <summary>
        /// The values are explicit, so any code that stores or compares the numbers depends on them
        /// staying fixed.
        /// </summary>
        RestoreConfig = 0,  
        DefaultConfig = 1,    
        UploadNewConfig = 2, 
    }
    #endregion

    public delegate void SyderelOPCOnLogUpdateEventHandler(string logMessage);

    #region Suggested Upgrade
    public enum SuggestedUpgrade
    {
        /// <summary>
        /// CheckIfItIsUpgrade also returns this when the versions cannot be parsed.
        /// </summary>
        None,						// Ini file and device are at same version
        Upgrade,					// Upgrade to version required
        Downgrade					// Downgrade to version required
    }
    #endregion
}
