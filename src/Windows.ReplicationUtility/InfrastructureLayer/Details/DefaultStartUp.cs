/*
 * Assembles the wizard at start-up. It discovers serial ports, builds the chain of hello, port
 * settings and project loading pages, and runs the main form on it. The serial port, device,
 * transmitter singleton, resources repository and Modbus factory are shared across pages, so the
 * settings made on the port page are the ones the loading page uses. The pages and the bold
 * caption font are disposed after the form closes.
 */
namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    using System.Diagnostics.CodeAnalysis;
    using System.IO.Ports;
    using System.Windows.Forms;
    using System.Drawing;

    using ReplicationUtilite.Factories;
    using ReplicationUtilite.Infrastructure.Details;
    using ReplicationUtilite.InfrastructureLayer.Details;
    using ReplicationUtilite;

    using Adapters;
    using ApplicationLayer;

    using ReplicationUtilite.InfrastructureLayer.Adapters;

    [ExcludeFromCodeCoverage]
    public sealed class DefaultStartUp : BaseStartUp
    {
        public DefaultStartUp(SerialPort serialPort, Device device, TransmitterLazySingleton transmitterSingleton, IResourcesRepository resourceRepo)
            : base(serialPort, device, transmitterSingleton, resourceRepo)
        { }

        public override void Run()
        {
            var boldFont = new Font(SystemFonts.CaptionFont, FontStyle.Bold);
            var portRespository = new PortRepository();
            var modbusMasterFactory = new ModbusMasterFactory(this._serialPort);
            var delayTimer = new DelayTimer();

            var discoverAvailablePortsService = new DiscoverAvailablePortsService();
            // Discovery fills the repository before the port settings view model and page read
            // from it.
            discoverAvailablePortsService.Discover(portRespository);

            // Each page receives its successor through its view model, and the last page has no
            // next page.
            var helloPage = new HelloPage(new HelloViewModel(
                this._resourceLoader,
                new PortSettingsPage(
                    new PortSettingsViewModel(
                        this._transmitterSingleton, this._serialPort, this._device, this._resourceLoader,
                        portRespository, modbusMasterFactory, delayTimer, 
                        new LoadProjectPage(
                            new LoadProjectPageViewModel(
                                this._transmitterSingleton.GetInstance(), this._device, this._serialPort,
                                this._resourceLoader, modbusMasterFactory, new TaskDelayService(),
                                nextPage: null))))));

            try
            {
                var mainViewModel = new MainViewModel(helloPage, boldFont);
                var mainForm = new MainForm(mainViewModel);

                // Blocks in the message loop until the main form closes.
                Application.Run(mainForm);
            }
            finally
            {
                // Runs even if the form throws, disposing the pages reachable from the hello page
                // and then the font created above.
                helloPage.GetPages().Dispose();
                boldFont.Dispose();
            }
        }
    }
}
