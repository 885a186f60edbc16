using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace AlbeDex
{
    /// <summary>
    /// Symmetric (Rijndael) encryption of text into base64 text, with a key derived from a pass
    /// phrase, a salt, a hash algorithm and a number of iterations.
    /// </summary>
    public class NSEncryption
    {
        static ICryptoTransform Transform(bool encrypt, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            PasswordDeriveBytes password = new PasswordDeriveBytes(passPhrase, Encoding.ASCII.GetBytes(saltValue), hashAlgorithm, passwordIterations);
            byte[] key = password.GetBytes(keySize / 8);
            RijndaelManaged cipher = new RijndaelManaged();
            cipher.Mode = CipherMode.CBC;
            byte[] iv = Encoding.ASCII.GetBytes(initVector);
            return encrypt ? cipher.CreateEncryptor(key, iv) : cipher.CreateDecryptor(key, iv);
        }

        public static string Encrypt(string plainText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            byte[] plain = Encoding.UTF8.GetBytes(plainText);
            using (ICryptoTransform t = Transform(true, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
                return Convert.ToBase64String(t.TransformFinalBlock(plain, 0, plain.Length));
        }

        public static string Decrypt(string cipherText, string passPhrase, string saltValue, string hashAlgorithm, int passwordIterations, string initVector, int keySize)
        {
            if (string.IsNullOrEmpty(cipherText))
                return "";
            byte[] cipher = Convert.FromBase64String(cipherText);
            using (ICryptoTransform t = Transform(false, passPhrase, saltValue, hashAlgorithm, passwordIterations, initVector, keySize))
                return Encoding.UTF8.GetString(t.TransformFinalBlock(cipher, 0, cipher.Length));
        }

        /// <summary>
        /// Combines a key and a text into the text used as a pass phrase or salt.
        /// </summary>
        public static string SLMix(string key, string text)
        {
            return key + text;
        }
    }
}
