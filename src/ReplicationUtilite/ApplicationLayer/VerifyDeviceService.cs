/*
 * Checks that the answering device is the model the resources expect and only then records its
 * identification on the Device. The Jalmenex path reads the identity through the transmitter and
 * compares the model. The Modbus path reads the identity, compares the model, tells the presenter
 * whether the device is password protected and, if it is, checks the entered password. Any failed
 * check throws before the assignment, so Device.Identification keeps its previous value.
 */
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Properties;
using TransportLevel;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Accepts only the device the project is made for (and, over Modbus, with the right password).
/// </summary>
public sealed class VerifyDeviceService : IVerifyDeviceService
{
    private readonly IResourcesRepository _resourcesRepository;
    private readonly IReadDeviceIdentificationService _readDeviceIdentification;
    private readonly IReadJalmenexDeviceIdentificationService _readJalmenexDeviceIdentification;

    public VerifyDeviceService(IResourcesRepository resourcesRepository,
        IReadDeviceIdentificationService readDeviceIdentification,
        IReadJalmenexDeviceIdentificationService readJalmenexDeviceIdentification)
    {
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
        _readDeviceIdentification = readDeviceIdentification ?? throw new ArgumentNullException(nameof(readDeviceIdentification));
        _readJalmenexDeviceIdentification = readJalmenexDeviceIdentification ?? throw new ArgumentNullException(nameof(readJalmenexDeviceIdentification));
    }

    /// <summary>
    /// Exceptions from the reader propagate unchanged, so the caller sees a connection failure and
    /// a model mismatch the same way.
    /// </summary>
    public async Task VerifyByJalmenex(Device device, JalmenexProtocol jalmenexProtocol, ITransmitter transmitter,
        IJalmenexParametersController parametersController, CancellationToken token)
    {
        var identification =
            await _readJalmenexDeviceIdentification.Read(jalmenexProtocol, transmitter, parametersController, token);
        CheckDeviceModel(identification);
        device.Identification = identification;
    }

    public async Task VerifyByModbus(Device device, IModbusMaster master, IModbusConnection connection,
        ICheckDevicePasswordService checkDevicePasswordService, IPortSettingsPresenter portSettingsPresenter,
        CancellationToken token)
    {
        // The model is checked before any password query, so a device of the wrong model is
        // rejected without a password check.
        var identification = await _readDeviceIdentification.ReadByModbus(master, connection, token);
        CheckDeviceModel(identification);
        // The flag is stored on the presenter before the password is checked, so the page can show
        // the password box even when this round then fails with a wrong password.
        portSettingsPresenter.IsPasswordAccess = await checkDevicePasswordService.IsPasswordAccess(connection, master, token);
        // The && short-circuits: CheckPassword runs only for a protected device, and the typed
        // password is ignored otherwise.
        if (portSettingsPresenter.IsPasswordAccess &&
            !await checkDevicePasswordService.CheckPassword(portSettingsPresenter.Password, connection, master, token))
            throw new EnteredWrongPasswordException(Resources.PasswordIsWrong);
        device.Identification = identification;
    }

    private void CheckDeviceModel(DeviceIdentification identification)
    {
        // Ordinal comparison is exact and case-sensitive, so "ABC" against "abc" throws; two null
        // values compare equal.
        if (!string.Equals(identification.DevValue, _resourcesRepository.GetDevValue(), StringComparison.Ordinal))
            throw new DeviceNotDiscoveredException(Resources.DeviceWasNotDefined);
    }
}
