using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using ReplicationUtilite.DomainLayer;
using ReplicationUtility.Tests.Fixtures;
using Windows.ReplicationUtility.DomainLayer;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;
using Windows.ReplicationUtility.InfrastructureLayer.Details;
using Windows.ReplicationUtility.Properties;
using Xunit;

namespace ReplicationUtility.Tests.Part003
{
    /// <summary>
    /// The wizard as DefaultStartUp joins it, against the device stand-in.
    /// </summary>
    public class WizardTests
    {
        /// <summary>
        /// Returns every descendant of the control, depth first, with each child followed by its
        /// own descendants. This finds the RichTextBoxes nested inside the pages.
        /// </summary>
        private static IEnumerable<Control> All(Control control) =>
            control.Controls.Cast<Control>().SelectMany(child => new[] { child }.Concat(All(child)));

        [Fact]
        public void StartOpensTheHelloPageWithTheProjectsDescription()
        {
            // Controls must be made on UiThread, whose WinForms context the view models continue
            // on. Any exception inside the body is captured there and rethrown here for xUnit.
            UiThread.Run(() =>
            {
                using (var wizard = new Wizard())
                using (var form = new MainForm(wizard.Main))
                {
                    form.Show();
                    // Processes the pending messages once, so the work queued by Show runs before
                    // the texts are read.
                    Application.DoEvents();

                    var texts = All(form).OfType<RichTextBox>().Select(box => box.Text).ToList();
                    Assert.Equal(Resources.FormTitle, form.Text);
                    // One box starts with the hello text built from String15 and String16, and
                    // another starts with the sample project's description.
                    Assert.Contains(texts, text => text.StartsWith(Resources.String15 + "\n" + Resources.String16));
                    Assert.Contains(texts, text => text.StartsWith("MX-SIM sample project"));
                    Assert.Equal(new Size(16, 16), Resources.Ok.Size);
                    form.Close();
                }
            });
        }

        [Theory]
        [InlineData("MX-SIM", null, null)]
        [InlineData("OTHER", null, "DeviceWasNotDefined")]
        [InlineData("MX-SIM", "secret", "PasswordIsWrong")]
        public void PortSettingsPollTheDeviceOnEthernetAndEnableNextOnlyForTheProjectsDevice(string name, string? password, string? error)
        {
            UiThread.Run(() =>
            {
                using (var standIn = TcpDeviceFixture.Start(name, password: password))
                using (var wizard = new Wizard())
                {
                    wizard.Device.IpPort = standIn.Port;
                    // These settings are made before ToPortSettings because polling starts when
                    // the port settings page is entered.
                    wizard.Settings.ConnectionTypeSelectedIndex = 1;
                    wizard.Settings.IpAddress = "127.0.0.1";
                    wizard.ToPortSettings();

                    // The expected error comes from Text004, which reads the resources of the
                    // assembly that holds Device; the view model takes its texts from there.
                    if (error == null)
                        Wizard.WaitUntil(() => wizard.Main.NextButtonEnabled, "Next");
                    else
                        Wizard.WaitUntil(() => wizard.Settings.ConnectingError == Wizard.Text004(error), error);
                    // Next stays disabled for either error.
                    Assert.Equal(error == null, wizard.Main.NextButtonEnabled);
                    Assert.Equal(password != null, wizard.Settings.IsPasswordAccess);
                    if (password == null) return;

                    wizard.Settings.Password = password;
                    Wizard.WaitUntil(() => wizard.Main.NextButtonEnabled, "Next after the password");
                }
            });
        }

