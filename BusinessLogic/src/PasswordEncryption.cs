using System;
using System.Security.Cryptography;
using System.Text;

namespace BusinessLogic
{
    /// <summary>
    /// EncryptText and DecryptText must keep the same key derivation, cipher mode and padding. If
    /// any of these changes in one method only, the other can no longer read the stored values.
    /// Changing the constant has the same effect on every value already encrypted.
    /// </summary>
    public static class PasswordEncryption
    {
        private const string Password = "YOUR_ENCRYPTION_KEY";

        /// <summary>
        /// performs encryption using Triple DES algorithm
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string EncryptText(string text)
        {
            byte[] results;
            UTF8Encoding utf8 = new UTF8Encoding();
            // The MD5 digest of the UTF-8 bytes of the constant is 16 bytes long. Triple DES
            // accepts a 16-byte key in its two-key form. The key is recomputed on every call.
            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();

            // Compute the MD5 hash
            byte[] TDESKey = hashProvider.ComputeHash(utf8.GetBytes(Password));
            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
            
            // Assign the MD5 hash as the Key.
            tdesProvider.Key  = TDESKey;

            // Assign the algorithm mode as tested provided by 3DES
            tdesProvider.Mode = CipherMode.ECB;

            // The plain text will be padded till it becomes a string of 64 bits
            tdesProvider.Padding = PaddingMode.PKCS7;
            // A null text throws here, before the try block. With PKCS7 the output is rounded up
            // to the next whole 8-byte block. For example, 5 bytes become 8 bytes of ciphertext,
            // which is 12 Base64 characters. Exactly 8 bytes gain a full padding block and become
            // 16 bytes, which is 24 characters.
            byte[] textToEncrypt = utf8.GetBytes(text);
          
            try
            {
                //Create an Encryptor
                ICryptoTransform cTransform = tdesProvider.CreateEncryptor();
                // Transform the bytes array to encrypt
                results = cTransform.TransformFinalBlock(textToEncrypt, 0, textToEncrypt.Length);

            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // releasing resources
                tdesProvider.Clear();
                hashProvider.Clear();
            }

            // return the encrypted text
            return Convert.ToBase64String(results);
        }

        /// <summary>
        /// performs Decryption
        /// </summary>
        /// <param name="text"></param>
        /// <returns></returns>
        public static string DecryptText(string text)
        {
            byte[] results;

            UTF8Encoding utf8 = new UTF8Encoding();

            MD5CryptoServiceProvider hashProvider = new MD5CryptoServiceProvider();

            // Compute the MD5 hash
            byte[] TDESKey = hashProvider.ComputeHash(utf8.GetBytes(Password));

            TripleDESCryptoServiceProvider tdesProvider = new TripleDESCryptoServiceProvider();
            
            // Assign the MD5 hash as the Key.
            tdesProvider.Key = TDESKey;

            // Assign the algorithm mode as tested provided by 3DES
            tdesProvider.Mode = CipherMode.ECB;

            // The plain text will be padded till it becomes a string of 64 bits
            tdesProvider.Padding = PaddingMode.PKCS7;

            // Input that is not valid Base64 throws a FormatException here, before the try block.
            // In that case the Clear calls in the finally block do not run.
            byte[] textToDecrypt = Convert.FromBase64String(text);

            try
            {
                // Create a Decryptor
                ICryptoTransform cTransform = tdesProvider.CreateDecryptor();
                // Transform the bytes array to decrypt
                results = cTransform.TransformFinalBlock(textToDecrypt, 0, textToDecrypt.Length);

            }
            catch (Exception ex)
            {
                throw;
            }
            finally
            {
                // releasing resources
                tdesProvider.Clear();
                hashProvider.Clear();
            }

            // return decrypted password
            return utf8.GetString(results);
        }
    }
}
