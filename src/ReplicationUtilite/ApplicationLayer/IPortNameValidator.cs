namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Интерфейс валидации имени порта.
/// </summary>
public interface IPortNameValidator
{
    /// <summary>
    /// Checks a serial port name.
    /// </summary>
    void Validate(string portName);
}
