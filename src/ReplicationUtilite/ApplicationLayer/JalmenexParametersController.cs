/*
 * Reads or writes a single device parameter as a background task. Each call takes the protocol and
 * address from the injected device, encodes a request, sends it through the given transmitter
 * until the protocol end byte, and decodes the reply into the parameter's Value.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using TransportLevel;
using ReplicationUtilite.Properties;

namespace ReplicationUtilite.ApplicationLayer
{
    internal class JalmenexParametersController : IJalmenexParametersController
    {
        private readonly Device _device;

        public JalmenexParametersController(Device device)
        {
            if (device == null)
                throw new ArgumentNullException("device");

            _device = device;
        }

        public virtual Task ReadParameter(JalmenexParameter parameter, ITransmitter transmitter, CancellationToken token)
        {
            // Captured before the task starts, so the request uses the device's protocol and
            // address as they were at call time.
            var protocol = _device.Protocol;
            var address = _device.Address;

            return Task.Factory.StartNew(() =>
            {
                token.ThrowIfCancellationRequested();

                var rawResponse = transmitter.Transmite(protocol.CodeInData(parameter.Hash, null, parameter.HasIndex, -1, address, parameter.ValueConverter), JalmenexProtocol.EndByte);
                // An empty response means nothing answered, reported as a not-connected error that
                // faults the task.
                if (rawResponse.Count == 0) throw new InvalidOperationException(Resources.DeviceNotConnected);

                parameter.Value = parameter.ValueConverter.ConvertTo(protocol.DecodeOutData(rawResponse, parameter.Hash, parameter.HasIndex));
            }, token);
        }

        public virtual Task WriteParameter(JalmenexParameter parameter, ITransmitter transmitter, CancellationToken token)
        {
            var protocol = _device.Protocol;
            var address = _device.Address;

            return Task.Factory.StartNew(() =>
            {
                token.ThrowIfCancellationRequested();

                // Unlike a read, the current Value is encoded and Write mode is passed; the reply
                // still overwrites Value below.
                var rawResponse = transmitter.Transmite(protocol.CodeInData(parameter.Hash, parameter.Value, parameter.HasIndex, -1, address, parameter.ValueConverter, ReadWriteMode.Write), JalmenexProtocol.EndByte);
                if (rawResponse.Count == 0) throw new InvalidOperationException(Resources.DeviceNotConnected);

                parameter.Value = parameter.ValueConverter.ConvertTo(protocol.DecodeOutData(rawResponse, parameter.Hash, parameter.HasIndex));
            }, token);
        }
    }
}
