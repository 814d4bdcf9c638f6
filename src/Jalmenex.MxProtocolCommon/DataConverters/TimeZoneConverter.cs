namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер значений типа <see cref="TimeZoneInfo"/>
/// </summary>
public class TimeZoneConverter : BaseSimpleTypeConverter<TimeZoneInfo>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    /// <param name="dataLength"> Количество байт, которое описывает конвертируемые данные </param>
    public TimeZoneConverter(int dataLength) : base(dataLength) { }

    public override TimeZoneInfo Convert(byte[] rawValue)
    {
        // The raw value is a signed UTC offset in minutes. The first system zone with that base
        // offset is returned, or Utc if none matches, so the zone's identity is not kept.
        long minutes = ConvertSigned(rawValue);
        return TimeZoneInfo.GetSystemTimeZones().FirstOrDefault(tz => tz.BaseUtcOffset == TimeSpan.FromMinutes(minutes)) ?? TimeZoneInfo.Utc;
    }

    public override byte[] ConvertBack(TimeZoneInfo value)
    {
        // Fractional minutes are rounded by Convert.ToInt64.
        long minutes = System.Convert.ToInt64(value.BaseUtcOffset.TotalMinutes);
        return ConvertBackSigned(minutes);
    }
}
