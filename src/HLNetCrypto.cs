/*
 * Encrypts outgoing text and decrypts server replies with AES in ECB mode, PKCS7 padding and the
 * single key in keyCrypto, using Base64 for the text form. Encode may gzip the UTF-8 bytes first
 * and reports that through isCompressed. Decode gunzips only when the response has a non-empty
 * "HL-Ctrl" header.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Text;
using Ionic.Zlib;

public class HLNetCrypto
{
    public HLNetCrypto()
    {
    }

    private static byte[] keyCrypto = System.Convert.FromBase64String("AAAAAAAAAAAAAAAAAAAAAA==");

    public static string Encode(string input, out bool isCompressed)
    {
        isCompressed = false;
        byte[] bytes = System.Text.Encoding.UTF8.GetBytes(input);
        byte[] bytesGZip = bytes;
        bytesGZip = GZipStream.CompressBuffer(bytes);

        byte[] buff = null;

        // Compression is used only when enabled, the input is at least 32 bytes and gzip saves at
        // least a fifth: for 100 input bytes, an 80-byte gzip result is used but an 81-byte one is
        // not.
        if (!CTNet.UseClientCompression || bytesGZip.Length > ((bytes.Length * 80) / 100) || bytes.Length < 32)
        {
            buff = EncryptStringToBytes_Aes(bytes, keyCrypto);
        }
        else
        {
            isCompressed = true;
            buff = EncryptStringToBytes_Aes(bytesGZip, keyCrypto);
        }

        return System.Convert.ToBase64String(buff);
    }

    public static string Decode(HLNetHTTPResponse response)
    {
        string header = response.headers.Get("HL-Ctrl");
        string input = response.Text;

        byte[] buff = System.Convert.FromBase64String(input);

        AesManaged aesManaged = new AesManaged();
        aesManaged.Key = keyCrypto;
        aesManaged.Mode = CipherMode.ECB;
        aesManaged.Padding = PaddingMode.PKCS7;

        ICryptoTransform ct = aesManaged.CreateDecryptor();
        // TransformFinalBlock decrypts and strips padding in one call; gunzipping must come after
        // it because compression was applied before encryption.
        byte[] clearBytes = ct.TransformFinalBlock(buff, 0, buff.Length);

        if (header != null && header.Length > 0) {
            byte[] uncompressed = GZipStream.UncompressBuffer(clearBytes);
            return System.Text.Encoding.UTF8.GetString (uncompressed);
        } else {
            return System.Text.Encoding.UTF8.GetString (clearBytes);
        }
    }


    static byte[] EncryptStringToBytes_Aes(byte[] plain, byte[] Key)
    {
        AesManaged aesManaged = new AesManaged();
        aesManaged.Key = Key;
        aesManaged.Mode = CipherMode.ECB;
        aesManaged.Padding = PaddingMode.PKCS7;

        ICryptoTransform ct = aesManaged.CreateEncryptor();
        byte[] encryptedBytes = ct.TransformFinalBlock(plain, 0, plain.Length);
        return encryptedBytes;
    }

}
