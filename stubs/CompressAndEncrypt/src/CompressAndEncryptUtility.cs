// Stand-in for the product's CompressAndEncrypt library, which is not in this repository: a working
// replacement of the calls made here. Data is GZip-compressed, then AES-encrypted with a fixed key of
// this stand-in (the random IV goes first in the output); DecryptAndDecompress undoes both.
using System.IO;
using System.IO.Compression;
using System.Security.Cryptography;

namespace CompressAndEncrypt
{
    public static class CompressAndEncryptUtility
    {
        private static readonly byte[] arrKey = System.Text.Encoding.ASCII.GetBytes("EltaToStandInKeyForCompressEncry");

        /// <summary>
        /// Compresses the bytes, then encrypts them (the inverse of DecryptAndDecompress).
        /// </summary>
        public static byte[] CompressAndEncryptBytes(byte[] arrData)
        {
            using (MemoryStream msCompressed = new MemoryStream())
            {
                using (GZipStream objZip = new GZipStream(msCompressed, CompressionMode.Compress, true))
                    objZip.Write(arrData, 0, arrData.Length);
                using (Aes objAes = Aes.Create())
                using (MemoryStream msOut = new MemoryStream())
                {
                    objAes.Key = arrKey;
                    objAes.GenerateIV();
                    msOut.Write(objAes.IV, 0, objAes.IV.Length);
                    using (CryptoStream objCrypto = new CryptoStream(msOut, objAes.CreateEncryptor(), CryptoStreamMode.Write))
                        objCrypto.Write(msCompressed.ToArray(), 0, (int)msCompressed.Length);
                    return msOut.ToArray();
                }
            }
        }

        /// <summary>
        /// Decrypts the bytes, then decompresses them.
        /// </summary>
        public static byte[] DecryptAndDecompress(byte[] arrData)
        {
            using (Aes objAes = Aes.Create())
            {
                byte[] arrIV = new byte[objAes.BlockSize / 8];
                System.Array.Copy(arrData, arrIV, arrIV.Length);
                objAes.Key = arrKey;
                objAes.IV = arrIV;
                using (MemoryStream msIn = new MemoryStream(arrData, arrIV.Length, arrData.Length - arrIV.Length))
                using (CryptoStream objCrypto = new CryptoStream(msIn, objAes.CreateDecryptor(), CryptoStreamMode.Read))
                using (GZipStream objZip = new GZipStream(objCrypto, CompressionMode.Decompress))
                using (MemoryStream msOut = new MemoryStream())
                {
                    objZip.CopyTo(msOut);
                    return msOut.ToArray();
                }
            }
        }
    }
}
