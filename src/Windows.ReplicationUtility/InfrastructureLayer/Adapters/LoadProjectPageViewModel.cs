/*
 * Writes the prepared project from the resources repository to the device, choosing the transport
 * from the containers version. Versions 0 and 1 go through StoreProjectToDeviceService over the
 * transmitter, version 2 builds a chain of Modbus write processors, and any other value throws
 * NotSupportedException. OnFinishPage queues the write on the transmitter and reports the outcome
 * through MainViewModel on the UI scheduler. OnCancelPage cancels that write through a shared
 * CancellationTokenSource. StoreSilentToDevice runs the same writes without the wizard, and for
 * version 2 it first checks the password and reads the device identification itself. The
 * connection object and the identification reader are picked by the device's connection type.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Forms = System.Windows.Forms;
using Modbus;
using Wintellect.Threading.AsyncProgModel;
using Windows.ReplicationUtility.Properties;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.ApplicationLayer.Series200;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.InfrastructureLayer.ContainersVer2;
using TransportLevel;

namespace Windows.ReplicationUtility.InfrastructureLayer.Adapters
{
    /// <summary>
    /// Wizard page that writes the prepared project to the device, choosing the Jalmenex or Modbus path
    /// by the containers version from the resources repository.
    /// </summary>
    public sealed class LoadProjectPageViewModel : BasePageViewModel
    {
        private readonly ITransmitter _transmitter;
        private readonly Device _device;
        private readonly IResourcesRepository _resourcesRepository;
        /// <summary>
        /// Created anew inside each queued finish action, cancelled by OnCancelPage and disposed by
        /// the last continuation, so it is null before the first finish and may already be disposed
        /// afterwards.
        /// </summary>
        private CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Shared port that is handed to SerialPortConnection when the device is reached over a
        /// serial line.
        /// </summary>
        private readonly SerialPort _serialPort;
        private readonly IModbusMasterFactory _modbusMasterFactory;
        private readonly ITaskDelayService _taskDelayService;
        private readonly IWaitForDeviceService _waitForDeviceService;

        /// <summary>
        /// Only transmitter and modbusMasterFactory are null-checked. The device must also be
        /// non-null, with a serial or Ethernet connection type, because the constructor already
        /// builds an identification reader from it and otherwise throws NotSupportedException.
        /// </summary>
        public LoadProjectPageViewModel(ITransmitter transmitter, Device device, SerialPort serialPort, IResourcesRepository resourcesRepository, IModbusMasterFactory modbusMasterFactory, ITaskDelayService taskDelayService, IPage nextPage = null)
            : base(nextPage)
        {
            if (transmitter == null) throw new ArgumentNullException("transmitter");
            if (modbusMasterFactory == null) throw new ArgumentNullException("modbusMasterFactory");

            _transmitter = transmitter;
            _device = device;
            _serialPort = serialPort;
            _resourcesRepository = resourcesRepository;
            _modbusMasterFactory = modbusMasterFactory;
            _taskDelayService = taskDelayService;
            // This runs after _transmitter is assigned because the serial-port identification
            // reader wraps the transmitter.
            _waitForDeviceService = new WaitForDeviceService(CreateReadDeviceIdentificationServiceByDevice(device), modbusMasterFactory, taskDelayService);
        }

        /// <summary>
        /// The device identification must already be read, because the Modbus path passes it into
        /// WriteProgramCommand.
        /// </summary>
        public override void OnFinishPage(MainViewModel mainViewModel)
        {
            if (_device.Identification == null) throw new InvalidOperationException();
            
            mainViewModel.ProgressVisibled = true;
            // Captured here, on the calling UI thread, because the queued action may run
            // elsewhere; the continuations below use this scheduler to touch the view model on the
            // UI thread.
            var taskSheduler = TaskScheduler.FromCurrentSynchronizationContext();
            // The write is not started directly: the lambda is handed to the transmitter, which
            // decides when it runs.
            _transmitter.RegisterLazyAction(() =>
            {
                _cancellationTokenSource = new CancellationTokenSource();
                mainViewModel.FinishButtonEnabled = false;
                // The containers version is read when the queued action runs, not when the page
                // finishes.
                var storeTask = StoreProjectByContainersVersion(_resourcesRepository.GetDeviceContainersVersion(), mainViewModel, _cancellationTokenSource.Token);

                // On success only, the completion message is shown and then the form is closed.
                storeTask.ContinueWith(t =>
                {
                    mainViewModel.ShowMessageBox(Resources.String9, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Information);
                    mainViewModel.CloseForm();
                }, _cancellationTokenSource.Token, TaskContinuationOptions.OnlyOnRanToCompletion, taskSheduler);

                // NotOnRanToCompletion also fires on cancellation, where t.Exception is null; this
                // continuation and the one above share the same token, so once it is cancelled they
                // do not run at all.
                storeTask.ContinueWith(t =>
                {
                    // Flatten and GetBaseException unwrap nested AggregateExceptions down to the
                    // innermost cause.
                    var exception = t.Exception.Flatten().GetBaseException();
                    if (exception is OperationCanceledException) return;
                    // Transport and device errors show only their message; any other exception
                    // shows its full text, including the stack trace.
                    if (exception is IOException || exception is SlaveException || exception is CommunicationWithDeviceWasLostException)
                        mainViewModel.ShowMessageBox(exception.Message, Forms.MessageBoxButtons.OK, Forms.MessageBoxIcon.Warning);
                    else
                        mainViewModel.ShowMessageBox(exception.ToString(), Forms.MessageBoxButtons.OK,
                            Forms.MessageBoxIcon.Warning);
                }, _cancellationTokenSource.Token, TaskContinuationOptions.NotOnRanToCompletion, taskSheduler);

                // Runs after every outcome, cancellation included, to restore the buttons.
                storeTask.ContinueWith(t =>
                {
                    mainViewModel.ProgressVisibled = false;
                    mainViewModel.FinishButtonEnabled = true;
                    // Because the source is disposed here, OnCancelPage must tolerate
                    // ObjectDisposedException after a run has finished.
                    _cancellationTokenSource.Dispose();
                }, CancellationToken.None, TaskContinuationOptions.None, taskSheduler);
            });

            base.OnFinishPage(mainViewModel);
        }

        public override void OnCancelPage()
        {
            try
            {
                // The source is null until the first finish action has run. Calling Cancel after
                // the final continuation has disposed it throws ObjectDisposedException, which is
                // swallowed so the page still cancels.
                if (_cancellationTokenSource != null) _cancellationTokenSource.Cancel();
            }
            catch (ObjectDisposedException)
            {
            }

            base.OnCancelPage();
        }

        /// <summary>
        /// Fills the caption with a bold heading line followed by indented body text in the system
        /// caption font. Indent and font are set before each AddCaptionText call so that each piece
        /// takes its own style.
        /// </summary>
        public override void OnActivatePage(MainViewModel mainViewModel)
        {
            base.OnActivatePage(mainViewModel);
            mainViewModel.ClearCaptionText();
            mainViewModel.CurrentCaptionIndent = 0;
            mainViewModel.CurrentCaptionFont = mainViewModel.BoldFont;
            mainViewModel.AddCaptionText(Resources.String10+Environment.NewLine);
            mainViewModel.CurrentCaptionIndent = 20;
            mainViewModel.CurrentCaptionFont = SystemFonts.CaptionFont;
            mainViewModel.AddCaptionText(Resources.String11);
        }


        /// <summary>
        /// Non-interactive variant: it installs a plain SynchronizationContext on the calling
        /// thread, so callbacks posted through it run on the thread pool rather than on a UI loop.
        /// It then dispatches on the containers version.
        /// </summary>
        public Task StoreSilentToDevice(IMainPresenter progress, ICheckDevicePasswordService checkPasswordService, CancellationToken cancellationToken)
        {
            var syncContext = new SynchronizationContext();
            SynchronizationContext.SetSynchronizationContext(syncContext);
            switch (_resourcesRepository.GetDeviceContainersVersion())
            {
                // Containers versions 0 and 1 use the Jalmenex transport; 2 uses Modbus; any other
                // value throws.
                case 0:
                case 1:
                    return StoreSilentToDeviceByJalmenex(progress, syncContext, cancellationToken);

                case 2:
                    var ae = new AsyncEnumerator();
                    // FromAsync wraps the AsyncEnumerator's Begin/End pair, so the iterator below
                    // is exposed as an ordinary Task that completes when the iterator finishes.
                    return Task.Factory.FromAsync<IEnumerator<int>>(ae.BeginExecute, ar => ae.EndExecute(ar),
                        StoreSilentToDeviceByModbus(ae, _resourcesRepository.GetPassword(), checkPasswordService, progress, cancellationToken), null);

                default:
                    throw new NotSupportedException();
            }
        }

        private Task StoreSilentToDeviceByJalmenex(IMainPresenter progress, SynchronizationContext syncContext, CancellationToken token)
        {
            return new StoreProjectToDeviceService(_resourcesRepository, _device, progress, syncContext).StoreByJalmenex(_transmitter, token);
        }

        /// <summary>
        /// Iterator driven by AsyncEnumerator: each yield hands over a task awaiter, and execution
        /// resumes when that task completes, after which GetTaskResult fetches the task's value.
        /// </summary>
        private IEnumerator<int> StoreSilentToDeviceByModbus(AsyncEnumerator ae, string password, ICheckDevicePasswordService checkPasswordService, IMainPresenter mainPresenter, CancellationToken token)
        {
            var connection = CreateConnectionByDevice(_device);
            var readIdentificationService = CreateReadDeviceIdentificationServiceByDevice(_device);
            yield return _modbusMasterFactory.CreateByDevice(_device, token).WithAwaiter(ae);
            // The master serves only the password check and the identification read. It is
            // disposed before the write chain runs, and that chain works from the connection
            // instead.
            using (var master = ae.GetTaskResult<Modbus.Device.IModbusMaster>())
            {
                yield return checkPasswordService.CheckPassword(password, connection, master, token).WithAwaiter(ae);
                // A false answer stops the iterator with EnteredWrongPasswordException before
                // anything is written.
                if (!ae.GetTaskResult<bool>()) throw new EnteredWrongPasswordException(Resources.PasswordIsWrong);

                yield return readIdentificationService.ReadByModbus(master, connection, token).WithAwaiter(ae);
                // Stored on the device so the command below carries a freshly read identification.
                _device.Identification = ae.GetTaskResult<DeviceIdentification>();
            }

            var writeFileService = new WriteFileByModbusService(_resourcesRepository);
            var writeFileByScpService = new WriteFileByScpService(new ScpConnection(), _resourcesRepository);
            var canWriteByScp = new CanWriteByScpSpecification(_resourcesRepository);
            var writeUserProgramProcessor = new WriteUserProgramProcessor(writeFileService, writeFileByScpService, canWriteByScp, mainPresenter);
            // The write chain is firmware writing, which may wait for the device and then write
            // the user program, wrapped by a final device check. The same file writers and SCP
            // specification are shared by every step.
            var commandProcessor = new CheckDeviceAfterWritingProcessor(readIdentificationService, _taskDelayService,
                _modbusMasterFactory, new WriteFirmwareProcessor(_resourcesRepository,
                    _modbusMasterFactory, writeFileService, writeFileByScpService, mainPresenter, canWriteByScp,
                    new WaitForDeviceThenWriteProcessor(_modbusMasterFactory, readIdentificationService, _taskDelayService,
                        writeUserProgramProcessor),
                    writeUserProgramProcessor));

            yield return commandProcessor.Handle(
                new WriteProgramCommand(connection, _device, password, null, _device.Identification), token).WithAwaiter(ae);
            // Collects the Handle task's result, so the iterator ends only after that task's
            // outcome has been taken.
            ae.GetTaskResult();
        }

        /// <summary>
        /// Interactive counterpart of the silent dispatch: it reuses the identification already
        /// stored on the device instead of reading it, and takes the password straight from the
        /// repository.
        /// </summary>
        private Task StoreProjectByContainersVersion(int containersVersion, IMainPresenter mainPresenter, CancellationToken token)
        {
            switch (containersVersion)
            {
                case 0:
                case 1:
                    // SynchronizationContext.Current here belongs to the thread that runs the
                    // queued action.
                    return new StoreProjectToDeviceService(_resourcesRepository, _device, mainPresenter, SynchronizationContext.Current).StoreByJalmenex(_transmitter, token);

                case 2:
                    var connection = CreateConnectionByDevice(_device);

                    var writeFileService = new WriteFileByModbusService(_resourcesRepository);

                    var readIdentificationService = CreateReadDeviceIdentificationServiceByDevice(_device);

                    var writeFileByScpService = new WriteFileByScpService(new ScpConnection(), _resourcesRepository);
                    var canWriteByScp = new CanWriteByScpSpecification(_resourcesRepository);
                    var writeUserProgramProcessor = new WriteUserProgramProcessor(writeFileService, writeFileByScpService, canWriteByScp, mainPresenter);

                    var commandProcessor = new CheckDeviceAfterWritingProcessor(readIdentificationService, _taskDelayService, _modbusMasterFactory, new WriteFirmwareProcessor(_resourcesRepository, _modbusMasterFactory, writeFileService, writeFileByScpService, mainPresenter, canWriteByScp, new WaitForDeviceThenWriteProcessor(_modbusMasterFactory, readIdentificationService, _taskDelayService, writeUserProgramProcessor), writeUserProgramProcessor));
                    return commandProcessor.Handle(new WriteProgramCommand(connection, _device, _resourcesRepository.GetPassword(), null, _device.Identification), token);

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Both cases build a ModbusConnection with the device address narrowed to a byte and a new
        /// MxDesCrypter. Over a serial line that connection is wrapped together with the shared
        /// serial port.
        /// </summary>
        private Jalmenex.MxProtocolCommon.Connections.IModbusConnection CreateConnectionByDevice(Device device)
        {
            switch (device.ConnectionType)
            {
                case ConnectionType.SerialPort:
                    return new SerialPortConnection(new Jalmenex.MxProtocolCommon.Connections.ModbusConnection((byte) device.Address,new Jalmenex.MxProtocolCommon.Cryptography.MxDesCrypter()), _serialPort);

                case ConnectionType.Ethernet:
                    return new Jalmenex.MxProtocolCommon.Connections.ModbusConnection((byte) device.Address, new Jalmenex.MxProtocolCommon.Cryptography.MxDesCrypter());

                default:
                    throw new NotSupportedException();
            }
        }

        /// <summary>
        /// Serial devices get the base reader wrapped with the transmitter, Ethernet devices use
        /// the base reader directly, and other connection types throw.
        /// </summary>
        private IReadDeviceIdentificationService CreateReadDeviceIdentificationServiceByDevice(Device device)
        {
            switch (device.ConnectionType)
            {
                case ConnectionType.SerialPort:
                    return new ReadDeviceIdentificationBySerialPortService(new ReadDeviceIdentificationService(), _transmitter);

                case ConnectionType.Ethernet:
                    return new ReadDeviceIdentificationService();

                default:
                    throw new NotSupportedException();
            }
        }
    }
}
