/*
 * Treats an HRESULT-style status as success when it is zero or positive.
 */
namespace BundleGUI
{
    class Hresult
    {
        public static bool Succeeded(int status)
        {
            return (status >= 0);
        }
    }
}
