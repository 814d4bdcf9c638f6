using System.IO.Ports;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Cryptography;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.ApplicationLayer;

/// <summary>
/// Polls the device on the port settings page until cancelled: each round verifies the device and
/// shows the outcome; Next is enabled only while the device is verified and the settings are valid.
/// </summary>
public sealed class StartPollingDeviceService
{
    private const int PollingInterval = 1_000;

    private readonly TransmitterAgent _transmitterAgent;
    private readonly SerialPort _serialPort;
    private readonly IVerifyDeviceService _verifyDeviceService;
    private readonly IPortSettingsPresenter _portSettingsPresenter;
    private readonly IResourcesRepository _resourcesRepository;
    private readonly IModbusMasterFactory _modbusMasterFactory;
    private readonly IDelayTimer _delayTimer;

    private Device _device;
    private IMainPresenter _mainPresenter;
    private CancellationToken _token;
    private CancellationTokenSource _roundSource;

    public StartPollingDeviceService(TransmitterAgent transmitterAgent, SerialPort serialPort,
        IVerifyDeviceService verifyDeviceService, IPortSettingsPresenter portSettingsPresenter,
        IResourcesRepository resourcesRepository, IModbusMasterFactory modbusMasterFactory, IDelayTimer delayTimer)
    {
        _transmitterAgent = transmitterAgent ?? throw new ArgumentNullException(nameof(transmitterAgent));
        _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        _verifyDeviceService = verifyDeviceService ?? throw new ArgumentNullException(nameof(verifyDeviceService));
        _portSettingsPresenter = portSettingsPresenter ?? throw new ArgumentNullException(nameof(portSettingsPresenter));
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
        _modbusMasterFactory = modbusMasterFactory ?? throw new ArgumentNullException(nameof(modbusMasterFactory));
        _delayTimer = delayTimer ?? throw new ArgumentNullException(nameof(delayTimer));
    }

    /// <summary>
    /// Completes once the token is cancelled.
    /// </summary>
    public async Task Start(Device device, IMainPresenter mainPresenter, CancellationToken token)
    {
        _device = device ?? throw new ArgumentNullException(nameof(device));
        _mainPresenter = mainPresenter ?? throw new ArgumentNullException(nameof(mainPresenter));
        _token = token;
        while (!token.IsCancellationRequested)
        {
            // A restart cancels only this source, and the loop begins a new round.
            using (var roundSource = CancellationTokenSource.CreateLinkedTokenSource(token))
            {
                _roundSource = roundSource;
                try
                {
                    while (true)
                    {
                        await PollOnce(roundSource.Token);
                        await _delayTimer.Delay(PollingInterval, roundSource.Token);
                    }
                }
                catch (OperationCanceledException)
                {
                }
                finally
                {
                    _roundSource = null;
                }
            }
        }
    }

    /// <summary>
    /// Stops the running round and polls again with the same device and presenters.
    /// </summary>
    public Task Restart()
    {
        if (_device == null || _token.IsCancellationRequested)
            return Task.FromException(new InvalidOperationException());
        _roundSource?.Cancel();
        return Task.FromResult(0);
    }

    private async Task PollOnce(CancellationToken token)
    {
        string error;
        try
        {
            await Verify(token);
            error = string.Empty;
        }
        catch (Exception exception)
        {
            token.ThrowIfCancellationRequested();
            error = exception.GetBaseInnerException().Message.FromHtml();
        }

        var verified = error.Length == 0;
        _portSettingsPresenter.DeviceState = verified ? Resources.String3 : Resources.DeviceNotConnected;
        _portSettingsPresenter.ConnectingError = error;
        _portSettingsPresenter.UpdatePortDescription(error);
        _mainPresenter.NextButtonEnabled = verified && !_portSettingsPresenter.ContainsPortSettingsErrors();
    }

    private async Task Verify(CancellationToken token)
    {
        // Ethernet leaves the serial port alone; over the serial line the round holds the port
        // through the agent, so a queued store waits for the round to end.
        var serial = _device.ConnectionType == ConnectionType.SerialPort;
        try
        {
            if (serial)
            {
                if (!_serialPort.IsOpen) _serialPort.PortName = _portSettingsPresenter.PortName;
                _transmitterAgent.OpenPort();
            }

            switch (_resourcesRepository.GetDeviceContainersVersion())
            {
                case 0:
                case 1:
                    await _verifyDeviceService.VerifyByJalmenex(_device, _device.Protocol, _transmitterAgent,
                        new JalmenexParametersController(_device), token);
                    break;

                case 2:
                    // The port is already open for the round, so the connection is not wrapped in
                    // a SerialPortConnection, which would open it again for each file.
                    using (var master = await _modbusMasterFactory.CreateByDevice(_device, token))
                        await _verifyDeviceService.VerifyByModbus(_device, master,
                            new ModbusConnection((byte)_device.Address, new MxDesCrypter()),
                            new CheckDevicePasswordService(), _portSettingsPresenter, token);
                    break;

                default:
                    throw new NotSupportedException();
            }
        }
        finally
        {
            if (serial) _transmitterAgent.ClosePort();
        }
    }
}
