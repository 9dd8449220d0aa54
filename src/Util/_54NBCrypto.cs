/*
 * Wraps AES in CBC mode with zero padding, taking keys and IVs as UTF-8 strings and producing
 * ciphertext as uppercase hex. The IV is a 16-character string, either passed in or built from
 * random bytes mapped onto hex characters, so an IV passed in must encode to 16 bytes. The first
 * Encrypt uses the constructor's IV; each later Encrypt on the same instance replaces it with a
 * new random one, which GetIV and its substring helpers then return.
 */
using System;
using System.Security.Cryptography;
using System.Linq;
using System.Text;

namespace GallaZa.Util
{
    class _54NBCrypto
    {
        const string chars = "ABCDEF0123456789";
        public const int IV_LENGTH = 16;

        public AesCryptoServiceProvider Aes { get => aes; }

        AesCryptoServiceProvider aes = new AesCryptoServiceProvider();
        static readonly RNGCryptoServiceProvider rng = new RNGCryptoServiceProvider();
        /// <summary>
        /// False until the first Encrypt, so the constructor's IV is used for one message before
        /// being replaced.
        /// </summary>
        bool encrypted = false;

        public _54NBCrypto(string iv, string key)
        {
            aes.BlockSize = 128;
            aes.KeySize = 128;

            if(iv==null)
                aes.IV = Encoding.UTF8.GetBytes(RandomIV());
            else
                aes.IV = Encoding.UTF8.GetBytes(iv);

            if(key!=null)
                aes.Key = Encoding.UTF8.GetBytes(key);

            aes.Mode = CipherMode.CBC;
            // Zero padding is not stripped by Decrypt, so results can end in NUL characters; e.g.
            // 5 bytes of text encrypt to one 16-byte block, 32 hex characters.
            aes.Padding = PaddingMode.Zeros;
        }

        public _54NBCrypto() : this(null, null)
        {

        }

        public string Encrypt(string text, string key)
        {
            aes.Key = Encoding.UTF8.GetBytes(key);
            // Each later message gets a fresh random IV, so no two messages share one; GetIV
            // returns the IV of the last message.
            if (encrypted)
                aes.IV = Encoding.UTF8.GetBytes(RandomIV());
            encrypted = true;
            byte[] buffer = Encoding.UTF8.GetBytes(text);
            using (var encryptor = aes.CreateEncryptor())
            {
                // Two hex characters per byte with the dashes removed; e.g. 20 bytes of text pad
                // to 32 bytes and give 64 characters.
                return BitConverter.ToString(encryptor.TransformFinalBlock(buffer, 0, buffer.Length)).Replace("-", "");
            }
        }

        /// <summary>
        /// A null key keeps the current key, and the current IV is always used; returns null on bad
        /// hex or a CryptographicException.
        /// </summary>
        public string Decrypt(string text,string key)
        {
            if (key != null)
                aes.Key = Encoding.UTF8.GetBytes(key);

            byte[] buffer = null;
            
            try
            {
                // An odd-length string loses its last character; a non-hex pair or null text
                // throws here and gives null.
                buffer = HexToBytes(text);
            }
            catch
            {
                return null;
            }


            using (var decryptor = aes.CreateDecryptor())
            {
                try
                {
                    byte[] raw = decryptor.TransformFinalBlock(buffer, 0, buffer.Length);
                    return Encoding.UTF8.GetString(raw);
                }
                catch (CryptographicException)
                {
                    return null;
                }
            }
        }

        public string Decrypt(string text)
        {
            return this.Decrypt(text, null);
        }

        private byte[] HexToBytes(string hex)
        {
            hex = hex.Replace("-", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }


        public string GetIV()
        {
            return Encoding.UTF8.GetString(aes.IV);
        }

        private static string RandomIV()
        {
            byte[] randomBytes = new byte[IV_LENGTH];
            rng.GetBytes(randomBytes);
            // Each random byte picks one of the 16 characters by b % 16; 256 is a multiple of 16,
            // so every character is equally likely.
            return new string(randomBytes.Select(b => chars[b % chars.Length]).ToArray());
        }

        public string GetIVLeftChars()
        {
            // The three helpers return IV characters 0–3, 12–15 and 4–11, together covering all
            // 16.
            return this.GetIV().Substring(0,4);
        }

        public string GetIVRightChars()
        {
            return this.GetIV().Substring(GetIV().Length-4, 4);
        }
        public string GetIVMiddleChars()
        {
            return this.GetIV().Substring(4, 8);
        }
    }
}
