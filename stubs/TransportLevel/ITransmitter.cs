// Stand-in for the outside transport library: the transmitter contract that the commands and
// the agent call.
using System;
using System.Collections.Generic;

namespace TransportLevel
{
    /// <summary>
    /// Sends one request and returns the answer, which is empty when none came.
    /// </summary>
    public interface ITransmitter
    {
        IList<byte> Transmite(IEnumerable<byte> dataSend, byte endByte);

        void OpenPort();

        void ClosePort();

        void RegisterLazyAction(Action action);
    }

    public enum ReadWriteMode
    {
        Read,
        Write
    }
}
