/*
 * Reads raw bytes as an unsigned integer with the first byte least significant, and writes back
 * only the low _dataLength bytes.
 */
namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер беззнакового числа
/// </summary>
public class UnsignedConverter : BaseSimpleTypeConverter<ulong>
{
    public UnsignedConverter(int dataLength) : base(dataLength) { }

    /// <summary>
    /// Uses every byte of rawValue, not only _dataLength bytes.
    /// </summary>
    public override ulong Convert(byte[] rawValue) => ConvertUnsigned(rawValue);

    public override byte[] ConvertBack(ulong value) => ConvertBackUnsigned(value);
}
