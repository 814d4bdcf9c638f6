/*
 * Uploads files to the controller over SCP, always on port 22 into a fixed home folder with a
 * fixed user. Every upload first writes a command file that disables logic, then sends the
 * payload, and finally writes a reboot command file. WriteUserProgram sends the additional
 * resource files before the program file and reports progress over their combined size.
 * WriteFirmware sends a single firmware stream. Each file goes through WriteFileAsync, which
 * rewinds the stream and retries on any error.
 */
using System.Text;
using Expressions;
using ReplicationUtilite.DomainLayer;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public class WriteFileByScpService : IWriteFileByScpService
{
    /// <summary>
    /// Fixed SCP connection settings. Only the password can come from the caller, and
    /// WriteFileAsync substitutes DefaultPassword when the caller's is empty.
    /// </summary>
    private const int Port = 22;
    private const string UserName = "user";
    private const string DefaultPassword = "superkey";
    private const string TargetFolder = "/home/user";

    private readonly IScpConnection _scpConnection;
    private readonly IResourcesRepository _resourcesRepository;

    /// <summary>
    /// Read once in the constructor. WriteCommandFile uses it to encode the command texts into
    /// bytes.
    /// </summary>
    private readonly int _codePage;


    public WriteFileByScpService(IScpConnection scpConnection, IResourcesRepository resourcesRepository)
    {
        _scpConnection = scpConnection;
        _resourcesRepository = resourcesRepository;
        _codePage = resourcesRepository.GetCodePage();
    }

    public async Task WriteUserProgram(string password, string hostAddress, IMainPresenter mainPresenter,
        CancellationToken token)
    {
        await DisableLogic(password, hostAddress, token);
        var additionalFiles = _resourcesRepository.GetAdditionalResourceFiles().ToArray();
        var userProgramData = _resourcesRepository.GetUserProgramStream();

        // Total size in bytes across all uploads. For example, two extra files of 300 and 200
        // bytes plus a 500-byte program give 1000.
        var totalFilesSize = userProgramData.Length + additionalFiles.Sum(item => item.Data.Length);
        // Returns the bytes already sent, 500 in the example. The program upload's progress is
        // offset by this amount.
        var uploadedFilesSize =
            await WriteAdditionalResourceFiles(additionalFiles, password, hostAddress, totalFilesSize, mainPresenter, token);
        using (var userProgram = new MemoryStream(userProgramData))
        {
            await WriteFileAsync(userProgram, DeviceFilesInfo.PrgFileName, size =>
                UpdateUploadProgress(size, uploadedFilesSize, totalFilesSize, mainPresenter), password, hostAddress,
                token);
            // Set to exactly 100 because the integer division in UpdateUploadProgress can stop
            // short of it.
            mainPresenter.ProgressCurrentValue = 100;
        }

        // The reboot command is sent only after every file has uploaded. An exception skips it.
        await RebootDevice(password, hostAddress, token);
    }

    public async Task WriteFirmware(string password, string hostAddress, IMainPresenter mainPresenter,
        CancellationToken token)
    {
        await DisableLogic(password, hostAddress, token);
        using (var firmware = _resourcesRepository.GetFirmwareStream())
        {
            var totalFileSize = firmware.Length;
            // The offset is 0 because the firmware is the only file counted in the total.
            await WriteFileAsync(firmware, DeviceFilesInfo.FirmwareFileName, size => UpdateUploadProgress(size, 0, totalFileSize, mainPresenter)
                , password, hostAddress, token);
            mainPresenter.ProgressCurrentValue = 100;
        }

        await RebootDevice(password, hostAddress, token);
    }

    private Task DisableLogic(string password, string hostAddress, CancellationToken token)
    {
        System.Diagnostics.Debug.WriteLine("Отправка файла Command");
        return WriteCommandFile(DeviceFilesInfo.DisableLogicCommandText, DeviceFilesInfo.CommandFileName, password, hostAddress, token);
    }

    private Task RebootDevice(string password, string hostAddress, CancellationToken token)
    {
        System.Diagnostics.Debug.WriteLine("Отправка файла Reboot");
        return WriteCommandFile(DeviceFilesInfo.RebootCommandText, DeviceFilesInfo.RebootFileName, password, hostAddress,
            token);
    }

    private async Task WriteCommandFile(string commandText, string fileName, string password, string hostAddress,
        CancellationToken cancellationToken)
    {
        using var stream = new MemoryStream(Encoding.GetEncoding(_codePage).GetBytes(commandText));
        // A null callback means command files do not move the progress bar.
        await WriteFileAsync(stream, fileName, null, password, hostAddress, cancellationToken);
    }

    private async Task<int> WriteAdditionalResourceFiles(IEnumerable<AdditionalFile> additionalResources,
        string password, string hostAddress, long totalFilesSize, IMainPresenter mainPresenter, CancellationToken token)
    {
        // The lambda below reads this variable when it runs, so each file's progress is offset by
        // the bytes of the files already finished.
        var uploadedFilesSize = 0;
        foreach (var additionalFile in additionalResources)
        {
            using var memory = new MemoryStream(additionalFile.Data);
            await WriteFileAsync(memory, additionalFile.Name, size => UpdateUploadProgress(size, uploadedFilesSize, totalFilesSize, mainPresenter)
                , password, hostAddress, token);
            uploadedFilesSize += additionalFile.Data.Length;
        }

        return uploadedFilesSize;
    }

    /// <summary>
    /// Gives at most three tries. The first failure waits 2 s and the second waits 5 s. After the
    /// third failure, Skip(2) leaves the list empty, DefaultIfEmpty returns -1, and the last
    /// exception is wrapped in CommunicationWithDeviceWasLostException. The cancellation token is
    /// checked once up front and then passed to the transfer and the delay.
    /// </summary>
    private async Task WriteFileAsync(Stream fileStream, string fileName,
        Action<long>? uploadCallback, string? password, string hostAddress, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        var timeouts = new[] { 2_000, 5_000 };
        var attempts = 0;
        while (true)
        {
            int delay;
            // Rewinds before each try so that a retry sends the file from its start. A stream that
            // cannot seek is resent from wherever the failed try stopped.
            if (fileStream.CanSeek)
                fileStream.Seek(0, SeekOrigin.Begin);
            try
            {
                // Both null and empty fall back to DefaultPassword.
                password = string.IsNullOrEmpty(password) ? DefaultPassword : password;
                await _scpConnection.WriteFile(fileName, fileStream, TargetFolder, hostAddress, Port, UserName,
                    password,
                    token, uploadCallback);
                break;
            }
            catch (Exception ex)
            {
                delay = timeouts.Skip(attempts).DefaultIfEmpty(-1).First();
                if (delay < 0)
                    throw new CommunicationWithDeviceWasLostException(Resources.DeviceWasLost, ex);
            }

            System.Diagnostics.Debug.WriteLine($"{attempts} попытка записи файла по SCP.");
            await TaskScheduler.Default.Delay(delay, token);
            attempts++;
        }
    }

    private static void UpdateUploadProgress(long size, int uploadedFilesSize, long totalSize,
        IMainPresenter mainPresenter)
    {
        // The multiplication comes before the division and uses long arithmetic, then truncates.
        // For example, with 500 bytes finished, size 250 and a total of 1000, the result is
        // 100*750/1000 = 75.
        var percent = (int)((100 * (uploadedFilesSize + size)) / (totalSize));
        mainPresenter.ProgressCurrentValue = percent;
    }
}
