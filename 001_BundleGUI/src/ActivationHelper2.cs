/*
 * Wraps three functions exported by the native AipActivation library. Each wrapper turns a .NET
 * string into ASCII bytes, hands it to the native code together with freshly allocated output
 * buffers, and reads the results back as text with zero bytes stripped. DecodeProductKey flattens
 * every decoded field into one colon-separated string. The two registry methods each pass a key
 * through one native transform and return its output. Calls share no state, since each call
 * allocates its own buffers.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;

namespace BundleGUI
{
    public class ActivationHelper2
    {
        /// <summary>
        /// The native function fills the caller's byte arrays with text and writes numbers through
        /// the ref ints. No buffer length is passed, so the array sizes chosen in DecodeProductKey
        /// set how much room it has.
        /// </summary>
        [DllImport("AipActivation", EntryPoint = "decode_product_key")]
        static extern void decode_product_key(byte[] product_key, byte[] guid_value, byte[] type, ref int deactivate_limit, ref int edition, ref int major_version, ref int region, ref int unit_range, byte[] features, byte[] lanugages, ref int install_limit);

        [DllImport("AipActivation", EntryPoint = "encode_prodect_key_registry")]
        static extern void encode_prodect_key_registry(byte[] product_key_source, byte[] product_key_target);

        [DllImport("AipActivation", EntryPoint = "decode_prodect_key_registry")]
        static extern void decode_prodect_key_registry(byte[] product_key_source, byte[] product_key_target);


        /// <summary>
        /// The result is twelve ':'-joined fields in this order: input key, guid, type, deactivate
        /// limit, edition, major version, region, unit range, features, languages, install limit
        /// and UTC timestamp. Numbers appear as decimal text, so an edition of 3 becomes "3".
        /// </summary>
        public static string DecodeProductKey(string productKey)
        {
            // Get ASCII bytes.
            byte[] product_key = Encoding.ASCII.GetBytes(productKey);

            // Output buffers.
            byte[] guid_value = new byte[256];
            // Fresh arrays start zeroed, so whatever the native code leaves unwritten stays '\0'
            // and is removed by the Replace calls below.
            byte[] type = new byte[256];
            int deactivate_limit = new int();
            int edition = new int();
            int major_version = new int();
            int region = new int();
            int unit_range = new int();
            byte[] features = new byte[256];
            byte[] lanugages = new byte[256];
            int install_limit = new int();

            // Every output buffer and ref int is filled in place by this single call, so all the
            // reads below must come after it.
            decode_product_key(product_key, guid_value, type, ref deactivate_limit, ref edition, ref major_version, ref region, ref unit_range, features, lanugages, ref install_limit);
            
            // return
            string[] returnValue = { 
                                    Encoding.ASCII.GetString(product_key),  // productKey
                                    Encoding.ASCII.GetString(guid_value).Replace("\0",""),  // guid
                                    Encoding.ASCII.GetString(type).Replace("\0",""),    // type
                                    deactivate_limit.ToString().Replace("\0",""), // deactivate
                                    edition.ToString(), // edition
                                    major_version.ToString(),   // majorVersion
                                    region.ToString(),  // region
                                    unit_range.ToString(),  // unitRange
                                    Encoding.ASCII.GetString(features).Replace("\0",""),    // features
                                    Encoding.ASCII.GetString(lanugages).Replace("\0",""),   // languages
                                    install_limit.ToString(),   // install
                                    System.DateTime.UtcNow.ToString("yyyy-MM-dd-HH-mm-ss"),
                                   };
            // The timestamp format uses '-' between its parts, so it adds no extra ':' separators;
            // for example 2:05:09 PM comes out as "…-14-05-09".
            return String.Join(":", returnValue);

        }

        /// <summary>
        /// Converts a key with the native encode_prodect_key_registry transform. The target buffer
        /// gives the native code 1024 bytes of output.
        /// </summary>
        public static string EncodeProductKeyRegistry(string productKeySource)
        {
            // convert productKeySource to ASCII bytes.
            byte[] product_key_source = Encoding.ASCII.GetBytes(productKeySource);

            // output buffer for the converted product key
            byte[] product_key_target = new byte[1024];
            // The native code writes into product_key_target. The unused zeroed tail and any
            // embedded zero bytes are then dropped by Replace.
            encode_prodect_key_registry(product_key_source, product_key_target);

            return Encoding.ASCII.GetString(product_key_target).Replace("\0", "");
        }

        /// <summary>
        /// The counterpart of EncodeProductKeyRegistry. It uses decode_prodect_key_registry with
        /// the same 1024-byte buffer and the same zero-byte stripping.
        /// </summary>
        public static string DecodeProductKeyRegistry(string productKeySource)
        {
            // convert productKeySource to ASCII bytes.
            byte[] product_key_source = Encoding.ASCII.GetBytes(productKeySource);

            // output buffer for the converted product key
            byte[] product_key_target = new byte[1024];
            decode_prodect_key_registry(product_key_source, product_key_target);

            return Encoding.ASCII.GetString(product_key_target).Replace("\0", "");
        }
    }
}
