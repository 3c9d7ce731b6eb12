using System;
using System.Security.Cryptography;
using System.Text;

namespace SelraRex.Crypto
{
    /// <summary>
    /// The System.Ini SQL_Password is stored as Base64 of TripleDES (ECB, PKCS7) with the MD5 hash
    /// of the key text as the key.
    /// </summary>
    public static class Cipher
    {
        public static string DecryptTripleDES(string EncryptedText, string Key)
        {
            using (TripleDESCryptoServiceProvider des = new TripleDESCryptoServiceProvider())
            using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
            {
                des.Key = md5.ComputeHash(Encoding.ASCII.GetBytes(Key));
                des.Mode = CipherMode.ECB;
                byte[] buffer = Convert.FromBase64String(EncryptedText);
                return Encoding.ASCII.GetString(des.CreateDecryptor().TransformFinalBlock(buffer, 0, buffer.Length));
            }
        }
    }
}
