/*
 * Wraps another Modbus connection and keeps the serial port open only while a file transfer runs.
 * Parameter reads and writes go straight to the inner connection without touching the port, so the
 * port's state for them is left to the caller. WriteFile and ReadFile open the port, start the
 * inner transfer, and attach a continuation that closes the port when the transfer ends. That
 * continuation runs on the caller's synchronization context if there is one, and otherwise on the
 * current scheduler.
 */
using Modbus.Device;
using System;
using System.IO.Ports;
using System.Threading;
using System.Threading.Tasks;
using Jalmenex.MxProtocolCommon.Connections;
using Jalmenex.MxProtocolCommon.DataConverters;

namespace ReplicationUtilite.InfrastructureLayer.ContainersVer2
{
    public sealed class SerialPortConnection : IModbusConnection
    {
        /// <summary>
        /// Every call is forwarded to this inner connection, which the constructor requires to be
        /// non-null.
        /// </summary>
        private readonly IModbusConnection _connection;
        private readonly SerialPort _serialPort;

        public SerialPortConnection(IModbusConnection connection, SerialPort serialPort)
        {
            if (connection == null) throw new ArgumentNullException("connection");
            _connection = connection;
            _serialPort = serialPort;
        }

        /// <summary>
        /// Forwarded unchanged, including the token.
        /// </summary>
        public Task WriteParameter(byte[] data, IModbusMaster master, ushort register,
            CancellationToken token = default(CancellationToken))
        {
            return _connection.WriteParameter(data, master, register, token);
        }

        public Task WriteParameter<T>(T data, IModbusMaster master, ushort register, IModbusValueConverter<T> converter,
            CancellationToken token = default(CancellationToken))
        {
            return _connection.WriteParameter(data, master, register, converter, token);
        }

        public Task<byte[]> ReadParameter(IModbusMaster master, ushort register, ushort dataLength,
            CancellationToken token = default(CancellationToken))
        {
            return _connection.ReadParameter(master, register, dataLength, token);
        }

        public Task<T> ReadParameter<T>(IModbusMaster master, ushort register, ushort dataLength,
            IModbusValueConverter<T> converter, CancellationToken token = default(CancellationToken))
        {
            return _connection.ReadParameter(master, register, dataLength, converter, token);
        }

        public Task WriteFile(byte[] file, IModbusMaster master, ushort register, string password = null,
            CancellationToken token = default(CancellationToken), Action<int> progressReporter = null)
        {
            // If Open throws, no transfer starts and the exception reaches the caller directly
            // instead of through the returned task.
            _serialPort.Open();
            var task = _connection.WriteFile(file, master, register, password, token, progressReporter);
            // With no continuation options and no token the port closes whether the transfer
            // succeeded, failed or was cancelled; a failure is then passed on.
            return task.ContinueWith(t => { _serialPort.Close(); t.GetAwaiter().GetResult(); },
                CancellationToken.None, TaskContinuationOptions.None, GetSynchronizationContextScheduler());         
        }

        public Task<byte[]> ReadFile(IModbusMaster master, ushort register, string password = null,
            CancellationToken token = default(CancellationToken))
        {
            _serialPort.Open();
            var task = _connection.ReadFile(master, register, password, token);
            // The port is closed whatever the outcome. t.Result then returns the file, or rethrows
            // a failure wrapped in an AggregateException, unlike WriteFile, which rethrows the
            // original exception.
            return task.ContinueWith(t =>
                {
                    _serialPort.Close();
                    return t.Result;
                },
                CancellationToken.None, TaskContinuationOptions.None, GetSynchronizationContextScheduler());
        }

        /// <summary>
        /// Lets the close and the result handling run back on the UI or other context that called
        /// the method.
        /// </summary>
        private static TaskScheduler GetSynchronizationContextScheduler()
        {
            return SynchronizationContext.Current != null
                ? TaskScheduler.FromCurrentSynchronizationContext()
                : TaskScheduler.Current;
        }
    }
}
