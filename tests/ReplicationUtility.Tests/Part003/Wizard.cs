using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.IO.Ports;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using ReplicationUtilite;
using ReplicationUtilite.Factories;
using ReplicationUtilite.Infrastructure.Details;
using ReplicationUtilite.InfrastructureLayer.Adapters;
using ReplicationUtilite.InfrastructureLayer.Details;
using Windows.ReplicationUtility.DomainLayer;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;
using Windows.ReplicationUtility.InfrastructureLayer.Details;

namespace ReplicationUtility.Tests.Part003
{
    /// <summary>
    /// One thread plays the program's UI thread for every test that makes controls: Mono's WinForms context
    /// posts to the thread that first made it, so the wizards must live, and pump messages, there.
    /// </summary>
    internal static class UiThread
    {
        private static readonly BlockingCollection<Action> Work = new BlockingCollection<Action>();

        static UiThread()
        {
            var thread = new Thread(() =>
            {
                SynchronizationContext.SetSynchronizationContext(new WindowsFormsSynchronizationContext());
                foreach (var action in Work.GetConsumingEnumerable()) action();
            }) { IsBackground = true };
            thread.SetApartmentState(ApartmentState.STA);
            thread.Start();
        }

        public static void Run(Action body)
        {
            ExceptionDispatchInfo error = null;
            using (var done = new ManualResetEventSlim())
            {
                Work.Add(() =>
                {
                    try { body(); }
                    catch (Exception e) { error = ExceptionDispatchInfo.Capture(e); }
                    finally { done.Set(); }
                });
                done.Wait();
            }
            error?.Throw();
        }
    }

    /// <summary>
    /// The wizard's pages and view models joined as DefaultStartUp joins them, without the window (made on
    /// <see cref="UiThread"/>).
    /// </summary>
    internal sealed class Wizard : IDisposable
    {
        private readonly SerialPort _serialPort = new SerialPort { ReadTimeout = 1000, BaudRate = 9600 };
        private readonly TransmitterLazySingleton _transmitter;
        private readonly Font _boldFont = new Font(SystemFonts.CaptionFont, FontStyle.Bold);
        private readonly HelloPage _helloPage;

        public Wizard(string payload = null)
        {
            _transmitter = new TransmitterLazySingleton(_serialPort);
            Project = new ResourcesRepository(payload == null ? new ProjectResourceManagerProxy() : ResourceManager.CreateFileBasedResourceManager(payload, PayloadsFolder(), null));
            var factory = new ModbusMasterFactory(_serialPort);
            Load = new LoadProjectPageViewModel(_transmitter.GetInstance(), Device, _serialPort, Project, factory, new TaskDelayService());
            Settings = new PortSettingsViewModel(_transmitter, _serialPort, Device, Project, new PortRepository(), factory, new DelayTimer(), new LoadProjectPage(Load));
            _helloPage = new HelloPage(new HelloViewModel(Project, new PortSettingsPage(Settings)));
            Main = new MainViewModel(_helloPage, _boldFont);
            Main.MessageBoxShowing += (s, e) => { lock (Messages) Messages.Add(e.Content); };
            Main.FormClosing += (s, e) => Closed = true;
        }

        public Device Device { get; } = new Device(16);
        public ResourcesRepository Project { get; }
        public PortSettingsViewModel Settings { get; }
        public LoadProjectPageViewModel Load { get; }
        public MainViewModel Main { get; }
        public List<string> Messages { get; } = new List<string>();
        public volatile bool Closed;

        /// <summary>Hello page, then the port settings page, where polling starts.</summary>
        public void ToPortSettings()
        {
            Main.Initialize();
            Main.OnNext();
        }

        public static string Text004(string name) =>
            new ResourceManager("ReplicationUtilite.Properties.Resources", typeof(Device).Assembly).GetString(name);

        public static string PayloadsFolder([CallerFilePath] string here = "") =>
            Path.Combine(Path.GetDirectoryName(here), "..", "..", "..", "src", "Windows.ReplicationUtility", "Payloads");

        /// <summary>
        /// Runs the message loop (the pages put the WinForms context on this thread, and the view models
        /// continue on it) until the condition holds.
        /// </summary>
        public static void WaitUntil(Func<bool> condition, string what, int seconds = 30)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.Elapsed > TimeSpan.FromSeconds(seconds)) throw new TimeoutException("Waited in vain for " + what);
                Application.DoEvents();
                Thread.Sleep(20);
            }
        }

        public void Dispose()
        {
            // Leaving the port settings page stops its polling; Cancel stops a running store.
            Settings.OnDeactivatePage();
            Load.OnCancelPage();
            Main.Dispose();
            _boldFont.Dispose();
            _transmitter.Dispose();
            _serialPort.Dispose();
        }
    }
}
