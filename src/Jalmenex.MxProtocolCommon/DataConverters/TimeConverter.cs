namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер значений типа <see cref="TimeSpan"/>
/// </summary>
public class TimeConverter : BaseSimpleTypeConverter<TimeSpan>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт, которое описывает конвертируемые данные </param>
    public TimeConverter(int dataLength) : base(dataLength) { }

    public override TimeSpan Convert(byte[] rawValue)
    {
        ulong time = ConvertUnsigned(rawValue);
        return TimeSpan.FromSeconds(time);
    }

    public override byte[] ConvertBack(TimeSpan value)
    {
        //мы игнорируем высокую точность
        ulong secondsToWrite = (ulong)value.TotalSeconds;
        return ConvertBackUnsigned(secondsToWrite);
    }
}
