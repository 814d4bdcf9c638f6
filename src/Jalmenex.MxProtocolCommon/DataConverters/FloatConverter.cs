/*
 * Converts between raw register bytes and doubles. It reads 2- and 3-byte values as the high bytes
 * of an IEEE single, so the missing low mantissa bytes are zero.
 */
namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер вещественного числа стандарта IEEE 754
/// </summary>
public class FloatConverter : IModbusValueConverter<double>
{
    /// <summary>
    /// Количество байт
    /// </summary>
    private readonly int _dataLength;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт </param>
    public FloatConverter(int dataLength)
    {
        _dataLength = dataLength;
    }

    public double Convert(byte[] rawValue)
    {
        switch (_dataLength)
        {
            case 2:
                // Example: raw {0x80, 0x3F} becomes {0, 0, 0x80, 0x3F}, which BitConverter reads
                // as 1.0 on a little-endian machine.
                return BitConverter.ToSingle(new byte[] { 0, 0, rawValue[0], rawValue[1] }, 0);
            case 3:
                return BitConverter.ToSingle(new byte[] { 0, rawValue[0], rawValue[1], rawValue[2] }, 0);
            case 4:
                return BitConverter.ToSingle(rawValue, 0);
            case 8:
                return BitConverter.ToDouble(rawValue, 0);
            default:
                throw new ArgumentOutOfRangeException(ProtocolValueTypes.Float.ToString());
        }
    }

    public byte[] ConvertBack(double value)
    {
        if (_dataLength < 5)
            return BitConverter.GetBytes((float)value).Skip(4 - _dataLength).ToArray();
        return BitConverter.GetBytes(value);
    }

    public double Update(byte[] rawValue, double oldValue) => Convert(rawValue);
}
