using System;
using System.Security.Cryptography;
using System.Text;
using UnityEngine;

public static class Crypto
{
    // The IV must match the block size (128 bits by default), so it is 16 bytes long.
    private static readonly byte[] IVa = { 0x0b, 0x0c, 0x0d, 0x0e, 0x0f, 0x11, 0x11, 0x12, 0x13, 0x14, 0x0e, 0x16, 0x17, 0x18, 0x19, 0x20 };

    // Encrypt a string using Rijndael.
    // A valid key must be provided.
    public static string Encrypt(string toEncrypt, byte[] keyArray)
    {
        try
        {
            // A null input throws here and, like any failure, ends in a logged error and a null
            // result.
            byte[] toEncryptArray = Encoding.UTF8.GetBytes(toEncrypt);

            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                // Set the key and mode, then create an encryption transform.
                rijndael.Key = keyArray;
                // The Key setter above throws unless the key is 16, 24 or 32 bytes long.
                rijndael.Mode = CipherMode.CBC;
                // Decrypt uses the same IVa, so only text encrypted here with the same key
                // decrypts.
                ICryptoTransform transform = rijndael.CreateEncryptor(keyArray, IVa);
                // Encrypt and return the encrypted array as a Base64 string.
                byte[] result = transform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                transform.Dispose();
                return Convert.ToBase64String(result, 0, result.Length);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return null;
        }
    }

    // Decrypt a string using Rijndael.
    // A valid key must be provided.
    public static string Decrypt(string toDecrypt, byte[] keyArray)
    {
        try
        {
            // Input must be Base64 of whole 16-byte blocks; a wrong key usually fails the padding
            // check and returns null.
            byte[] toEncryptArray = Convert.FromBase64String(toDecrypt);

            using (RijndaelManaged rijndael = new RijndaelManaged())
            {
                // Set the key and mode, then create a decryption transform.
                rijndael.Key = keyArray;
                rijndael.Mode = CipherMode.CBC;
                ICryptoTransform transform = rijndael.CreateDecryptor(keyArray, IVa);
                // Decrypt and return the results.
                byte[] resultArray = transform.TransformFinalBlock(toEncryptArray, 0, toEncryptArray.Length);
                transform.Dispose();
                return Encoding.UTF8.GetString(resultArray);
            }
        }
        catch (Exception e)
        {
            Debug.LogError(e);
            return null;
        }
    }
}