        /// <summary>
        /// A device that reports 0.9 must receive the firmware (144.bin), while one that reports
        /// 1.0 must not.
        /// </summary>
        [Theory]
        [InlineData("1.0", false)]
        [InlineData("0.9", true)]
        public void FinishWritesTheProjectOverModbusThenReportsAndCloses(string deviceVersion, bool firmware)
        {
            UiThread.Run(() =>
            {
                using (var standIn = TcpDeviceFixture.Start(version: deviceVersion))
                using (var wizard = new Wizard())
                {
                    var progress = new List<int>();
                    // Records each reported progress value, and the last one must be 100.
                    wizard.Main.PropertyChanged += (s, e) => { if (e.PropertyName == "ProgressCurrentValue") lock (progress) progress.Add(wizard.Main.ProgressCurrentValue); };
                    ToLoadPageOnEthernet(wizard, standIn);

                    // OnFinish starts the store. When the store ends the form closes, which the
                    // Wizard sees through its FormClosing handler that sets Closed.
                    wizard.Main.OnFinish(null);
                    Wizard.WaitUntil(() => wizard.Closed, "the form to close", 60);

                    // Exactly one message box is shown, with String9.
                    Assert.Equal(new[] { Resources.String9 }, wizard.Messages);
                    Assert.Equal(wizard.Project.GetUserProgramStream(), File.ReadAllBytes(Path.Combine(standIn.Folder, "65520.bin")));
                    Assert.Equal(wizard.Project.GetAdditionalResourceFiles().Select(file => file.Data),
                        new[] { 8192, 8193 }.Select(address => File.ReadAllBytes(Path.Combine(standIn.Folder, address + ".bin"))));
                    Assert.Equal(firmware, File.Exists(Path.Combine(standIn.Folder, "144.bin")));
                    lock (progress) Assert.Equal(100, progress.Last());
                }
            });
        }

        [Fact]
        public void CancelDuringTheStoreStopsItWithoutAMessage()
        {
            UiThread.Run(() =>
            {
                using (var standIn = TcpDeviceFixture.Start(version: "0.9"))
                using (var wizard = new Wizard())
                {
                    ToLoadPageOnEthernet(wizard, standIn);

                    wizard.Main.OnFinish(null);
                    // After the firmware the store waits 5 s for the device to restart: cancelled there.
                    Wizard.WaitUntil(() => File.Exists(Path.Combine(standIn.Folder, "144.bin")), "the firmware");
                    // The cancel comes during the 5 s restart wait that follows the firmware.
                    wizard.Load.OnCancelPage();
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    // Waiting past 6 s means a store that ignored the cancel would have gone on
                    // and written the user program by now.
                    Wizard.WaitUntil(() => watch.ElapsedMilliseconds > 6000, "the rest of the store's wait");

                    // There is no user program and no message, and the form stays open with
                    // progress hidden and Finish enabled again.
                    Assert.False(File.Exists(Path.Combine(standIn.Folder, "65520.bin")));
                    Assert.Empty(wizard.Messages);
                    Assert.False(wizard.Closed);
                    Assert.False(wizard.Main.ProgressVisibled);
                    Assert.True(wizard.Main.FinishButtonEnabled);
                }
            });
        }

        [Fact]
        public void LeavingThePortSettingsPageStopsItsPollingAlsoAfterAQuickReturn()
        {
            UiThread.Run(() =>
            {
                using (var standIn = TcpDeviceFixture.Start())
                using (var wizard = new Wizard())
                {
                    ToLoadPageOnEthernet(wizard, standIn);
                    // Going back to the port settings page restarts polling, which must enable
                    // Next again.
                    wizard.Main.OnBack();
                    Wizard.WaitUntil(() => wizard.Main.NextButtonEnabled, "Next on the port settings page");
                    // Back and Next in one go: the first polling winds up only after the second has begun.
                    wizard.Main.OnBack();
                    wizard.Main.OnNext();
                    Wizard.WaitUntil(() => wizard.Main.NextButtonEnabled, "Next again");

                    wizard.Main.OnBack();
                    var watch = System.Diagnostics.Stopwatch.StartNew();
                    Wizard.WaitUntil(() => watch.ElapsedMilliseconds > 1500, "the last round");
                    var polls = standIn.Output.Length;
                    Wizard.WaitUntil(() => watch.ElapsedMilliseconds > 4000, "a while");

                    Assert.Equal(polls, standIn.Output.Length);
                }
            });
        }

        private static void ToLoadPageOnEthernet(Wizard wizard, TcpDeviceFixture standIn)
        {
            wizard.Device.IpPort = standIn.Port;
            wizard.Settings.ConnectionTypeSelectedIndex = 1;
            wizard.Settings.IpAddress = "127.0.0.1";
            wizard.ToPortSettings();
            Wizard.WaitUntil(() => wizard.Main.NextButtonEnabled, "Next");
            wizard.Main.OnNext();
            Assert.True(wizard.Main.FinishButtonVisibled);
        }

