using System;
using System.IO;

namespace Evritor.UpgradeUtility
{
    /// <summary>
    /// Working folders and files of the tool, all under the machine's common application data
    /// folder. Callers create what they need.
    /// </summary>
    public static class EFMTPaths
    {
        /// <summary>
        /// Absolute path of a folder or file given relative to the working data folder, such as
        /// "Evritor\IxteLix\Report".
        /// </summary>
        public static string GetEFMTWorkingFolder(string relativePath)
        {
            string root = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            return Path.Combine(root, relativePath.Replace('\\', Path.DirectorySeparatorChar));
        }
    }
}
