/*
 * Contract for a device's files and parameters, with the Modbus master passed on each call.
 * Parameters are addressed by start register and length, and the generic overloads convert between
 * bytes and T through an IModbusValueConverter. File calls take an optional password, and
 * WriteFile can report progress as an int through a callback. Every member returns a Task and
 * accepts a CancellationToken.
 */
using Modbus.Device;
using Jalmenex.MxProtocolCommon.DataConverters;

namespace Jalmenex.MxProtocolCommon.Connections;

/// <summary>
/// Files and parameters of one device through a Modbus master
/// </summary>
public interface IModbusConnection
{
    Task<byte[]> ReadFile(IModbusMaster master, ushort register, string password = null, CancellationToken token = default);

    Task<byte[]> ReadParameter(IModbusMaster master, ushort register, ushort dataLength, CancellationToken token = default);

    Task<T> ReadParameter<T>(IModbusMaster master, ushort register, ushort dataLength,
                             IModbusValueConverter<T> converter,
                             CancellationToken token = default);

    Task WriteFile(byte[] file, IModbusMaster master, ushort register, string password = null, CancellationToken token = default, Action<int> progressReporter = null);

    Task WriteParameter(byte[] data, IModbusMaster master, ushort register, CancellationToken token = default);

    Task WriteParameter<T>(T data, IModbusMaster master, ushort register,
                           IModbusValueConverter<T> converter,
                           CancellationToken token = default);
}
