/*
 * Runs three communication commands against an in-memory device that decodes each request with the
 * same JalmenexProtocol instance and either answers or stays silent. Each test first runs a
 * command against an answering device. It then sets Silent and resets Calls, so the later count is
 * the number of tries the command makes on its own; each test expects three.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Expressions;
using Expressions.Commands;
using TransportLevel;
using Xunit;

namespace ReplicationUtility.Tests.Part001
{
    public class CommandTests
    {
        private const int Address = 5;
        private readonly JalmenexProtocol _protocol = new JalmenexProtocol(16);

        /// <summary>
        /// Answers each request as a device would: a read with the value it holds, a write with its
        /// echo; silent when told so.
        /// </summary>
        private sealed class DeviceDouble : ITransmitter
        {
            private readonly JalmenexProtocol _protocol;
            public readonly Dictionary<ushort, byte[]> Values = new Dictionary<ushort, byte[]>();
            public bool Silent;
            public int Calls;

            public DeviceDouble(JalmenexProtocol protocol) => _protocol = protocol;

            public IList<byte> Transmite(IEnumerable<byte> dataSend, byte endByte)
            {
                Calls++;
                var request = _protocol.Decode(new List<byte>(dataSend));
                // An empty list is the silent answer, and a request for another address is treated
                // the same way. A read of a hash never stored throws KeyNotFoundException from the
                // dictionary, so each test either stores the value or writes it first.
                if (Silent || request.Address != Address) return new List<byte>();
                // A write stores its data before the answer is built, so the echo carries exactly
                // the bytes that were written.
                if (request.Flag == 'W') Values[request.Hash] = request.Data;
                return _protocol.Code(request.Address, request.Flag, request.Hash, request.Index, Values[request.Hash]);
            }

            public void OpenPort() { }
            public void ClosePort() { }
            /// <summary>
            /// Runs the action at once, without deferring it.
            /// </summary>
            public void RegisterLazyAction(Action action) => action();
        }

        private static Task Run(BaseAsyncCommunicationCommand command, ITransmitter transmitter, JalmenexProtocol protocol)
        {
            // Installs a plain SynchronizationContext on the test thread, so
            // SynchronizationContext.Current is not null when ExecuteAsync starts.
            SynchronizationContext.SetSynchronizationContext(new SynchronizationContext());
            return command.ExecuteAsync(transmitter, protocol, Address);
        }

        [Fact]
        public async Task ReadAndCheck_AcceptsAllowedValue_RefusesOthersAndSilence()
        {
            var device = new DeviceDouble(_protocol);
            var parameter = new JalmenexParameter("dev", new TextConverter());
            device.Values[parameter.Hash] = new TextConverter().ConvertFrom("PLC-1");

            // The allowed values are lower case and the device holds "PLC-1", yet the command
            // accepts the value. So the match ignores case, and the value read lands in
            // parameter.Value.
            await Run(new ReadAndCheckParameterCommand(parameter, new[] { "plc-1", "plc-2" }, "wrong device"), device, _protocol);
            Assert.Equal("PLC-1", parameter.Value);

            var refused = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                Run(new ReadAndCheckParameterCommand(parameter, new[] { "plc-3" }, "wrong device"), device, _protocol));
            Assert.Equal("wrong device", refused.Message);

            device.Silent = true;
            device.Calls = 0;
            var silent = await Assert.ThrowsAsync<InvalidOperationException>(() =>
                Run(new ReadAndCheckParameterCommand(parameter, new[] { "PLC-1" }, "wrong device"), device, _protocol));
            // On silence the message comes from the Expressions resources, not from the text given
            // to the command. That text is used only for a value outside the list.
            Assert.Equal(new System.Resources.ResourceManager("Expressions.Properties.Resources", typeof(Constants).Assembly).GetString("String1"), silent.Message);
            // Three calls: one try and two retries before the command gives up.
            Assert.Equal(3, device.Calls);
        }

        [Fact]
        public async Task WriteParameter_StoresEchoedValue_FailsAfterThreeSilentTries()
        {
            var device = new DeviceDouble(_protocol);
            var parameter = new JalmenexParameter("speed", new IntegerConverter()) { Value = 1500 };

            await Run(new WriteParameterCommand(parameter, "write failed"), device, _protocol);
            // The integer converter sends 1500 as four bytes, which BitConverter reads back here.
            Assert.Equal(1500, BitConverter.ToInt32(device.Values[parameter.Hash], 0));
            Assert.Equal(1500, parameter.Value);

            device.Silent = true;
            device.Calls = 0;
            var error = await Assert.ThrowsAsync<InvalidOperationException>(() => Run(new WriteParameterCommand(parameter, "write failed"), device, _protocol));
            Assert.Equal("write failed", error.Message);
            Assert.Equal(3, device.Calls);
        }

        [Fact]
        public async Task WriteParameterWithoutAnswer_WritesAndIgnoresSilence()
        {
            var device = new DeviceDouble(_protocol);
            // The index travels in the request, but the double keys only on the hash, so the index
            // does not change where the value is stored.
            var parameter = new JalmenexParameter("mode", new TextConverter(), index: 2) { Value = "auto" };

            await Run(new WriteParameterWithoutAnswerCommand(parameter, "write failed"), device, _protocol);
            Assert.Equal("auto", new TextConverter().ConvertTo(device.Values[parameter.Hash]));

            device.Silent = true;
            device.Calls = 0;
            parameter.Value = "manual";
            await Run(new WriteParameterWithoutAnswerCommand(parameter, "write failed"), device, _protocol);
            // Unlike WriteParameterCommand, three silent tries end without an exception, and
            // parameter.Value keeps the new value.
            Assert.Equal(3, device.Calls);
            Assert.Equal("manual", parameter.Value);
        }
    }
}
