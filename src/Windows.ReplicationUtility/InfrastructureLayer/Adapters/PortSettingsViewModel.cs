/*
 * Backs the port settings page. It turns the user's text for device address, IP address,
 * connection type and password into values on the shared Device, and records a validation message
 * per property that WinForms reads through IDataErrorInfo. While the page is active it starts
 * device polling through StartPollingDeviceService, which receives this object as its presenter
 * and reports back through ConnectingError, DeviceState and UpdatePortDescription. Calls must come
 * in order: OnActivatePage creates the cancellation source that OnDeactivatePage cancels, and
 * until that polling run ends a TCP settings event restarts it. On moving forward, a non-blank
 * password is passed to the resources repository for later pages.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics.CodeAnalysis;
    using System.Drawing;
    using System.IO.Ports;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using Properties;

    using ReplicationUtilite;
    using ReplicationUtilite.Factories;
    using ReplicationUtilite.DomainLayer;
    using ReplicationUtilite.DomainLayer.Jalmenex.General;
    using ReplicationUtilite.ApplicationLayer;

    [ExcludeFromCodeCoverage]
    internal sealed class PortSettingsViewModel
        : BasePageViewModel, IPortSettingsPresenter, IDataErrorInfo
    {
        /// <summary>
        /// Taken once from the lazy singleton in the constructor and shared with the polling
        /// service, so both work against the same agent.
        /// </summary>
        private readonly TransmitterAgent _transmitterAgent;
        private readonly SerialPort _serialPort;
        private readonly Device _device;
        private readonly IResourcesRepository _resourcesRepository;
        private readonly IVerifyDeviceService _verifyDeviceService;
        /// <summary>
        /// Validation messages keyed by property name; a null value means the property was checked
        /// and found valid, and the indexer treats a missing key the same way.
        /// </summary>
        private readonly Dictionary<string, string> _errors;
        private readonly IPortRepository _portRepository;
        private readonly IModbusMasterFactory _modbusMasterFactory;
        private readonly IDelayTimer _delayTimer;
        private readonly StartPollingDeviceService _startPollingDevice;

        private string _deviceState;
        private string _portName;
        /// <summary>
        /// Source for the polling run started by the most recent activation; it is disposed when
        /// that run ends but the field keeps the reference, which is why OnDeactivatePage tolerates
        /// ObjectDisposedException.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        private string _portDescription;
        private bool _isPasswordAccess;
        private string _address;
        private string _ipAddress;
        private string _errorMessage;
        private int _portDescriptionHeight;
        /// <summary>
        /// Shown until polling reports otherwise; the TCP restart path overwrites it with the
        /// innermost exception message when a restart faults.
        /// </summary>
        private string _connectingError = Resources.ConnectionInProgress;
        private string _password = string.Empty;
        private readonly IpConverter _ipConverter = new IpConverter();

        /// <summary>
        /// transmitterSingleton, serialPort and device are used without null checks, so passing null
        /// for them fails with NullReferenceException rather than ArgumentNullException.
        /// </summary>
        public PortSettingsViewModel(TransmitterLazySingleton transmitterSingleton, SerialPort serialPort, Device device, IResourcesRepository resourcesRepository, IPortRepository portRepository, IModbusMasterFactory modbusMasterFactory, IDelayTimer delayTimer, IPage nextPage = null)
            : base(nextPage)
        {
            if (resourcesRepository == null)
            {
                throw new ArgumentNullException("resourcesRepository");
            }

            if (portRepository == null)
            {
                throw new ArgumentNullException("portRepository");
            }

            if (modbusMasterFactory == null)
            {
                throw new ArgumentNullException("modbusMasterFactory");
            }

            _transmitterAgent = transmitterSingleton.GetInstance();
            _serialPort = serialPort;
            _device = device;
            _resourcesRepository = resourcesRepository;
            _portRepository = portRepository;
            _modbusMasterFactory = modbusMasterFactory;
            _delayTimer = delayTimer;
            _portName = _serialPort.PortName;
            // Built here rather than injected, so each view model gets its own verifier wired to
            // both identification readers.
            _verifyDeviceService = new VerifyDeviceService(resourcesRepository, new ReplicationUtilite.ApplicationLayer.ContainersVer2.ReadDeviceIdentificationService(), new ReadJalmenexDeviceIdentificationService());
            _errors = new Dictionary<string, string>();

            // The text fields start from the device's current values, so the page first shows what
            // is already configured and records no validation error.
            _address = device.Address.ToString();
            _ipAddress = _device.IpAddress;
            _errorMessage = string.Empty;

            // The polling service gets this instance as its presenter, so its progress and errors
            // come back through this class's public members.
            this._startPollingDevice = new StartPollingDeviceService(_transmitterAgent, this._serialPort,
                this._verifyDeviceService, this, this._resourcesRepository, this._modbusMasterFactory, this._delayTimer);
        }

        public string PortListLabel
        {
            // Chooses the port or IP caption by connection type; the ConnectionTypeSelectedIndex
            // setter raises the change for this label whenever the type is switched.
            get { return this.IsSerialPortListVisible ? Resources.PortName : Resources.IpAddress; }
        }

        public string DeviceAddressLabel
        {
            get { return Resources.DeviceAddress;  }
        }

        public string PasswordLabel
        {
            get { return Resources.Password;  }
        }

        public string ConnectionTypeLabel
        {
            get { return Resources.ConnectionType; }
        }

        public string DeviceIsSecuredByPasswordLabel
        {
            get { return Resources.DeviceIsSecuredByPassword; }
        }

        public bool IsSerialPortListVisible
        {
            get { return _device.ConnectionType == ConnectionType.SerialPort; }
        }

        public string Password
        {
            get { return _password; }

            set
            {
                // Only kept here; it reaches the repository in OnNextPage.
                _password = value;
            }
        }

        public string IpAddress
        {
            get { return this._ipAddress; }
            set
            {
                var propertyName = GetPropertyName(() => this.IpAddress);

                try
                {
                    // The device receives the converter's normalized text, while the raw input is
                    // kept below so the box shows exactly what was typed; on FormatException the
                    // device keeps its previous IP and the exception message becomes the error.
                    _device.IpAddress = this._ipConverter.ConvertFrom(value).ToString();
                    // Setting null instead of removing the key clears an earlier error for both
                    // the indexer and ContainsPortSettingsErrors.
                    _errors[propertyName] = null;
                } 
                catch (FormatException ex)
                {
                    _errors[propertyName] = ex.Message;
                }

                this._ipAddress = value;
                this.OnPropertyChanged(propertyName);
            }
        }

        public int ConnectionTypeSelectedIndex
        {
            // Index 0 is serial and 1 is Ethernet; None maps to -1, which leaves the combo box
            // with no selection, and any other enum value throws NotSupportedException.
            get { return ConvertToIndex(_device.ConnectionType); }
            set
            {
                // Any index other than 0 or 1, including -1, sets the type to None.
                _device.ConnectionType = ConvertConnectionTypeFrom(value);
                this.OnPropertyChanged(() => this.PortListLabel);
            }
        }

        public bool IsPasswordAccess
        {
            get { return this._isPasswordAccess; }

            set
            {
                if (this._isPasswordAccess == value)
                {
                    return;
                }

                this._isPasswordAccess = value;
                this.OnPropertyChanged(() => this.IsPasswordAccess);
            }
        }

        public string ConnectingError
        {
            get
            {
                return _connectingError;
            }
            set
            {
                if (string.Equals(_connectingError, value, StringComparison.Ordinal))
                {
                    return;
                }

                _connectingError = value;
                this.OnPropertyChanged(() => this.ConnectingError);
            }
        }

        public string DeviceState
        {
            // An unset state reads as the localized "not connected" text while the field itself
            // stays null.
            get { return _deviceState ?? Resources.DeviceNotConnected; }
            set
            {
                if (string.Equals(_deviceState, value, StringComparison.Ordinal))
                {
                    return;
                }

                _deviceState = value;
                this.OnPropertyChanged(() => this.DeviceState);
            }
        }

        public string PortDescription
        {
            get { return _portDescription; }
            private set
            {
                if (string.Equals(value, _portDescription, StringComparison.Ordinal))
                {
                    return;
                }

                _portDescription = value;
                this.OnPropertyChanged(() => this.PortDescription);
            }
        }

        public int PortDescriptionHeight
        {
            get { return this._portDescriptionHeight; }
            private set
            {
                if (this._portDescriptionHeight == value)
                {
                    return;
                }

                this._portDescriptionHeight = value;
                this.OnPropertyChanged(() => this.PortDescriptionHeight);
            }
        }

        public string ErrorMessage
        {
            get { return _errorMessage; }
            set
            {
                if (string.Equals(value, _errorMessage, StringComparison.Ordinal))
                {
                    return;
                }
                this._errorMessage = value;
                this.OnPropertyChanged(() => this.ErrorMessage);
            }
        }

        public string Address
        {
            get { return this._address; }
            set
            {
                int convertedValue;

                // Accepts whole numbers from 1 to 255: "17" sets the device address to 17 and
                // clears the error, while "0", "256" or "abc" record DeviceAddressIsWrong and
                // leave the device address unchanged.
                if (int.TryParse(value, out convertedValue) && convertedValue >= 1 && convertedValue <= 255)
                {
                    _device.Address = convertedValue;
                    _errors[GetPropertyName(() => this.Address)] = null;
                }
                else
                {
                    _errors[GetPropertyName(() => this.Address)] = Resources.DeviceAddressIsWrong;
                }
                // The raw text is kept even when invalid, so the user can go on editing it beside
                // the error.
                this._address = value;
                this.OnPropertyChanged(GetPropertyName(() => this.Address));
            }
        }

        public string PortName
        {
            get { return _portName; }
            set
            {
                _portName = value;
                this.OnPropertyChanged(() => this.PortDescription);
            }
        }

        public override void OnActivatePage(MainViewModel mainViewModel)
        {
            base.OnActivatePage(mainViewModel);
            mainViewModel.ClearCaptionText();
            mainViewModel.CurrentCaptionIndent = 0;
            mainViewModel.CurrentCaptionFont = mainViewModel.BoldFont;
            mainViewModel.AddCaptionText(Resources.String7 + Environment.NewLine);
            mainViewModel.CurrentCaptionIndent = 20;
            mainViewModel.CurrentCaptionFont = SystemFonts.CaptionFont;
            mainViewModel.AddCaptionText(Resources.String8);
            // Next starts disabled each time the page is entered; mainViewModel is also handed to
            // polling below.
            mainViewModel.NextButtonEnabled = false;

            // Polling is handed to the transmitter agent as an action instead of being started
            // here; everything inside runs when the agent invokes it.
            this._transmitterAgent.RegisterLazyAction(
                () =>
                    {
                        // The completion continuation disposes this local copy, while the field
                        // lets OnDeactivatePage cancel the same run.
                        var cancellationTokenSource = this._cancellationTokenSource = new CancellationTokenSource();

                        var registration = DomainEvents.RegisterHandler(
                            (TcpConnectionSettingsChangedEvent ev) =>
                                {
                                    // Only faults are handled. The continuation runs on the
                                    // synchronization context that is current when the event is
                                    // handled and sets ConnectingError to the innermost exception
                                    // of the flattened AggregateException.
                                    this._startPollingDevice.Restart().ContinueWith(
                                        t => this.ConnectingError = t.Exception.Flatten().GetBaseException().Message,
                                        CancellationToken.None,
                                        TaskContinuationOptions.OnlyOnFaulted,
                                        TaskScheduler.FromCurrentSynchronizationContext());
                                });

                        // When polling finishes for any reason, its own token source and the event
                        // handler are released, so a later TCP settings event no longer restarts
                        // polling from this page.
                        this._startPollingDevice.Start(_device, mainViewModel, cancellationTokenSource.Token)
                            .ContinueWith(t =>
                                {
                                    cancellationTokenSource.Dispose();
                                    registration.Dispose();
                                });
                    });
        }

        public override void OnDeactivatePage()
        {
            try
            {
                // Still null if the agent has not yet run the action registered in OnActivatePage.
                if (_cancellationTokenSource != null)
                {
                    // Cancelling ends the current polling run, after which its continuation
                    // disposes this source and the event registration.
                    _cancellationTokenSource.Cancel();
                }
            }
            catch (ObjectDisposedException)
            { }

            base.OnDeactivatePage();
        }

        public override void OnNextPage()
        {
            // Blank or whitespace input leaves whatever password the repository already holds.
            if (!string.IsNullOrWhiteSpace(this.Password))
            {
                _resourcesRepository.StorePassword(this.Password);
            }

            base.OnNextPage();
        }

        internal IEnumerable<object> GetAvailablePorts()
        {
            // Names come from the repository that port discovery fills at start-up.
            return _portRepository.GetAll().Select(item => item.Name);
        }

        internal IEnumerable<object> GetConnectionTypes()
        {
            // The allowed types depend on the project's containers version, and each is shown by
            // its localized name, with None shown as an empty string.
            return new GetAllowedConnectionTypesService(this._resourcesRepository)
                    .GetByContainersVersion()
                    .Select(ConvertToString);
        }

        public void UpdatePortDescription(string errorMessage)
        {
            // For Ethernet only the message is shown; for serial it is prefixed with the port's
            // description and a blank line.
            PortDescription = _device.ConnectionType == ConnectionType.Ethernet ? errorMessage : FormatPortDescription(errorMessage);
        }

        public bool ContainsPortSettingsErrors()
        {
            // Only address and IP errors count; a property that was never validated has no entry
            // and is treated as valid.
            return !string.IsNullOrEmpty(this[GetPropertyName(() => this.Address)]) ||
                !string.IsNullOrEmpty(this[GetPropertyName(() => this.IpAddress)]);
        }

        internal void UpdatePortDescriptionHeight(int numLines, Font font, int border, string text)
        {
            if (string.IsNullOrWhiteSpace(text))
            {
                PortDescriptionHeight = 0;
                return;
            }

            // Height in pixels: a 13-pixel font with 3 lines and a border of 2 gives 13 * 3 + 3 +
            // 2 = 44.
            PortDescriptionHeight = font.Height * numLines + 3 + border;
        }

        private string FormatPortDescription(string errorMessage)
        {
            // Looks up the SerialPort's own current name rather than the PortName property; a port
            // the repository does not know yields the message alone.
            var availablePort = _portRepository.GetByName(_serialPort.PortName);
            if (availablePort == null)
            {
                return errorMessage;
            }

            return availablePort.Description + Environment.NewLine + Environment.NewLine + errorMessage;
        }

        private static ConnectionType ConvertConnectionTypeFrom(int selectedIndex)
        {
            switch (selectedIndex)
            {
                case 0:
                    return ConnectionType.SerialPort;
                case 1:
                    return ConnectionType.Ethernet;
                default:
                    return ConnectionType.None;
            }
        }

        private static int ConvertToIndex(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.SerialPort:
                    return 0;
                case ConnectionType.Ethernet:
                    return 1;
                case ConnectionType.None:
                    return -1;
                default:
                    throw new NotSupportedException();
            }
        }

        private static object ConvertToString(ConnectionType connectionType)
        {
            switch (connectionType)
            {
                case ConnectionType.SerialPort:
                    return Resources.SerialPortConnectionType;
                case ConnectionType.Ethernet:
                    return Resources.EthernetConnectionType;
                case ConnectionType.None:
                    return string.Empty;
                default:
                    throw new NotSupportedException();
            }
        }

        public string this[string columnName]
        {
            get
            {
                string error;
                // Per-column error for IDataErrorInfo; unknown columns and cleared entries both
                // return null.
                return !_errors.TryGetValue(columnName, out error) ? null : error;
            }
        }

        public string Error
        {
            // Joins every recorded message with newlines; cleared entries are null and join as
            // empty strings.
            get { return string.Join(Environment.NewLine, _errors.Values); }
        }
    }
}
