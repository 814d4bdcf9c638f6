// Stand-in for the masters of NModbus (the Modbus master library): only the members the project
// calls, doing real requests over the transports in ModbusTransport.cs.
using System;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using System.Threading.Tasks;
using Modbus.IO;

namespace Modbus.Device
{
    public interface IModbusMaster : IDisposable
    {
        ModbusTransport Transport { get; }

        /// <summary>Function 3.</summary>
        Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints);

        /// <summary>Function 16.</summary>
        Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data);
    }

    public abstract class ModbusMaster : IModbusMaster
    {
        protected ModbusMaster(ModbusTransport transport) => Transport = transport;

        public ModbusTransport Transport { get; }

        public Task<ushort[]> ReadHoldingRegistersAsync(byte slaveAddress, ushort startAddress, ushort numberOfPoints)
        {
            return Task.Run(() =>
            {
                var response = Transport.Exchange(slaveAddress,
                    new byte[] { 3, Hi(startAddress), Lo(startAddress), Hi(numberOfPoints), Lo(numberOfPoints) });
                if (response[1] != numberOfPoints * 2 || response.Length != 2 + numberOfPoints * 2)
                    throw new System.IO.IOException("Wrong byte count in the read registers response.");
                return Enumerable.Range(0, numberOfPoints)
                                 .Select(i => (ushort)(response[2 + 2 * i] << 8 | response[3 + 2 * i])).ToArray();
            });
        }

        public Task WriteMultipleRegistersAsync(byte slaveAddress, ushort startAddress, ushort[] data)
        {
            var pdu = new byte[] { 16, Hi(startAddress), Lo(startAddress), 0, (byte)data.Length, (byte)(data.Length * 2) }
                .Concat(data.SelectMany(r => new[] { Hi(r), Lo(r) })).ToArray();
            return Task.Run(() => Transport.Exchange(slaveAddress, pdu));
        }

        /// <summary>Sends a PDU and returns the response PDU (for the extension methods).</summary>
        internal byte[] Execute(byte slaveAddress, byte[] pdu) => Transport.Exchange(slaveAddress, pdu);

        public virtual void Dispose() => Transport.Dispose();

        private static byte Hi(ushort value) => (byte)(value >> 8);
        private static byte Lo(ushort value) => (byte)value;
    }

    public sealed class ModbusSerialMaster : ModbusMaster
    {
        private ModbusSerialMaster(SerialPort port) : base(new ModbusRtuTransport(port)) { }

        /// <summary>RTU master on a port its owner opens and closes; disposing the master leaves the port alone.</summary>
        public static ModbusMaster CreateRtu(SerialPort serialPort) => new ModbusSerialMaster(serialPort);
    }

    public sealed class ModbusIpMaster : ModbusMaster
    {
        private ModbusIpMaster(TcpClient client) : base(new ModbusTcpTransport(client)) { }

        /// <summary>TCP master on a connected client; disposing the master closes the connection.</summary>
        public static ModbusMaster CreateIp(TcpClient tcpClient) => new ModbusIpMaster(tcpClient);
    }
}
