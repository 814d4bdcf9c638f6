namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер значимых типов, имеющих переменные константы
/// </summary>
public class EnumConverter : SignedConverter
{
    /// <summary>
    /// Минимальное значение
    /// </summary>
    private readonly long _minimumValue;
    /// <summary>
    /// Максимальное значение
    /// </summary>
    private readonly long _maximumValue;

    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Длина в байтах </param>
    /// <param name="minValue"> Минимальное значение </param>
    /// <param name="maxValue"> Максимальное значение </param>
    public EnumConverter(int dataLength, long minValue, long maxValue) : base(dataLength)
    {
        _minimumValue = minValue;
        _maximumValue = maxValue;
    }

    /// <summary>
    /// Bounds are inclusive and are checked on both read and write. A device value outside them
    /// throws instead of being returned.
    /// </summary>
    public override long Convert(byte[] rawValue)
    {
        long result = base.Convert(rawValue);
        if (result < _minimumValue || result > _maximumValue)
            throw new ArgumentOutOfRangeException(nameof(result));
        return result;
    }

    public override byte[] ConvertBack(long value)
    {
        if (value < _minimumValue || value > _maximumValue)
            throw new ArgumentOutOfRangeException(nameof(value));
        return base.ConvertBack(value);
    }
}
