namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер значений типа <see cref="DateTime"/>, представляющего дату и высокую точность
/// </summary>
public class DateTimeConverter : BaseSimpleTypeConverter<DateTime>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт, которое описывает конвертируемые данные </param>
    public DateTimeConverter(int dataLength) : base(dataLength) { }

    /// <summary>
    /// The raw value is whole seconds since ProtocolConstants.ProtocolStartTime, read unsigned.
    /// </summary>
    public override DateTime Convert(byte[] rawValue)
    {
        ulong sec = ConvertUnsigned(rawValue);

        return ProtocolConstants.ProtocolStartTime.AddSeconds(sec);
    }

    /// <summary>
    /// The ulong cast drops fractional seconds. value must not precede ProtocolStartTime.
    /// </summary>
    public override byte[] ConvertBack(DateTime value)
    {
        //мы игнорируем высокую точность
        ulong dateToWrite = (ulong)value.Subtract(ProtocolConstants.ProtocolStartTime).TotalSeconds;
        return ConvertBackUnsigned(dateToWrite);
    }
}
