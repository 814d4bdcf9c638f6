// Stand-in for the outside transport library: request/response exchange over a serial port.
using System;
using System.Collections.Generic;
using System.IO.Ports;
using System.Linq;

namespace TransportLevel
{
    public class RequestResponseCommunication : ITransmitter
    {
        private readonly SerialPort _serialPort;

        public RequestResponseCommunication(SerialPort serialPort)
        {
            _serialPort = serialPort ?? throw new ArgumentNullException(nameof(serialPort));
        }

        public void OpenPort()
        {
            if (!_serialPort.IsOpen) _serialPort.Open();
        }

        public void ClosePort()
        {
            if (_serialPort.IsOpen) _serialPort.Close();
        }

        public void RegisterLazyAction(Action action) => action();

        /// <summary>
        /// Writes the request and reads the answer up to and including the end byte; an empty list
        /// when the read timeout passes first.
        /// </summary>
        public IList<byte> Transmite(IEnumerable<byte> dataSend, byte endByte)
        {
            var request = dataSend.ToArray();
            var answer = new List<byte>();
            _serialPort.DiscardInBuffer();
            _serialPort.Write(request, 0, request.Length);
            try
            {
                int value;
                do
                {
                    value = _serialPort.ReadByte();
                    if (value < 0) return new List<byte>();
                    answer.Add((byte)value);
                } while (value != endByte);
            }
            catch (TimeoutException)
            {
                return new List<byte>();
            }
            return answer;
        }
    }
}
