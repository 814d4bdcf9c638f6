namespace ReplicationUtilite.DomainLayer;

/// <summary>
/// A serial port of the machine and its description.
/// </summary>
public sealed class Port
{
    public Port(string name, string description)
    {
        Name = name;
        Description = description;
    }

    public string Name { get; }

    public string Description { get; }
}
