/*
 * Holds two write paths over one Modbus connection. The first writes the additional files, each to
 * its own address, and then the user program to the current-program address. The second writes the
 * firmware through FirmwareServiceVersion4. Both paths first set the presenter's range to 0..100
 * and end on 100.
 */
using Modbus.Device;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.Services;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// Writes the project's firmware, or its additional files and user program, as device files with
/// the password, showing progress 0..100.
/// </summary>
public sealed class WriteFileByModbusService : IWriteFileByModbusService
{
    private readonly IResourcesRepository _resourcesRepository;

    public WriteFileByModbusService(IResourcesRepository resourcesRepository)
    {
        _resourcesRepository = resourcesRepository ?? throw new ArgumentNullException(nameof(resourcesRepository));
    }

    public async Task WriteUserProgram(IModbusMaster master, IModbusConnection modbusConnection,
        string password, IMainPresenter mainPresenter, CancellationToken token)
    {
        var additionalFiles = _resourcesRepository.GetAdditionalResourceFiles().ToArray();
        var userProgram = _resourcesRepository.GetUserProgramStream();
        // Each file's percent is weighted by its size, so the bar moves 0..100 over all of them.
        long total = Math.Max(1, userProgram.Length + additionalFiles.Sum(item => (long)item.Data.Length));
        long written = 0;
        StartProgress(mainPresenter);
        foreach (var file in additionalFiles)
        {
            await WriteFile(file.Data, (ushort)file.Address);
            // Advances only after a file's write completes, so the next file's base includes it.
            written += file.Data.Length;
        }

        await WriteFile(userProgram, ProtocolConstants.CurrentPrgAddress);
        // Set after all writes, whatever percent was reported last.
        mainPresenter.ProgressCurrentValue = 100;

        Task WriteFile(byte[] data, ushort address)
        {
            // Captured when the write starts, because written keeps growing while later files are
            // written.
            var before = written;
            return modbusConnection.WriteFile(data, master, address, password, token,
                percent => mainPresenter.ProgressCurrentValue = (int)((100 * before + percent * data.Length) / total));
        }
    }

    public async Task WriteFirmware(IModbusMaster master, IModbusConnection modbusConnection,
        string password, IMainPresenter mainPresenter, CancellationToken token)
    {
        byte[] firmware;
        // Copies the firmware stream into memory to get a byte array, and both streams are
        // disposed before the write begins.
        using (var stream = _resourcesRepository.GetFirmwareStream())
        using (var memory = new MemoryStream())
        {
            stream.CopyTo(memory);
            firmware = memory.ToArray();
        }

        StartProgress(mainPresenter);
        // The service's percent goes straight to the presenter, with no weighting.
        await new FirmwareServiceVersion4(modbusConnection).WriteFirmware(master, firmware, password, token,
            percent => mainPresenter.ProgressCurrentValue = percent);
        mainPresenter.ProgressCurrentValue = 100;
    }

    private static void StartProgress(IMainPresenter mainPresenter)
    {
        mainPresenter.ProgressMaxValue = 100;
        mainPresenter.ProgressCurrentValue = 0;
    }
}