        [Fact]
        public void BackNextAndFinishFollowThePages()
        {
            UiThread.Run(() =>
            {
                using (var wizard = new Wizard())
                {
                    wizard.Main.Initialize();
                    // On the hello page Back is disabled, Next is enabled and Finish is hidden.
                    Assert.Equal(new[] { false, true, false }, new[] { wizard.Main.BackButtonEnabled, wizard.Main.NextButtonEnabled, wizard.Main.FinishButtonVisibled });

                    wizard.Main.OnNext();
                    // Port settings: Next waits for a verified device.
                    Assert.Equal(new[] { true, false, false }, new[] { wizard.Main.BackButtonEnabled, wizard.Main.NextButtonEnabled, wizard.Main.FinishButtonVisibled });
                    Assert.IsType<PortSettingsPage>(wizard.Main.CurrentPage);

                    wizard.Main.OnBack();
                    Assert.IsType<HelloPage>(wizard.Main.CurrentPage);
                    Assert.False(wizard.Main.BackButtonEnabled);
                }
            });
        }

        /// <summary>
        /// Values from 1 to 255 are accepted. The values 0 and 256 and a non-number each set the
        /// "Address" error, which the view model's indexer returns.
        /// </summary>
        [Theory]
        [InlineData("1", true)]
        [InlineData("255", true)]
        [InlineData("0", false)]
        [InlineData("256", false)]
        [InlineData("x", false)]
        public void DeviceAddressMustLieBetween1And255(string address, bool valid)
        {
            UiThread.Run(() =>
            {
                using (var wizard = new Wizard())
                {
                    // The device starts at 7, so a refused value must leave it unchanged.
                    wizard.Device.Address = 7;
                    wizard.Settings.Address = address;

                    Assert.Equal(valid ? null : Resources.DeviceAddressIsWrong, wizard.Settings["Address"]);
                    Assert.Equal(!valid, wizard.Settings.ContainsPortSettingsErrors());
                    Assert.Equal(valid ? int.Parse(address) : 7, wizard.Device.Address);
                }
            });
        }

        [Theory]
        [InlineData("127.0.0.1", true)]
        [InlineData("127.0.0.256", false)]
        [InlineData("127.0.0", false)]
        public void IpAddressMustBeFourNumbersUpTo255(string ipAddress, bool valid)
        {
            UiThread.Run(() =>
            {
                using (var wizard = new Wizard())
                {
                    wizard.Device.IpAddress = "127.0.0.9";
                    wizard.Settings.IpAddress = ipAddress;

                    Assert.Equal(valid ? null : Resources.IpValidationError, wizard.Settings["IpAddress"]);
                    Assert.Equal(!valid, wizard.Settings.ContainsPortSettingsErrors());
                    Assert.Equal(valid ? ipAddress : "127.0.0.9", wizard.Device.IpAddress);
                    Assert.Equal(ipAddress, wizard.Settings.IpAddress);
                }
            });
        }
    }

    /// <summary>
    /// The collection shares one SerialLineFixture among its tests instead of giving each class its
    /// own.
    /// </summary>
    [Collection(SerialLineCollection.Name)]
    public class SerialWizardTests
    {
        private readonly SerialLineFixture _line;

        public SerialWizardTests(SerialLineFixture line) => _line = line;

        [Fact]
        public void ContainersVersion1ProjectIsVerifiedAndWrittenOverTheSerialLine()
        {
            UiThread.Run(() =>
            {
                // A fresh stand-in, and the defaults back afterwards: the project rewrites its ver.
                using (_line.Restart())
                using (var wizard = new Wizard("containers1"))
                {
                    // "containers1" is loaded from the Payloads folder through a file-based
                    // resource manager, in place of the built-in project.
                    wizard.ToPortSettings();
                    // The port name is set after entering the page, so polling picks it up on its
                    // next round.
                    wizard.Settings.PortName = SerialLineFixture.PortName;
                    Wizard.WaitUntil(() => wizard.Main.NextButtonEnabled, "Next");
                    wizard.Main.OnNext();

                    wizard.Main.OnFinish(null);
                    Wizard.WaitUntil(() => wizard.Closed, "the form to close");

                    Assert.Equal(new[] { Resources.String9 }, wizard.Messages);
                    var output = _line.Output;
                    Assert.Equal(new[] { "jalmenex R dev", "jalmenex W ver=1.1", "jalmenex W ver=1.2", "jalmenex R ver" }, output.Skip(output.Length - 4));
                    Assert.Equal(4, wizard.Main.ProgressMaxValue);
                }
            });
        }
    }
}
