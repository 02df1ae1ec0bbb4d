/*
 * Tells whether a local TCP port already has a listener by scanning the machine's active TCP
 * listener endpoints for that port number.
 */
using System.Net;
using System.Net.NetworkInformation;

namespace BundleGUI.helpers
{
    class PortHelper
    {
        public static bool IsPortInUse(int port)
        {
            bool inUse = false;

            IPGlobalProperties ipProperties = IPGlobalProperties.GetIPGlobalProperties();
            IPEndPoint[] ipEndPoints = ipProperties.GetActiveTcpListeners();

            foreach (IPEndPoint endPoint in ipEndPoints)
            {
                // Only the port is compared, so a listener on any local address counts.
                if (endPoint.Port == port)
                {
                    inUse = true;
                    break;
                }
            }

            return inUse;
        }
    }
}
