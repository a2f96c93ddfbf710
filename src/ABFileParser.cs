using System;
using System.Text;
using System.Security.Cryptography;
using UnityEngine;

/// <summary>
/// Functions used for parsing an encrypted file
/// </summary>
public static partial class ABFileParser
{
    /// <summary>
    /// Key used for AES algorithm
    /// </summary>
    public static byte[] Key = Encoding.UTF8.GetBytes("KEY_PLACEHOLDER!");

    /// <summary>
    /// Initialisation vector used for AES algorithm
    /// </summary>
    public static byte[] InitialisationVector = Encoding.UTF8.GetBytes("IV_PLACEHOLDER!!");

    /// <summary>
    /// Decode a byte array and return the decoded test string
    /// </summary>
    /// <param name="ciphertext">The byte array to decrypt</param>
    /// <returns>The decrypted string</returns>
    public static string DecryptABTest(byte[] ciphertext)
    {
        string plaintext = null;
        
        // Create an AesManaged object
        // with the specified key and IV.
        using (AesManaged aesAlg = new AesManaged())
        {
            aesAlg.Key = Key;
            // The block size is set before the IV because the IV length is checked against the
            // current block size.
            aesAlg.BlockSize = 128;
            aesAlg.IV = InitialisationVector;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;

            // Create a decrytor to perform the stream transform.
            ICryptoTransform decryptor =
                aesAlg.CreateDecryptor();

            // Removing the PKCS7 padding fails for a wrong key, a wrong IV or truncated input, and
            // that exception reaches the caller. A null array throws on Length.
            plaintext = Encoding.UTF8.GetString(decryptor.TransformFinalBlock(ciphertext, 0, ciphertext.Length));
        }

        return plaintext;
    }

    /// <summary>
    /// Encode a string into a byte array
    /// </summary>
    /// <param name="abtest">The string to encrypt</param>
    /// <returns>The encrypted byte[] array</returns>
    public static byte[] EncryptABTest(string abtest)
    {
        byte[] ciphertext = null;

        // Create an AesManaged object
        // with the specified key and IV.
        using (AesManaged aesAlg = new AesManaged())
        {
            aesAlg.Key = Key;
            aesAlg.BlockSize = 128;
            aesAlg.IV = InitialisationVector;
            aesAlg.Mode = CipherMode.CBC;
            aesAlg.Padding = PaddingMode.PKCS7;

            // Create a encryptor to perform the stream transform.
            ICryptoTransform encryptor =
                aesAlg.CreateEncryptor();

            // A null string throws here. An empty string still encrypts to one full 16-byte
            // padding block.
            byte[] abtestBytes = Encoding.UTF8.GetBytes(abtest);

            // The output is the input rounded up to the next multiple of 16, with at least one pad
            // byte: 20 bytes give 32, and 32 bytes give 48.
            ciphertext = encryptor.TransformFinalBlock(abtestBytes, 0, abtestBytes.Length);
        }

        return ciphertext;
    }

    /// <summary>
    /// Parses a ABTest file containing ABTest as a gibberish string of characters into
    /// string syntax readable by the game.
    /// </summary>
    public static ABTesting.ABObject[] ParseABTestFile(byte[] file)
    {
        // Any failure, including bad padding or a parse exception, returns null instead of
        // throwing.
        try
        {
            // First decode the file into a string
            string unencryptedFile = DecryptABTest(file);

            // Empty decrypted text is treated the same as a failure.
            if (string.IsNullOrEmpty(unencryptedFile))
            {
                return null;
            }

            // Parse the now decrypted XML string into an attibutes string
            return ParseUnencryptedABTestFile(unencryptedFile);
        }
        catch (Exception)
        {
            return null;
        }
    }
}
