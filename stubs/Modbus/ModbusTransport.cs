// Stand-in for the transports of NModbus (the Modbus master library): RTU framing over a serial
// port and MBAP framing over TCP, written for this project from the Modbus specification.
using System;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Net.Sockets;
using Modbus.Utility;

namespace Modbus.IO
{
    /// <summary>Sends one request PDU and returns the response PDU. Timeouts are in milliseconds.</summary>
    public abstract class ModbusTransport : IDisposable
    {
        private readonly object _sync = new object();

        public int ReadTimeout { get; set; } = 1000;
        public int WriteTimeout { get; set; } = 1000;

        /// <summary>Throws SlaveException for an exception response, TimeoutException/IOException on the line.</summary>
        internal byte[] Exchange(byte slave, byte[] pdu)
        {
            byte[] response;
            lock (_sync)
                response = ExchangeFrame(slave, pdu);
            if (response[0] == (pdu[0] | 0x80))
                throw new SlaveException(pdu[0], response[1]);
            if (response[0] != pdu[0])
                throw new IOException($"Unexpected function {response[0]} in response to {pdu[0]}.");
            return response;
        }

        protected abstract byte[] ExchangeFrame(byte slave, byte[] pdu);

        public virtual void Dispose() { }

        /// <summary>Bytes after the function code: exception code, fixed 4 (fc 16) or a counted block.</summary>
        protected static int RemainingLength(byte function, Func<byte> readByte, out byte[] prefix)
        {
            prefix = new byte[0];
            if ((function & 0x80) != 0) return 1;
            if (function == 16) return 4;
            var count = readByte();
            prefix = new[] { count };
            return count;
        }

        protected static byte[] ReadExactly(Func<byte[], int, int, int> read, int count)
        {
            var buffer = new byte[count];
            for (var offset = 0; offset < count;)
            {
                var n = read(buffer, offset, count - offset);
                if (n <= 0) throw new IOException("Connection closed by the device.");
                offset += n;
            }
            return buffer;
        }
    }

    /// <summary>RTU: slave + PDU + CRC-16 low byte first. The serial port belongs to its owner.</summary>
    public sealed class ModbusRtuTransport : ModbusTransport
    {
        private readonly SerialPort _port;

        public ModbusRtuTransport(SerialPort port) => _port = port ?? throw new ArgumentNullException(nameof(port));

        protected override byte[] ExchangeFrame(byte slave, byte[] pdu)
        {
            _port.ReadTimeout = ReadTimeout;
            _port.WriteTimeout = WriteTimeout;
            var frame = new[] { slave }.Concat(pdu).ToArray();
            frame = frame.Concat(ModbusUtility.CalculateCrc(frame)).ToArray();
            _port.DiscardInBuffer();
            _port.Write(frame, 0, frame.Length);

            Func<byte[], int, int, int> read = _port.Read;
            var head = ReadExactly(read, 2);
            var rest = RemainingLength(head[1], () => ReadExactly(read, 1)[0], out var prefix);
            var body = ReadExactly(read, rest + 2);
            var response = head.Concat(prefix).Concat(body.Take(rest)).ToArray();
            if (!ModbusUtility.CalculateCrc(response).SequenceEqual(body.Skip(rest)))
                throw new IOException("CRC error in the device's response.");
            if (head[0] != slave)
                throw new IOException($"Response from slave {head[0]} instead of {slave}.");
            return response.Skip(1).ToArray();
        }
    }

    /// <summary>TCP: MBAP header (transaction id, protocol 0, length, unit id) + PDU. Disposing closes the connection.</summary>
    public sealed class ModbusTcpTransport : ModbusTransport
    {
        private readonly TcpClient _client;
        private ushort _transactionId;

        public ModbusTcpTransport(TcpClient client) => _client = client ?? throw new ArgumentNullException(nameof(client));

        protected override byte[] ExchangeFrame(byte slave, byte[] pdu)
        {
            var stream = _client.GetStream();
            stream.ReadTimeout = ReadTimeout;
            stream.WriteTimeout = WriteTimeout;
            var id = ++_transactionId;
            var length = pdu.Length + 1;
            var frame = new byte[] { (byte)(id >> 8), (byte)id, 0, 0, (byte)(length >> 8), (byte)length, slave }
                .Concat(pdu).ToArray();
            stream.Write(frame, 0, frame.Length);

            var header = ReadExactly(stream.Read, 7);
            var responseLength = (header[4] << 8 | header[5]) - 1;
            if ((header[0] << 8 | header[1]) != id || responseLength < 2)
                throw new IOException("Malformed or mismatched response header.");
            return ReadExactly(stream.Read, responseLength);
        }

        public override void Dispose() => _client.Close();
    }
}
