/*
 * Creates a TransmitterAgent over the given serial port the first time one is asked for, and
 * returns that same agent on later calls. Disposing disposes the agent only if one was created,
 * and does nothing the second time.
 */
using System;
using System.IO.Ports;
using TransportLevel;

namespace ReplicationUtilite.Factories
{
    public sealed class TransmitterLazySingleton : IDisposable
    {
        private readonly SerialPort _serialPort;
        private TransmitterAgent _transmitterAgent;
        private bool _disposed;

        public TransmitterLazySingleton(SerialPort serialPort)
        {
            _serialPort = serialPort;
        }

        public TransmitterAgent GetInstance()
        {
            // The agent wraps a RequestResponseCommunication on the stored port.
            return _transmitterAgent ?? (_transmitterAgent = new TransmitterAgent(
                new RequestResponseCommunication(_serialPort)));
        }

        public void Dispose()
        {
            if (_disposed) return;
            _transmitterAgent?.Dispose();
            _disposed = true;
        }
    }
}
