namespace ReplicationUtilite.DomainLayer;

/// <summary>
/// What the device says it is: its name (dev) and firmware version (ver).
/// </summary>
public sealed class DeviceIdentification : ValueObject<DeviceIdentification>
{
    public DeviceIdentification(string devValue, string verValue)
    {
        DevValue = devValue;
        VerValue = verValue;
    }

    public string DevValue { get; }

    public string VerValue { get; }

    protected override IEnumerable<object> GetEqualityAttributes()
    {
        yield return DevValue;
        yield return VerValue;
    }
}
