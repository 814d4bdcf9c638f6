/*
 * Encrypts and decrypts device file bytes with a user password, with PaddingMode.None unless the
 * caller chooses otherwise.
 */
using System.Security.Cryptography;

namespace Jalmenex.MxProtocolCommon.Cryptography;

/// <summary>
/// Шифрование файлов устройства паролем пользователя
/// </summary>
public interface ICrypter
{
    byte[] Encrypt(byte[] plainData, string userPassword, PaddingMode padding = PaddingMode.None);

    byte[] Decrypt(byte[] cipherData, string userPassword, PaddingMode padding = PaddingMode.None);
}
