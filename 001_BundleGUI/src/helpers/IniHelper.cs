/*
 * Reads and writes INI values through the kernel32 private-profile functions. SetValue creates the
 * folder and an empty file when they are missing, then writes the key. GetValue returns the
 * caller's default when the file does not exist.
 */
using System.Text;
using System.Runtime.InteropServices;
using System.IO;
namespace BundleGUI.helpers
{
    public static class IniHelper
    {
        [DllImport("kernel32")]
        private static extern int WritePrivateProfileString(string section, string key, string val, string filePath);
        [DllImport("kernel32")]
        private static extern long GetPrivateProfileString(string section, string key,string def, StringBuilder retVal, int size, string filePath);

        public static string GetValue(string Section, string Key,string defaultText ,string iniFilePath)
        {
            if (File.Exists(iniFilePath))
            {
                // Values are read into a 1024-character buffer, so longer values come back
                // truncated by the API.
                StringBuilder builder = new StringBuilder(1024);
                GetPrivateProfileString(Section, Key, defaultText, builder, 1024, iniFilePath);
                return builder.ToString();
            }
            else
            {
                // A missing file returns the default without calling the API.
                return defaultText;
            }


        }

        public static bool SetValue(string Section, string Key,string Value,string iniFilePath)
        {
            string dir = Path.GetDirectoryName(iniFilePath);
            if (!Directory.Exists(dir))
            {
                Directory.CreateDirectory(dir);
            }
            if (!File.Exists(iniFilePath))
            {
                // The handle from File.Create is closed at once, so the file is not left open when
                // WritePrivateProfileString writes to it.
                File.Create(iniFilePath).Close();
                
            }
            // WritePrivateProfileString returns zero on failure, which maps to false.
            if(WritePrivateProfileString(Section,Key,Value,iniFilePath)==0)
            {
                return false;
            }else
            return true;


        }
    }
}
