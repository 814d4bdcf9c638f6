using System.Security.Cryptography;
using Modbus.Device;
using Jalmenex.MxProtocolCommon;
using Jalmenex.MxProtocolCommon.Connections;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

/// <summary>
/// The device keeps its password file encrypted with its password: reading it with a password
/// tells whether that password is the device's.
/// </summary>
public sealed class CheckDevicePasswordService : ICheckDevicePasswordService
{
    public async Task<bool> IsPasswordAccess(IModbusConnection connection, IModbusMaster master, CancellationToken token)
    {
        return !await CheckPassword(string.Empty, connection, master, token);
    }

    public async Task<bool> CheckPassword(string? password, IModbusConnection connection, IModbusMaster master,
        CancellationToken token)
    {
        try
        {
            await connection.ReadFile(master, ProtocolConstants.PasswordFileAddress, password ?? string.Empty, token);
            return true;
        }
        // A serial connection hands the failure on wrapped in an AggregateException.
        catch (Exception exception) when (exception.GetBaseInnerException() is CryptographicException)
        {
            return false;
        }
    }
}
