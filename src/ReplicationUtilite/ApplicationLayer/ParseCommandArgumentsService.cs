/*
 * Turns the silent mode's arguments into settings. Leading dashes, em dashes and slashes are
 * stripped, the "silent" flag is dropped, and each "name=value" pair is sent by its lower-cased
 * name to the device, the serial port, the connection-settings helper or the project's password
 * store. A malformed pair, unknown name, out-of-range number or bad enum text throws
 * InvalidOperationException with the wrong-arguments message. No arguments at all, or no
 * connection type at the end, throws with the wrong-count message. Settings applied before a
 * failure stay applied.
 */
using System.Globalization;
using System.IO.Ports;
using System.Net;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Applies the silent mode's name=value arguments to the device, the serial port and the project.
/// Serial and Ethernet settings exclude each other.
/// </summary>
public sealed class ParseCommandArgumentsService
{
    private readonly Device _device;
    private readonly SerialPort _serialPort;
    private readonly IResourcesRepository _resourcesRepository;
    private readonly IPortNameValidator _portNameValidator;
    private readonly ChangeConnectionSettingsService _changeConnectionSettings = new ChangeConnectionSettingsService();

    public ParseCommandArgumentsService(Device device, SerialPort serialPort, IResourcesRepository resourcesRepository,
        IPortNameValidator portNameValidator)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
        _portNameValidator = portNameValidator ?? throw new ArgumentNullException(nameof(portNameValidator));
    }

    public void ApplyCommandArgumentsSettings(IEnumerable<string> commandArguments)
    {
        // TrimStart removes any run of these characters, so "--baudrate=9600" and "/baudrate=9600"
        // both become "baudrate=9600". "-SILENT" is dropped too, since the comparison ignores
        // case.
        var arguments = commandArguments
            .Select(item => item.TrimStart('-', '—', '/'))
            .Where(item => !string.Equals(item, "silent", StringComparison.OrdinalIgnoreCase))
            .ToList();
        if (arguments.Count == 0) throw new InvalidOperationException(Resources.WrongCountCommandArguments);

        // Nothing is chosen until the arguments choose it, so that the first serial or Ethernet
        // setting decides and a setting of the other kind is refused.
        _device.ConnectionType = ConnectionType.None;
        foreach (var argument in arguments)
        {
            var separator = argument.IndexOf('=');
            // A separator at -1 means there is no '=', at 0 the name is empty, and at the last
            // position the value is empty; "=5" and "address=" are all refused.
            if (separator <= 0 || separator == argument.Length - 1)
                throw new InvalidOperationException(Resources.WrongCommandLineArguments);
            // Only the name is lower-cased, so names match in any case while values such as the
            // password keep theirs.
            Apply(argument.Substring(0, separator).Trim().ToLowerInvariant(), argument.Substring(separator + 1).Trim());
        }

        // The check comes after the whole list, so a connection type set anywhere in it counts.
        if (_device.ConnectionType == ConnectionType.None)
            throw new InvalidOperationException(Resources.WrongCountCommandArguments);
    }

    private void Apply(string name, string value)
    {
        switch (name)
        {
            case "portname":
                // The port name is checked before it is applied.
                _portNameValidator.Validate(value);
                _changeConnectionSettings.ChangePortName(value, _serialPort, _device);
                break;
            case "connectiontype":
                var connectionType = ParseEnum<ConnectionType>(value);
                // "None" parses as a name but is refused, so it can never satisfy the final check.
                if (connectionType == ConnectionType.None) throw Wrong();
                _device.ConnectionType = connectionType;
                break;
            case "baudrate":
                _changeConnectionSettings.ChangeBaudRate(ParseInt(value, 1, int.MaxValue), _serialPort, _device);
                break;
            case "parity":
                _serialPort.Parity = ParseEnum<Parity>(value);
                break;
            case "readtimeout":
                _serialPort.ReadTimeout = ParseInt(value, 1, int.MaxValue);
                break;
            case "writetimeout":
                _serialPort.WriteTimeout = ParseInt(value, 1, int.MaxValue);
                break;
            case "address":
                // A device address is accepted only from 1 to 255.
                _changeConnectionSettings.ChangeAddress(ParseInt(value, 1, 255), _device);
                break;
            case "ipport":
                // The IP port goes straight onto the device, without the connection-settings
                // helper.
                _device.IpPort = ParseInt(value, 1, 65535);
                break;
            case "ipaddress":
                // The text is parsed only to check it, and the string as given is what gets
                // stored.
                if (!IPAddress.TryParse(value, out _)) throw Wrong();
                _changeConnectionSettings.ChangeIpAddress(value, _device);
                break;
            case "password":
                // The password is stored as given, after the surrounding whitespace is trimmed.
                _resourcesRepository.StorePassword(value);
                break;
            default:
                throw Wrong();
        }
    }

    private static int ParseInt(string value, int min, int max)
    {
        // Uses the invariant culture with an inclusive range, so "+9600" passes for baudrate while
        // "9 600" and "0" are refused.
        return int.TryParse(value, NumberStyles.Integer, CultureInfo.InvariantCulture, out var result) &&
               result >= min && result <= max
            ? result
            : throw Wrong();
    }

    private static T ParseEnum<T>(string value) where T : struct
    {
        // Numeric text is refused first because Enum.TryParse would accept any integer, even an
        // undefined one such as "7" for Parity. Names match in any case: "even" gives Parity.Even.
        return !int.TryParse(value, out _) && Enum.TryParse<T>(value, true, out var result) ? result : throw Wrong();
    }

    /// <summary>
    /// Returns a new exception rather than throwing it, so `throw Wrong()` also works in expression
    /// positions such as the conditional in ParseInt.
    /// </summary>
    private static InvalidOperationException Wrong() => new InvalidOperationException(Resources.WrongCommandLineArguments);
}
