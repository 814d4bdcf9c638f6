/*
 * Protects file data with DES, using a key derived from the password, and frames the data so that
 * decryption can check it. Encrypt zero-pads the data to a multiple of eight bytes, appends the
 * original length and a CRC of the original data, and encrypts the whole with a fixed IV. Decrypt
 * reverses this: it reads the trailer back, trims the padding and rejects the result when the CRC
 * differs. A null or empty password selects DefaultHash as the key instead of GetKeyHash.
 */
using System.Security.Cryptography;
using System.Text;

namespace Jalmenex.MxProtocolCommon.Cryptography;

/// <summary>
/// Де-/шифратор, совместимый с библиотекой mxsrv
/// </summary>
public class MxDesCrypter : ICrypter
{
    private static readonly byte[] DefaultHash = new byte[] { 0x01, 0x23, 0x45, 0x67, 0x89, 0xab, 0xcd, 0xef };

    /// <summary>
    /// Шифрует
    /// </summary>
    /// <param name="plainData"> Данные </param>
    /// <param name="userPassword"> Пароль </param>
    /// <param name="padding"> Тип заполнения для шифрования блочного алгоритма </param>
    /// <returns> Зашифрованные данные </returns>
    public byte[] Encrypt(byte[] plainData, string userPassword, PaddingMode padding = PaddingMode.None)
    {
        var generator = new CrcGenerator();
        // The CRC covers the unpadded input, and Decrypt computes it with the same arguments over
        // the trimmed data; if the two differ, every check fails.
        uint crc = generator.Compute(0xedb88320, 0xffffffff, plainData);
        var bytesToEncrypt = plainData.ToList();
        var oldCount = bytesToEncrypt.Count;
        // Example: 13 bytes get 3 zeros to reach 16, then the 8-byte trailer makes 24, a whole
        // number of DES blocks, as PaddingMode.None requires. Empty input gets no padding and
        // becomes just the trailer.
        while ((bytesToEncrypt.Count % 8) != 0)
        {
            bytesToEncrypt.Add(0);
        }
        // The trailer holds the length and then the CRC, four bytes each in BitConverter byte
        // order; Decrypt reads them from the last eight bytes in the same order.
        bytesToEncrypt.AddRange(BitConverter.GetBytes(oldCount));
        bytesToEncrypt.AddRange(BitConverter.GetBytes(crc));
        var hash = string.IsNullOrEmpty(userPassword) ? DefaultHash : GetKeyHash(userPassword);
        return EncryptToBytes(bytesToEncrypt.ToArray(), hash, Encoding.ASCII.GetBytes("superkey"), padding);
    }

    /// <summary>
    /// Расшифровывает
    /// </summary>
    /// <param name="cipherData"> Данные </param>
    /// <param name="userPassword"> Пароль </param>
    /// <param name="padding"> Тип заполнения для шифрования блочного алгоритма </param>
    /// <returns></returns>
    public byte[] Decrypt(byte[] cipherData, string userPassword, PaddingMode padding = PaddingMode.None)
    {
        var hash = string.IsNullOrEmpty(userPassword) ? DefaultHash : GetKeyHash(userPassword);
        var decryptedData = DecryptFromBytes(cipherData, hash, Encoding.ASCII.GetBytes("superkey"), padding);
        // The decrypted data must be at least eight bytes long: the count comes from the first
        // half of the trailer and the CRC from the last four bytes.
        int data_count = BitConverter.ToInt32(decryptedData.Skip(decryptedData.Length - 8).Take(4).ToArray(), 0);
        uint data_crc = BitConverter.ToUInt32(decryptedData.Skip(decryptedData.Length - 4).ToArray(), 0);
        var result = decryptedData.Take(data_count).ToArray();
        var generator = new CrcGenerator();
        uint computed_crc = generator.Compute(0xedb88320, 0xffffffff, result);
        // With a wrong password the decrypted trailer is effectively meaningless, so this check is
        // usually where a bad password surfaces.
        if (computed_crc != data_crc)
            throw new CryptographicException();
        return result;
    }

    private byte[] EncryptToBytes(byte[] plainData, byte[] key, byte[] iv, PaddingMode padding = PaddingMode.None)
    {
        // Both null and empty arrays throw ArgumentNullException.
        if (plainData is null || plainData.Length == 0)
            throw new ArgumentNullException(nameof(plainData));
        if (key is null || key.Length == 0)
            throw new ArgumentNullException(nameof(key));
        if (iv is null || iv.Length == 0)
            throw new ArgumentNullException(nameof(iv));

        byte[] encrypted;
        using (var des = DES.Create())
        {
            des.Key = key;
            des.IV = iv;
            des.Padding = padding;
            var encryptor = des.CreateEncryptor(des.Key, des.IV);
            using (var msEncrypt = new MemoryStream())
            {
                using (var csEncrypt = new CryptoStream(msEncrypt, encryptor, CryptoStreamMode.Write))
                {
                    csEncrypt.Write(plainData, 0, plainData.Length);
                    // FlushFinalBlock must run before ToArray, or the last block would still be
                    // buffered in the transform and missing from the output.
                    csEncrypt.FlushFinalBlock();
                    encrypted = msEncrypt.ToArray();
                }
            }
        }

        return encrypted;
    }

    private byte[] DecryptFromBytes(byte[] cipherData, byte[] key, byte[] iv, PaddingMode padding = PaddingMode.None)
    {
        if (cipherData is null || cipherData.Length == 0)
            throw new ArgumentNullException(nameof(cipherData));
        if (key is null || key.Length == 0)
            throw new ArgumentNullException(nameof(key));
        if (iv is null || iv.Length == 0)
            throw new ArgumentNullException(nameof(iv));
        using (var des = DES.Create())
        {
            des.Key = key;
            des.IV = iv;
            des.Padding = padding;
            var decryptor = des.CreateDecryptor(des.Key, des.IV);
            using (var msDecrypt = new MemoryStream())
            {
                using (var csDecrypt = new CryptoStream(msDecrypt, decryptor, CryptoStreamMode.Write))
                {
                    csDecrypt.Write(cipherData, 0, cipherData.Length);
                    csDecrypt.FlushFinalBlock();
                    return msDecrypt.ToArray();
                }
            }
        }
    }

    /// <summary>
    /// Builds an 8-byte DES key from the password's code page 1251 bytes. Bytes at even indexes
    /// feed xor1 and bytes at odd indexes feed xor2. Each step adds the byte, then subtracts the
    /// accumulator rotated left by 13 bits, wrapping as unchecked uint arithmetic. For "AB", 'A'
    /// goes to xor1 and 'B' to xor2; the key is xor1's four bytes followed by xor2's.
    /// </summary>
    private static byte[] GetKeyHash(string userPassword)
    {
        uint xor1 = 0, xor2 = 0;
        var passwordBytes = Encoding.GetEncoding(1251).GetBytes(userPassword);
        for (int i = 0; i < passwordBytes.Length; i++)
        {
            xor1 += passwordBytes[i];
            // (x << 13) | (x >> 19) is a 32-bit rotate left by 13.
            xor1 -= (xor1 << 13) | (xor1 >> (32 - 13));
            // This increment and the loop's own together consume two bytes per iteration; the
            // break covers odd-length passwords, whose last byte goes only to xor1.
            i++;
            if (i >= passwordBytes.Length)
                break;
            xor2 += passwordBytes[i];
            xor2 -= (xor2 << 13) | (xor2 >> (32 - 13));
        }
        return BitConverter.GetBytes(xor1).Concat(BitConverter.GetBytes(xor2)).ToArray();
    }
}
