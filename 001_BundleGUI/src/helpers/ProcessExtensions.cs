using System;
using System.Diagnostics;
using System.Management;

namespace BundleGUI.helpers
{
    public static class ProcessExtensions
    {
        /// <summary>
        /// The process that started this one, read from WMI's Win32_Process.ParentProcessId; null
        /// when WMI has no row for the process.
        /// </summary>
        public static Process Parent(this Process process)
        {
            var scope = new ManagementScope(@"\\.\root\cimv2");
            var query = new ObjectQuery("Select ParentProcessId from Win32_Process where ProcessId = " + process.Id);
            var searcher = new ManagementObjectSearcher(scope, query);
            foreach (var item in searcher.Get())
            {
                return Process.GetProcessById(Convert.ToInt32(item["ParentProcessId"]));
            }
            return null;
        }
    }
}
