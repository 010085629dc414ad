using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace ViewModel
{
    /// <summary>
    /// Reversible encryption of the secrets the program stores and reads back (passwords of e-mail,
    /// certificate and users, bank and PIX credentials, CSC tokens): AES-256 in CBC mode, a fresh
    /// random IV in front of each ciphertext, the whole written as Base64. The key is held here.
    /// HashSHA1 gives the SHA-1 digest the NFC-e QR code carries.
    /// </summary>
    public class Criptografia
    {
        private static readonly byte[] chave = SHA256Hash("ViewModel.Criptografia|chave de armazenamento local");

        private static byte[] SHA256Hash(string texto)
        {
            using (SHA256 sha = SHA256.Create())
            {
                return sha.ComputeHash(Encoding.UTF8.GetBytes(texto));
            }
        }

        /// <summary>Encrypts text; null or empty text comes back as it is.</summary>
        public string Encrypt(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return texto;
            using (Aes aes = Aes.Create())
            {
                aes.Key = chave;
                aes.GenerateIV();
                using (MemoryStream ms = new MemoryStream())
                {
                    ms.Write(aes.IV, 0, aes.IV.Length);
                    using (CryptoStream cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write))
                    {
                        byte[] dados = Encoding.UTF8.GetBytes(texto);
                        cs.Write(dados, 0, dados.Length);
                    }
                    return Convert.ToBase64String(ms.ToArray());
                }
            }
        }

        /// <summary>Decrypts what Encrypt wrote; null or empty text comes back as it is.</summary>
        public string Decrypt(string texto)
        {
            if (string.IsNullOrEmpty(texto)) return texto;
            byte[] dados = Convert.FromBase64String(texto);
            using (Aes aes = Aes.Create())
            {
                aes.Key = chave;
                byte[] iv = new byte[aes.BlockSize / 8];
                Array.Copy(dados, iv, iv.Length);
                aes.IV = iv;
                using (MemoryStream ms = new MemoryStream(dados, iv.Length, dados.Length - iv.Length))
                using (CryptoStream cs = new CryptoStream(ms, aes.CreateDecryptor(), CryptoStreamMode.Read))
                using (StreamReader sr = new StreamReader(cs, Encoding.UTF8))
                {
                    return sr.ReadToEnd();
                }
            }
        }

        /// <summary>SHA-1 of the UTF-8 text as 40 upper-case hexadecimal digits.</summary>
        public string HashSHA1(string texto)
        {
            using (SHA1 sha = SHA1.Create())
            {
                byte[] hash = sha.ComputeHash(Encoding.UTF8.GetBytes(texto ?? ""));
                StringBuilder sb = new StringBuilder(hash.Length * 2);
                foreach (byte b in hash) sb.Append(b.ToString("X2"));
                return sb.ToString();
            }
        }
    }
}
