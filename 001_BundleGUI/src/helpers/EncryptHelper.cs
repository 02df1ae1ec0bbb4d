using System.Security.Cryptography;
using System.Text;

namespace BundleGUI.helpers
{
    /// <summary>
    /// Encrypts text so it can stand in a Windows file name: AES over the UTF-8 bytes, the cipher
    /// bytes written as uppercase hex.
    /// </summary>
    public static class EncryptHelper
    {
        private static readonly byte[] AesKey = Encoding.ASCII.GetBytes("Melnonia.BundleGUI.SerialKey.256");
        private static readonly byte[] AesIV = Encoding.ASCII.GetBytes("Melnonia.AIP.IV!");

        public static string MelnoniaAESEncrypt(string text)
        {
            using (Aes aes = Aes.Create())
            using (ICryptoTransform encryptor = aes.CreateEncryptor(AesKey, AesIV))
            {
                byte[] plain = Encoding.UTF8.GetBytes(text);
                byte[] cipher = encryptor.TransformFinalBlock(plain, 0, plain.Length);

                StringBuilder hex = new StringBuilder(cipher.Length * 2);
                foreach (byte b in cipher)
                {
                    hex.Append(b.ToString("X2"));
                }
                return hex.ToString();
            }
        }
    }
}
