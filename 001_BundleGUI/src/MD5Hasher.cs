/*
 * Produces a 32-character uppercase hex MD5 digest of a string's ASCII bytes and checks a string
 * against an expected digest. Non-ASCII characters are encoded as '?' before hashing.
 */
using System;
using System.Linq;
using System.Text;
using System.Security.Cryptography;

namespace BundleGUI
{
    public class MD5Hasher
    {
        public static string GetMD5Hash(string text)
        {
            MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider();

            //compute hash from the bytes of text
            md5.ComputeHash(ASCIIEncoding.ASCII.GetBytes(text));

            //get hash result after compute it
            byte[] result = md5.Hash;

            StringBuilder strBuilder = new StringBuilder();
            // Each of the 16 hash bytes becomes two hex digits, so byte 0x0A appends "0A".
            for (int i = 0; i < result.Length; i++)
            {
                //change it into 2 hexadecimal digits
                //for each byte
                strBuilder.Append(result[i].ToString("X2"));
            }

            return strBuilder.ToString();
        }

        public static bool VerifyMD5Hash(string input, string hash)
        {
            string hashOfInput = GetMD5Hash(input);

            // An ordinal ignore-case comparison lets a lowercase expected digest match the
            // uppercase output of GetMD5Hash.
            StringComparer comparer = StringComparer.OrdinalIgnoreCase;

            if (0 == comparer.Compare(hashOfInput, hash))
                return true;
            else
                return false;
        }

    }
}
