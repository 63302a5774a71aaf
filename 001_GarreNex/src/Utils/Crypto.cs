/*
 * Encrypts and decrypts strings with AES, using a key derived from a shared secret by PBKDF2
 * (Rfc2898DeriveBytes) over the fixed _salt, so both methods get the same key from the same
 * secret. EncryptStringAES writes a 4-byte IV length, the random IV and the ciphertext into one
 * buffer, Base64-encodes it and puts prefixResult in front. DecryptStringAES strips the prefix,
 * decodes the Base64, reads the IV back through ReadByteArray and decrypts the rest. Callers must
 * pass the same secret and prefix to both methods.
 */
using System;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace GarreNex.Utils
{
    public class Crypto
    {
        /// <summary>
        /// Read by both methods; changing these bytes changes every derived key, so text encrypted
        /// before the change could no longer be decrypted.
        /// </summary>
        private static byte[] _salt = Encoding.ASCII.GetBytes("REPLACE_WITH_SALT_OF_32_BYTES_OR_MORE");

        /// <summary>
        /// Method to generate the Key and IV needed for encryption. We are not setting the parameters for the Aes object.
        /// It uses PBKDF2.
        /// </summary>
        public static string EncryptStringAES(string plainText, string sharedSecret,string prefixResult)
        {
            // Empty strings are rejected as well as null, both with ArgumentNullException, so an
            // empty string can't be encrypted.
            if (string.IsNullOrEmpty(plainText))
            {
                throw new ArgumentNullException("plainText");
            }

            if (string.IsNullOrEmpty(sharedSecret))
            {
                throw new ArgumentNullException("sharedSecret");
            }

            if (string.IsNullOrEmpty(prefixResult))
            {
                throw new ArgumentNullException("prefixResult");
            }

            string outStr = null;                       // Encrypted string to return
            using (Aes aesAlg = Aes.Create())                      // Aes object used to encrypt the data.
            {
                try
                {
                    Rfc2898DeriveBytes pwdBytes = new Rfc2898DeriveBytes(sharedSecret, _salt);
                    // Aes defaults to a 256-bit key, so 32 bytes are taken from PBKDF2. The IV is
                    // the random one Aes.Create generated, so encrypting the same text twice gives
                    // different output.
                    aesAlg.Key = pwdBytes.GetBytes(aesAlg.KeySize / 8);
                    ICryptoTransform encryptor = aesAlg.CreateEncryptor(aesAlg.Key, aesAlg.IV);

                    using (MemoryStream msEncrypt = new MemoryStream())
                    {
                        // The buffer holds a 4-byte IV length in the machine's byte order, then
                        // the IV (16 bytes for AES), then the ciphertext. For plainText "hi", the
                        // two UTF-8 bytes pad to one 16-byte block, so 4+16+16 = 36 bytes become
                        // 48 Base64 characters before the prefix is added.
                        msEncrypt.Write(BitConverter.GetBytes(aesAlg.IV.Length), 0, 4); //prepend the IV
                        msEncrypt.Write(aesAlg.IV, 0, aesAlg.IV.Length);
                        using (CryptoStream csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                        {
                            using (StreamWriter swEncrypt = new StreamWriter(csEncrypt))
                            {

                                swEncrypt.Write(plainText);
                            }
                        }
                        // ToArray runs after the CryptoStream is disposed, because disposing it
                        // writes the final padded block; reading before that would lose the block.
                        // A closed MemoryStream still allows ToArray.
                        outStr = Convert.ToBase64String(msEncrypt.ToArray());
                    }
                }
                finally
                {
                    if (aesAlg != null)
                        aesAlg.Clear();
                }
            }

            outStr = prefixResult + outStr;

            return outStr;
        }

        public static string DecryptStringAES(string cipherText, string sharedSecret, string prefixResult)
        {
            if (string.IsNullOrEmpty(cipherText))
            {
                throw new ArgumentNullException("cipherText");
            }

            if (string.IsNullOrEmpty(sharedSecret))
            {
                throw new ArgumentNullException("sharedSecret");
            }

            if (string.IsNullOrEmpty(prefixResult))
            {
                throw new ArgumentNullException("prefixResult");
            }

            // Replace removes every occurrence of prefixResult, not only a leading one; text
            // without the prefix passes through unchanged.
            cipherText = cipherText.Replace(prefixResult, "");

            RijndaelManaged aesAlg = null;              // RijndaelManaged object used to decrypt the data.

            // Declare the string used to hold
            // the decrypted text.
            string plaintext = null;

            try
            {
                Rfc2898DeriveBytes pwdBytes = new Rfc2898DeriveBytes(sharedSecret, _salt);

                // Create a new MemoryStream using the passed
                // array of encrypted data.
                using (MemoryStream msDecrypt = new MemoryStream(Convert.FromBase64String(cipherText)))
                {
                    aesAlg = new RijndaelManaged();
                    // RijndaelManaged defaults to a 256-bit key and a 128-bit block, matching the
                    // Aes used to encrypt, so the same 32 derived bytes decrypt the data.
                    aesAlg.Key = pwdBytes.GetBytes(aesAlg.KeySize / 8);
                    // This moves the stream past the length and the IV, so the CryptoStream reads
                    // only ciphertext.
                    aesAlg.IV = ReadByteArray(msDecrypt);
                    ICryptoTransform decryptor = aesAlg.CreateDecryptor(aesAlg.Key, aesAlg.IV);

                    using (CryptoStream csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Read))
                    {
                        using (StreamReader srDecrypt = new StreamReader(csDecrypt))
                        {

                            // Read the decrypted bytes from the decrypting stream
                            // and place them in a string.
                            plaintext = srDecrypt.ReadToEnd();
                        }
                    }
                }
            }
            finally
            {
                // Clear the RijndaelManaged object.
                if (aesAlg != null)
                    aesAlg.Clear();
            }

            return plaintext;
        }

        /// <summary>
        /// Reads an Int32 length prefix, then exactly that many bytes. Any read that returns fewer
        /// bytes than asked for is treated as bad formatting and throws SystemException.
        /// </summary>
        private static byte[] ReadByteArray(Stream s)
        {
            byte[] rawLength = new byte[sizeof(int)];
            if (s.Read(rawLength, 0, rawLength.Length) != rawLength.Length)
            {
                throw new SystemException("Stream did not contain properly formatted byte array");
            }

            byte[] buffer = new byte[BitConverter.ToInt32(rawLength, 0)];
            if (s.Read(buffer, 0, buffer.Length) != buffer.Length)
            {
                throw new SystemException("Did not read byte array properly");
            }

            return buffer;
        }
    }
}
