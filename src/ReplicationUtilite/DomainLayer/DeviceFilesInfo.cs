/*
 * Gathers the fixed file names and command texts for device files as compile-time constants, so
 * code in the assembly shares one spelling of each.
 */
namespace ReplicationUtilite.DomainLayer;

internal static class DeviceFilesInfo
{
    public const string DisableLogicCommandText = "stopProgramm";
    public const string RebootCommandText = "I will restart the device now!";
    public const string CommandFileName = "Command.file";
    public const string RebootFileName = "Файл удалённой перезагрузки";
    public const string FirmwareFileName = "firmware.fw";
    public const string PrgFileName = "current.prg";
}
