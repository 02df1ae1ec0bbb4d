/*
 * Detects virtualisation through WMI. It first matches the Model of the Win32_ComputerSystem entry
 * against a fixed list of hypervisor model names. Failing that, it counts Win32_DiskDrive entries
 * whose model starts with any of four vendor prefixes. IsVirtualGuest returns this result and
 * IsVirtualHost returns its negation.
 */
using System.Management;

namespace BundleGUI.Activation
{
    public class VirtualEnvHelper
    {
        public static bool IsVirtualHost()
        {
            return !IsVirtualGuestOrHost();
        }
        public static bool IsVirtualGuest()
        {
            return IsVirtualGuestOrHost();
        }

        private const string WMI_PATH = @"\\.\root\cimv2";
        /// <summary>
        /// Every path inside the loop returns, so only the first system entry is examined; an empty
        /// result set falls through to true.
        /// </summary>
        private static bool IsVirtualGuestOrHost()
        {
            var scope = new ManagementScope(WMI_PATH);
            var query = new ObjectQuery("Select * from Win32_ComputerSystem");
            var searcher = new ManagementObjectSearcher(scope, query);
            foreach (var item in searcher.Get())
            {
                var model = item["Model"].ToString();
                if (model == "Virtual Machine" || model == "VMware Virtual Platform" || model == "VMware7,1" ||
                    model == "KVM" || model == "HVM domU" || model == "Xen"
                    || model == "Bochs" || model == "QEMU" || model == "vmhost1.vmhost.example" || model == "Nutanix")
                {
                    return true;

                }
                // Each prefix is a separate WMI query, and LIKE with % matches models that start
                // with that text. The machine counts as not virtual only when all four counts are
                // zero.
                int vmWareCount = GetWMIQueryCount("Select * from Win32_DiskDrive where Model LIKE 'VMware%' ");
                int vmMSCount = GetWMIQueryCount("Select * from Win32_DiskDrive where Model LIKE 'Microsoft%' ");
                int vmXenCount = GetWMIQueryCount("Select * from Win32_DiskDrive where Model LIKE 'XEN%' ");
                int vmRedHatCount = GetWMIQueryCount("Select * from Win32_DiskDrive where Model LIKE 'Red%' ");

                if (vmWareCount == 0 && vmMSCount == 0 && vmXenCount == 0 && vmRedHatCount == 0)
                {
                    return false;
                }

                return true;
            }

            return true;
        }

        /// <summary>
        /// Disposes both the searcher and the result collection after reading Count.
        /// </summary>
        private static int GetWMIQueryCount(string queryStr)
        {
            var scope = new ManagementScope(WMI_PATH);
            var query = new ObjectQuery(queryStr);
            using (var searcher = new ManagementObjectSearcher(scope, query))
            using (var results = searcher.Get())
            {
                return results.Count;
            }
        }
    }
}
