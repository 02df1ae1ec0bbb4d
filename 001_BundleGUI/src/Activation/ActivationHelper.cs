/*
 * Wraps a native activation library that is copied out of embedded resources into the temp
 * directory and loaded once, on first use, as a shared instance. Each public method converts its
 * input to ASCII bytes and looks up a named export through DllInvokeHelper. It casts that export
 * to a private delegate that matches the native signature, then turns the output buffers it
 * allocated back into strings with NUL padding removed. FreeDll unloads the library and clears the
 * instance, so the next GetInstance copies and loads it again.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using BundleGUI.Activation.Enums;
using BundleGUI.Constants;
using BundleGUI.helpers;

namespace BundleGUI.Activation
{
    public class ActivationHelper
    {
        private DllInvokeHelper dllInvokeHelper;
        /// <summary>
        /// Shared instance; null until the first GetInstance call, and null again after FreeDll.
        /// </summary>
        private static ActivationHelper activation;

        /// <summary>
        /// CopyDepFilesIntoTmpDir deletes any existing copy, so both resources are rewritten every
        /// time an instance is built. The DLL path it returns is what DllInvokeHelper loads, so the
        /// copy has to come first.
        /// </summary>
        private ActivationHelper()
        {
            TmpFilesHelper.CopyDepFilesIntoTmpDir(TmpFileName.VBsysteminfo);
            var activationDllPath = TmpFilesHelper.CopyDepFilesIntoTmpDir(TmpFileName.ActivationDll);
            dllInvokeHelper = new DllInvokeHelper(activationDllPath);
        }

        public static ActivationHelper GetInstance()
        {
            if (activation == null)
            {
                activation = new ActivationHelper();
            }

            return activation;
        }

        /// <summary>
        /// Does nothing when no instance exists. A reference taken from an earlier GetInstance
        /// still holds the freed helper, so fetch a new instance after this.
        /// </summary>
        public static void FreeDll()
        {
            if (activation != null)
            {
                activation.dllInvokeHelper.Free();
                activation = null;
            }
        }

        /// <summary>
        /// Byte arrays marshal as pointers to 8-bit buffers, and the ref ints let the native side
        /// write numbers back into the caller's locals.
        /// </summary>
        private delegate void decode_product_key(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] product_key,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] guid_value,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] type,
            ref int deactivate_limit,
            ref int edition,
            ref int major_version,
            ref int region,
            ref int unit_range,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] features,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] lanugages,
            ref int install_limit);

        /// <summary>
        /// Returns twelve colon-joined fields: key, guid, type, deactivate limit, edition, major
        /// version, region, unit range, features, languages, install limit and UTC timestamp.
        /// KeyVerification reads them by index, so this order must not change.
        /// </summary>
        public string DecodeProductKey(string productKey)
        {
            byte[] productKeyBytes = Encoding.ASCII.GetBytes(productKey);
            // Fixed 256-byte buffers for the native side to fill; bytes it leaves untouched stay
            // zero and are stripped below.
            byte[] guidValueBytes = new byte[256];
            byte[] typeBytes = new byte[256];
            int deactivateLimit = 0;
            int edition = 0;
            int majorVersion = 0;
            int region = 0;
            int unitRange = 0;
            byte[] featuresBytes = new byte[256];
            byte[] lanuguagesBytes = new byte[256];
            int installLimit = 0;
            ((decode_product_key)dllInvokeHelper.Invoke("decode_product_key", typeof(decode_product_key)))(productKeyBytes, guidValueBytes, typeBytes,
                ref deactivateLimit, ref edition, ref majorVersion, ref region, ref unitRange, featuresBytes, lanuguagesBytes, ref installLimit);
            // The timestamp uses dashes, not colons, so it stays one field after Split(':'). For
            // example, a type buffer holding "0" becomes field 2 = "0", which GetKeyType maps to
            // Trial.
            string[] decodedKey =new string[]
            {
                Encoding.ASCII.GetString(productKeyBytes),
                Encoding.ASCII.GetString(guidValueBytes).Replace("\0", ""),
                Encoding.ASCII.GetString(typeBytes).Replace("\0", ""),
                deactivateLimit.ToString().Replace("\0", ""),
                edition.ToString(),
                majorVersion.ToString(),
                region.ToString(),
                unitRange.ToString(),
                Encoding.ASCII.GetString(featuresBytes).Replace("\0", ""),
                 Encoding.ASCII.GetString(lanuguagesBytes).Replace("\0", ""),
                 installLimit.ToString(),
                DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss"),
            };
            return String.Join(":", decodedKey);
        }

        private delegate void encode_prodect_key_registry(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] product_key_source,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] product_key_target);

        /// <summary>
        /// Same call pattern with a 1024-byte output buffer and trailing NULs removed;
        /// GetEncodedKeyLanguage sends the language field through here.
        /// </summary>
        public string EncodeProductKeyRegistry(string productKeySource)
        {
            byte[] productKeyBytes = Encoding.ASCII.GetBytes(productKeySource);
            byte[] productKeyTargetBytes = new byte[1024];
            ((encode_prodect_key_registry)dllInvokeHelper.Invoke("encode_prodect_key_registry", typeof(encode_prodect_key_registry)))(productKeyBytes,
                productKeyTargetBytes);
            return Encoding.ASCII.GetString(productKeyTargetBytes).Replace("\0", "");
        }

        private delegate void decode_prodect_key_registry(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] product_key_source,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] product_key_target);

        /// <summary>
        /// Same as EncodeProductKeyRegistry but calls the decode export.
        /// </summary>
        public string DecodeProductKeyRegistry(string productKeySource)
        {
            byte[] productKeyBytes = Encoding.ASCII.GetBytes(productKeySource);
            byte[] productKeyTargetBytes = new byte[1024];
            ((decode_prodect_key_registry)dllInvokeHelper.Invoke("decode_prodect_key_registry", typeof(decode_prodect_key_registry)))(productKeyBytes,
                productKeyTargetBytes);
            return Encoding.ASCII.GetString(productKeyTargetBytes).Replace("\0", "");
        }

        /// <summary>
        /// The bool marshals as a 4-byte Win32 BOOL.
        /// </summary>
        private delegate int verify_key_aip2(
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.I1)]
            byte[] product_key,
            [MarshalAs(UnmanagedType.Bool)] bool bUpgrade);

        /// <summary>
        /// The native int is cast without a range check, so a code with no matching member comes
        /// back as an unnamed enum value.
        /// </summary>
        public KeyVerifyResult VerifyProductKey(string productKey, bool bUpgrade)
        {
            byte[] productKeyBytes = Encoding.ASCII.GetBytes(productKey);
            return (KeyVerifyResult)((verify_key_aip2)dllInvokeHelper.Invoke("verify_key_aip2",
                typeof(verify_key_aip2)))(productKeyBytes, bUpgrade);
        }
    }
}
