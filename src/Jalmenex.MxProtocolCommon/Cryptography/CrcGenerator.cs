namespace Jalmenex.MxProtocolCommon.Cryptography;

/// <summary>
/// Reflected CRC-32: with 0xEDB88320 / 0xFFFFFFFF it is the usual CRC-32 (the result is complemented),
/// so "123456789" gives 0xCBF43926.
/// </summary>
public class CrcGenerator
{
    public uint Compute(uint polynomial, uint initial, byte[] data)
    {
        uint crc = initial;
        foreach (var b in data)
        {
            crc ^= b;
            for (int i = 0; i < 8; i++)
                crc = (crc & 1) != 0 ? (crc >> 1) ^ polynomial : crc >> 1;
        }
        return ~crc;
    }
}
