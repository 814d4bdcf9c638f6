// Stand-in for a controller's serial interface (a device is not rebuilt here): reads the pty end of the line
// and tells the two kinds of frame apart by their first byte: '#' starts a Jalmenex frame (ending in byte 13),
// anything else a Modbus RTU frame (slave, PDU, CRC-16 low byte first) whose length follows from its function
// code, or, for an unknown function, from a pause on the line.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Modbus.Utility;
using TransportLevel;

namespace DeviceSimulator
{
    internal sealed class SerialLine
    {
        private const int PauseMilliseconds = 100;

        private readonly Stream _stream;
        private readonly Device _device;
        private readonly BlockingCollection<byte[]> _chunks = new BlockingCollection<byte[]>();
        private readonly List<byte> _buffer = new List<byte>();

        public SerialLine(Stream stream, Device device)
        {
            _stream = stream;
            _device = device;
        }

        public void Run()
        {
            new System.Threading.Thread(ReadLine) { IsBackground = true }.Start();
            while (true)
            {
                if (!_chunks.TryTake(out var chunk, _buffer.Count == 0 ? -1 : PauseMilliseconds))
                {
                    if (_chunks.IsCompleted) break;
                    // A pause: what is buffered is one whole frame or garbage.
                    if (_buffer[0] != JalmenexProtocol.StartByte && IsCrcValid(_buffer.Count)) AnswerModbus(_buffer.Count);
                    else Program.Log($"serial: dropped {_buffer.Count} bytes");
                    _buffer.Clear();
                    continue;
                }
                _buffer.AddRange(chunk);
                while (TakeFrame()) { }
            }
            Program.Log("serial: line closed");
            Environment.Exit(1);
        }

        private void ReadLine()
        {
            var buffer = new byte[512];
            try
            {
                int n;
                while ((n = _stream.Read(buffer, 0, buffer.Length)) > 0)
                    _chunks.Add(buffer.Take(n).ToArray());
            }
            catch (IOException)
            {
            }
            _chunks.CompleteAdding();
        }

        /// <summary>Answers the first whole frame in the buffer and removes it; false when none is whole yet.</summary>
        private bool TakeFrame()
        {
            if (_buffer.Count == 0) return false;
            if (_buffer[0] == JalmenexProtocol.StartByte)
            {
                var end = _buffer.IndexOf(JalmenexProtocol.EndByte);
                if (end < 0) return false;
                var answer = _device.ProcessJalmenex(_buffer.Take(end + 1).ToArray());
                _buffer.RemoveRange(0, end + 1);
                if (answer != null) Write(answer.ToArray());
                return true;
            }
            var length = RtuLength();
            if (length == null || _buffer.Count < length) return false;
            if (IsCrcValid(length.Value))
            {
                AnswerModbus(length.Value);
                _buffer.RemoveRange(0, length.Value);
                return true;
            }
            Program.Log($"serial: CRC error, dropped {_buffer.Count} bytes");
            _buffer.Clear();
            return false;
        }

        /// <summary>Length of a request frame with its CRC, null while unknown.</summary>
        private int? RtuLength()
        {
            if (_buffer.Count < 2) return null;
            switch (_buffer[1])
            {
                case 3: return 8;
                case 16: return _buffer.Count < 7 ? (int?)null : 9 + _buffer[6];
                case 20:
                case 21: return _buffer.Count < 3 ? (int?)null : 5 + _buffer[2];
                default: return null;
            }
        }

        private bool IsCrcValid(int length) =>
            length > 3 && ModbusUtility.CalculateCrc(_buffer.Take(length - 2).ToArray()).SequenceEqual(_buffer.Skip(length - 2).Take(2));

        private void AnswerModbus(int length)
        {
            if (_buffer[0] != _device.Address)
            {
                Program.Log($"rtu slave {_buffer[0]}: no answer");
                return;
            }
            var response = new[] { _device.Address }.Concat(_device.Process(_buffer.Skip(1).Take(length - 3).ToArray())).ToArray();
            Write(response.Concat(ModbusUtility.CalculateCrc(response)).ToArray());
        }

        private void Write(byte[] frame)
        {
            _stream.Write(frame, 0, frame.Length);
            _stream.Flush();
        }
    }
}
