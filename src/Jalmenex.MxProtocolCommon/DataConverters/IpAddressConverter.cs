/*
 * Converts IPv4 addresses stored with their bytes reversed; for example, raw {1, 0, 168, 192}
 * reads as 192.168.0.1.
 */
using System.Net;

namespace Jalmenex.MxProtocolCommon.DataConverters;

/// <summary>
/// Конвертер IP адреса
/// </summary>
public class IpAddressConverter : BaseSimpleTypeConverter<IPAddress>
{
    /// <summary>
    /// Конструктор
    /// </summary>
    public IpAddressConverter() : base(4) { }

    public override IPAddress Convert(byte[] rawValue)
    {
        return new IPAddress(rawValue.Reverse().ToArray());
    }

    public override byte[] ConvertBack(IPAddress value)
    {
        // Reversed again so that it mirrors Convert.
        return value.GetAddressBytes().Reverse().ToArray();
    }
}
