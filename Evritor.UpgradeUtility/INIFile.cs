using System.Runtime.InteropServices;
using System.Text;
using System.Security.Permissions;
using System.Windows.Threading;




namespace Evritor.UpgradeUtility
{
    /// <summary>
    /// Each call goes straight to the kernel32 profile functions, which read or write the file at
    /// path. Nothing is cached.
    /// </summary>
    public class INIFile    //  using INI Files for setting and storing values
    {

        public string path;

        [DllImport("kernel32")]
        private static extern long WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern int GetPrivateProfileString(string section, string key, string def, StringBuilder retVal, int size, string filePath);
        /// <summary>
        /// INIFile Constructor.
        /// </summary>
        /// <PARAM name="INIPath">Path of the INI file</PARAM>
        public INIFile(string INIPath)
        {
            path = INIPath;
        }
        /// <summary>
        /// Writes a value to the given section and key of the INI file.
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="Key">key</param>
        /// <param name="Value">value</param>
        public void IniWriteValue(string Section, string Key, string Value)
        {
            // A null Value removes the key from the section.
            WritePrivateProfileString(Section, Key, Value, this.path);
        }
        /// <summary>
        /// Reads the value of the given section and key from the INI file.
        /// </summary>
        /// <param name="Section">section</param>
        /// <param name="Key">key</param>
        /// <returns>value read</returns>
        public string IniReadValue(string Section, string Key)
        {
            // The 255-character buffer includes the terminator, so longer values come back cut to
            // 254 characters.
            StringBuilder temp = new StringBuilder(255);
            // With an empty default, a missing file, section or key reads as an empty string.
            GetPrivateProfileString(Section, Key, "", temp, 255, this.path);
            return temp.ToString();
        }
    }

}
