/*
 * Uploads a stream to a remote folder over SCP on a long-running task, with a new SSH session for
 * each call. Cancelling disposes the client, which makes a blocking connect or upload fail. That
 * failure is then reported as an OperationCanceledException. The stream is only read and is not
 * disposed here.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Renci.SshNet;
using ReplicationUtilite.ApplicationLayer.ContainersVer2;

namespace ReplicationUtilite.InfrastructureLayer.ContainersVer2
{
    /// <summary>
    /// Uploads one file by SCP in its own SSH session; cancelling the token drops the session.
    /// </summary>
    public sealed class ScpConnection : IScpConnection
    {
        public Task WriteFile(string fileName, Stream fileStream, string targetFolder, string host, int port,
            string username, string password, CancellationToken cancellationToken, Action<long> onUploading = null)
        {
            // Passing the token means a token that is already cancelled cancels the task before it
            // runs. LongRunning is used because Connect and Upload block the thread.
            return Task.Factory.StartNew(() =>
            {
                using (var client = new ScpClient(host, port, username, password))
                using (cancellationToken.Register(client.Dispose))
                {
                    try
                    {
                        // The callback receives the cumulative count of bytes uploaded so far.
                        if (onUploading != null) client.Uploading += (sender, args) => onUploading(args.Uploaded);
                        client.Connect();
                        // Trailing slashes are trimmed before joining: "/data/" and "/data" both
                        // give "/data/a.bin" for "a.bin", and "/" gives "/a.bin".
                        client.Upload(fileStream, targetFolder.TrimEnd('/') + "/" + fileName);
                        client.Disconnect();
                    }
                    catch (Exception) when (cancellationToken.IsCancellationRequested)
                    {
                        // Errors raised without cancellation propagate unchanged.
                        throw new OperationCanceledException(cancellationToken);
                    }
                }
            }, cancellationToken, TaskCreationOptions.LongRunning, TaskScheduler.Default);
        }
    }
}
