/*
 * Runs the project upload from the command line with no window. It applies the command arguments
 * to the device and serial port settings, then calls StoreSilentToDevice on
 * LoadProjectPageViewModel, passing itself as the presenter. Its progress setters print
 * "name=value" lines to standard output. Any failure sets exit code 1 and writes the error message
 * to standard error. The constructor and DisposeObjects each point Console output and error at new
 * auto-flushing writers on the standard streams.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using JetBrains.Annotations;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;
using ReplicationUtilite.Factories;
using ReplicationUtilite.Infrastructure.Details;
using ReplicationUtilite.InfrastructureLayer.Details;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;

namespace Windows.ReplicationUtility.InfrastructureLayer.Details
{
    public sealed class SilentStartUp : BaseStartUp, IMainPresenter
    {
        private readonly IEnumerable<string> _commandArguments;
        private int _progressValue;
        private int _progressMaxValue;

        public SilentStartUp([NotNull] SerialPort serialPort,
            [NotNull] Device device,
            [NotNull] TransmitterLazySingleton transmitterSingleton,
            [NotNull] IResourcesRepository resourceRepo,
            [NotNull] IEnumerable<string> commandArguments)
            : base(serialPort, device, transmitterSingleton, resourceRepo)
        {
            _commandArguments = commandArguments;
            // The parameterless UTF8Encoding writes no byte-order mark, so a process reading this
            // output gets no stray bytes before the first line. AutoFlush sends each line out at
            // once.
            var utf8EncodingWithoutPreamble = new UTF8Encoding();
            var standardOutput = new StreamWriter(Console.OpenStandardOutput(), utf8EncodingWithoutPreamble) { AutoFlush = true };
            Console.SetOut(standardOutput);
            var standardError = new StreamWriter(Console.OpenStandardError(), utf8EncodingWithoutPreamble) { AutoFlush = true };
            Console.SetError(standardError);
        }

        public override void Run()
        {
            var modbusMasterFactory = new ModbusMasterFactory(_serialPort);
            var pageViewModel = new LoadProjectPageViewModel(_transmitterSingleton.GetInstance(), _device, _serialPort, _resourceLoader, modbusMasterFactory,
                new TaskDelayService(), null);
            try
            {
                // Arguments are parsed before any transfer starts. An invalid argument ends the
                // run with exit code 1 before the message loop is entered.
                var parseCommandArgumentsService = new ParseCommandArgumentsService(_device, _serialPort, _resourceLoader, new PortNameValidator());
                parseCommandArgumentsService.ApplyCommandArgumentsSettings(_commandArguments);
            }
            catch (Exception error)
            {
                Environment.ExitCode = 1;
                Console.Error.WriteLine(error.Message);
                Application.Exit();
                return;
            }
            // The continuation is scheduled on the captured synchronization context, so it runs
            // inside the message loop that Application.Run starts below. Its Application.Exit ends
            // that loop.
            pageViewModel.StoreSilentToDevice(this, new CheckDevicePasswordService(), CancellationToken.None)
                .ContinueWith(t =>
                {
                    if (t.Exception != null)
                    {
                        Environment.ExitCode = 1;
                        // Flatten merges nested aggregate errors. Only the message of the base
                        // inner error is printed, after passing through FromHtml.
                        Console.Error.WriteLine(t.Exception.Flatten().GetBaseInnerException().Message.FromHtml());
                    }
                    Application.Exit();
                }, TaskScheduler.FromCurrentSynchronizationContext());
            // Application.Run without a form keeps this thread pumping messages until the
            // continuation calls Application.Exit.
            Application.Run();
        }

        /// <summary>
        /// There are no buttons here, so the value is only stored.
        /// </summary>
        public bool NextButtonEnabled { get; set; }

        public int ProgressCurrentValue
        {
            get { return _progressValue; }
            set
            {
                // Unchanged values are skipped, so each printed line marks a real change. For
                // example, setting 5 twice prints "progressValue=5" once.
                if (_progressValue == value)
                {
                    return;
                }
                _progressValue = value;
                Console.WriteLine("progressValue=" + value);
            }
        }

        public int ProgressMaxValue
        {
            get { return _progressMaxValue; }
            set
            {
                if (_progressMaxValue == value)
                {
                    return;
                }
                _progressMaxValue = value;
                Console.WriteLine("progressMaxValue=" + value);
            }
        }

        public bool FinishButtonEnabled { get; set; }

        /// <summary>
        /// Replaces the writers installed by the constructor with new auto-flushing writers on the
        /// same standard streams.
        /// </summary>
        protected override void DisposeObjects()
        {
            var standardOutput = new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true };
            Console.SetOut(standardOutput);
            var standardError = new StreamWriter(Console.OpenStandardError()) { AutoFlush = true };
            Console.SetError(standardError);
        }
    }
}
