/*
 * Holds the product's key path under HKLM and the names of the values Program reads and writes
 * there.
 */
using System;

namespace iSCSIUninstaller
{
    public sealed class Constant
    {
        /// <summary>
        /// This path is relative to HKLM.
        /// </summary>
        public const String ISCSI_REGISTRY = @"SOFTWARE\LantaTra\iSCSI Server";
        public const String UNINSTALL_KEY = @"UninstallString";
        public const String QUIET_UNINSTALL_KEY = @"QuietUninstallString";
        public const String USED_APPLICATION = @"UsedApplication";
        public const String DISPLAY_VERSION = @"DisplayVersion";
        public const String INSTALL_LOCATION = @"InstallLocation"; // インストールディレクトリ
    }
}
