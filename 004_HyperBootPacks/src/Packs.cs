using Microsoft.Win32;
using System.IO;

namespace HyperBootPacks
{
    /// <summary>
    /// Packs of command functions.
    /// </summary>
    public class Packs
    {
        /// <summary>
        /// Execute all commands.
        /// </summary>
        public static void Run()
        {
            // Backup ini config.
            BackupIniConfiguration();
        }

        /// <summary>
        /// Backup the configuration into the temp directory.
        /// </summary>
        static void BackupIniConfiguration()
        {
            // Opened writable, so this needs rights to write under HKLM; a missing key skips the
            // backup.
            RegistryKey HyperBootKey = Registry.LocalMachine.OpenSubKey(Constants.HYPERBOOT_REGISTRY, true);
            if (HyperBootKey != null)
            {
                // Throws if the key exists but has no InstallLocation value, since GetValue then
                // returns null.
                string installLocation = HyperBootKey.GetValue(Constants.INSTALL_LOCATION).ToString();
                string sourcePath = string.Format(@"{0}\{1}", installLocation, Constants.IniConfigFile);
                string destPath = string.Format(@"{0}\{1}", Constants.WindowsTemp, Constants.IniConfigFile);
                // When the settings file is absent, nothing is copied and any older temp copy is
                // left in place.
                if (File.Exists(sourcePath))
                {
                    // An existing copy is overwritten.
                    File.Copy(sourcePath, destPath, true);
                }

            }
        }
    }
}
