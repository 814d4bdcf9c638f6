/*
 * Declares the Modbus route for writing a user program or firmware to a device; both calls take
 * the Modbus master, the connection, a password, the main presenter and a cancellation token.
 */
using System.Threading;
using System.Threading.Tasks;
using Modbus.Device;
using Jalmenex.MxProtocolCommon.Connections;

namespace ReplicationUtilite.ApplicationLayer.ContainersVer2;

public interface IWriteFileByModbusService
{
    Task WriteUserProgram(IModbusMaster master, IModbusConnection modbusConnection,
        string password, IMainPresenter mainPresenter, CancellationToken token);

    Task WriteFirmware(IModbusMaster master, IModbusConnection modbusConnection,
        string password, IMainPresenter mainPresenter, CancellationToken token);
}
