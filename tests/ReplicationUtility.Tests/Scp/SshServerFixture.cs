// The device's SCP side: Debian's OpenSSH server on 127.0.0.1 port 22 with the account `user` (home /home/user,
// password the default that WriteFileByScpService names). Sets the account up when it is missing, starts sshd
// for the run when nothing listens on port 22 yet, and stops it by its process id.
using System;
using System.Diagnostics;
using System.Net.Sockets;
using System.Threading;

namespace ReplicationUtility.Tests.Scp
{
    public sealed class SshServerFixture : IDisposable
    {
        public const string Home = "/home/user";
        private readonly Process _sshd;

        public SshServerFixture()
        {
            Shell("id user >/dev/null 2>&1 || { useradd -m -d /home/user -s /bin/sh user && echo user:superkey | chpasswd; }; " +
                  "mkdir -p /run/sshd; ssh-keygen -A >/dev/null");
            if (Listening()) return;
            _sshd = Process.Start(new ProcessStartInfo("/usr/sbin/sshd", "-D -e -p 22 -o ListenAddress=127.0.0.1 -o PasswordAuthentication=yes")
            {
                UseShellExecute = false, RedirectStandardError = true
            });
            _sshd.ErrorDataReceived += (s, e) => { };
            _sshd.BeginErrorReadLine();
            for (var i = 0; i < 100 && !Listening(); i++) Thread.Sleep(100);
            if (!Listening()) throw new InvalidOperationException("sshd did not start on 127.0.0.1:22 (apt-get install openssh-server).");
        }

        private static bool Listening()
        {
            try
            {
                using (var client = new TcpClient()) { client.Connect("127.0.0.1", 22); return true; }
            }
            catch (SocketException) { return false; }
        }

        private static void Shell(string command)
        {
            using (var process = Process.Start(new ProcessStartInfo("sh", "-c \"" + command + "\"") { UseShellExecute = false }))
                process.WaitForExit();
        }

        public void Dispose()
        {
            Fixtures.DeviceStandIn.Kill(_sshd);
        }
    }
}
