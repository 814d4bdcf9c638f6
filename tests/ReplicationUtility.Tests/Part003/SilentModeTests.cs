using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ReplicationUtility.Tests.Fixtures;
using Windows.ReplicationUtility.DomainLayer;
using Windows.ReplicationUtility.InfrastructureLayer.Adapters;
using Windows.ReplicationUtility.Properties;
using Xunit;

namespace ReplicationUtility.Tests.Part003
{
    /// <summary>
    /// ReplicationUtility.exe /silent as a process against the device stand-in on TCP (needs a display, as the
    /// whole test run does).
    /// </summary>
    public class SilentModeTests
    {
        [Theory]
        [InlineData(null, "ipAddress=127.0.0.1 ipPort={0}", null)]
        [InlineData("secret", "ipAddress=127.0.0.1 ipPort={0} password=wrong", nameof(Resources.PasswordIsWrong))]
        [InlineData(null, "portName=PORT3 address=1", nameof(Resources.WrongCommandLineArguments))]
        public void SilentModeWritesTheProjectPrintingProgressOrFailsWithExitCode1(string? password, string arguments, string? error)
        {
            using (var standIn = TcpDeviceFixture.Start(password: password))
            {
                // Beside the tests (the assembly itself may run from a shadow copy without its dependencies).
                var exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ReplicationUtility.exe");
                var start = new ProcessStartInfo("mono", $"\"{exe}\" /silent " + string.Format(arguments, standIn.Port))
                {
                    UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = standIn.Folder
                };
                using (var process = Process.Start(start))
                {
                    // Both streams are read at the same time, before the wait. Otherwise the child
                    // could block on a full pipe while the test waits for it to exit.
                    var errorText = process.StandardError.ReadToEndAsync();
                    var outputText = process.StandardOutput.ReadToEndAsync();
                    // After 60 s a process that is still running is killed, so the assertion below
                    // reports what it printed instead of hanging the test run.
                    if (!process.WaitForExit(60000)) process.Kill();
                    Assert.True(process.HasExited && outputText.Wait(5000), "still running: " + outputText.Result + errorText.Result);
                    // Mono's X11 layer may print this notice on some starts; it is not the program's output.
                    var errors = errorText.Result.Replace("Could not set X locale modifiers\n", "");
                    // Trimming removes any trailing \r, and empty lines are dropped, so First and
                    // Last are the first and last real output lines.
                    var output = outputText.Result.Split('\n').Select(line => line.Trim()).Where(line => line != "").ToArray();

                    var userProgram = Path.Combine(standIn.Folder, "65520.bin");
                    if (error != null)
                    {
                        Assert.Equal(1, process.ExitCode);
                        // error holds a resource name, and its text is what the program must
                        // print.
                        Assert.Equal(Resources.ResourceManager.GetString(error), errors.Trim());
                        Assert.False(File.Exists(userProgram));
                        return;
                    }
                    Assert.Equal(0, process.ExitCode);
                    Assert.Equal("", errors);
                    Assert.Equal("progressMaxValue=100", output.First());
                    Assert.Equal("progressValue=100", output.Last());
                    // The expected bytes come from a ResourcesRepository built the way the program
                    // builds it.
                    Assert.Equal(new ResourcesRepository(new ProjectResourceManagerProxy()).GetUserProgramStream(), File.ReadAllBytes(userProgram));
                }
            }
        }
    }
}
