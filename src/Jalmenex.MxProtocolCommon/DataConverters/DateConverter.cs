namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер значений типа <see cref="System.DateTime"/>, представляющего только дату
/// </summary>
public class DateConverter : BaseSimpleTypeConverter<DateTime>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт, которое описывает конвертируемые данные </param>
    public DateConverter(int dataLength) : base(dataLength) { }

    public override DateTime Convert(byte[] rawValue)
    {
        ulong secs = ConvertUnsigned(rawValue);
        return ProtocolConstants.ProtocolStartTime.AddSeconds(secs).Date;
    }

    public override byte[] ConvertBack(DateTime value)
    {
        //мы игнорируем высокую точность
        ulong dateToWrite = (ulong)value.Subtract(ProtocolConstants.ProtocolStartTime).TotalSeconds;
        return ConvertBackUnsigned(dateToWrite);
    }
}
