/*
 * Encrypts a text with Rijndael in CBC mode, using a key and IV held in the method, and returns
 * the ciphertext as Base64. The string is written through a StreamWriter into a CryptoStream over
 * a MemoryStream. Closing the writer and the stream flushes the final padded block before the
 * bytes are read. On an exception inside the try, the message is printed and null is returned.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;
using System.Windows;

namespace EvreVik.classWebServiceRestFull
{
    public class classWebCripto
    {
        App app = Application.Current as App;

        public static string EncryptPasswordForWordpressPlugin(string message)
        {
            // Chave de 32 Bytes
            string key = "KEY_PLACEHOLDER_0000000000000000";

            // String de 32 Bytes = 256 Bits
            string iv = "IV_PLACEHOLDER_00000000000000000";

            byte[] bkey = System.Text.Encoding.UTF8.GetBytes(key);
            byte[] biv = System.Text.Encoding.UTF8.GetBytes(iv);

            string enString = null;

            RijndaelManaged rijndaelCipher = new RijndaelManaged();
            // A 256-bit block requires a 32-byte IV. The key bytes must be 16, 24 or 32 long, or
            // assigning Key throws before the try block is entered.
            rijndaelCipher.BlockSize = 256;

            rijndaelCipher.Key = bkey;
            rijndaelCipher.IV = biv;
            rijndaelCipher.Mode = CipherMode.CBC;

            try {
                MemoryStream encryptedStream = new MemoryStream();

                using (CryptoStream cryptoStream = new CryptoStream(encryptedStream, rijndaelCipher.CreateEncryptor(bkey, biv), CryptoStreamMode.Write))
                {
                    using (StreamWriter encryptWriter = new StreamWriter(cryptoStream))
                    {
                        encryptWriter.Write(message);
                        encryptWriter.Close();
                    }
                    cryptoStream.Close();
                }

                // MemoryStream.ToArray still works after the CryptoStream has closed the
                // underlying stream, so the ciphertext can be read here.
                byte[] encrypt = encryptedStream.ToArray();
                enString = Convert.ToBase64String(encrypt);
                encryptedStream.Close();

            }
            catch (Exception e) {
                Console.WriteLine("An error occurred: {0}", e.Message);
            }
            finally
            {
                rijndaelCipher.Clear();
            }

            return enString;
        }
    }
}
