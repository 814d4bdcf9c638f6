namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер потока данных
/// </summary>
public class StreamConverter : IModbusValueConverter<object>
{
    /// <summary>
    /// Конвертирует сырые данные модбаса в тип
    /// </summary>
    /// <param name="rawValue"> Сырые данные модбаса </param>
    /// <returns> Значение приведённое к типу </returns>
    public object Convert(byte[] rawValue)
    {
        // Read-only: returns hex text such as "0A-FF". ConvertBack and Update always throw
        // NotSupportedException.
        return BitConverter.ToString(rawValue);
    }

    /// <summary>
    /// Конвертирует данные в сырые данные модбаса
    /// </summary>
    /// <param name="value"> Данные </param>
    /// <returns> Сырые данные модбаса </returns>
    public byte[] ConvertBack(object value)
    {
        throw new NotSupportedException();
    }

    public object Update(byte[] rawValue, object oldValue)
    {
        throw new NotSupportedException();
    }
}
