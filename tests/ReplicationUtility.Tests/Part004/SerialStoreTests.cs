using System;
using System.IO.Ports;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Expressions;
using Expressions.Commands;
using ReplicationUtilite;
using ReplicationUtilite.ApplicationLayer.Series200;
using ReplicationUtilite.Factories;
using ReplicationUtility.Tests.Fixtures;
using TransportLevel;
using Xunit;

namespace ReplicationUtility.Tests.Part004
{
    /// <summary>
    /// The parameter-protocol store over the serial line to the device stand-in.
    /// </summary>
    [Collection(SerialLineCollection.Name)]
    public class SerialStoreTests
    {
        private readonly SerialLineFixture _line;

        public SerialStoreTests(SerialLineFixture line) => _line = line;

        private static JalmenexParameter Text(string name, string value) =>
            new JalmenexParameter(name, new TextConverter()) { Value = value };

        [Theory]
        [InlineData("MX-SIM", 4)]
        [InlineData("OTHER", 2)]
        public async Task StoreRunsTheCommandsInOrderAndStopsAtTheFirstFailure(string expectedName, int done)
        {
            // The writes give the stand-in's parameters their own values, so the line stays as it was.
            var project = new FakeProject
            {
                Commands =
                {
                    new WriteParameterCommand(Text("ver", "1.0"), "ver not written"),
                    new ReadAndCheckParameterCommand(Text("ver", null), new[] { "1.0" }, "wrong version"),
                    new ReadAndCheckParameterCommand(Text("dev", null), new[] { expectedName }, "wrong device"),
                    new WriteParameterWithoutAnswerCommand(Text("dev", "MX-SIM"), "dev not written"),
                }
            };
            var presenter = new FakePresenter();
            var start = _line.Output.Length;
            using (var serialPort = new SerialPort(SerialLineFixture.PortName) { ReadTimeout = 1000, BaudRate = 9600 })
            using (var transmitter = new TransmitterLazySingleton(serialPort))
            {
                var store = new StoreProjectToDeviceService(project, new Device(16), presenter, new SynchronizationContext())
                    .StoreByJalmenex(transmitter.GetInstance(), CancellationToken.None);

                if (done == project.Commands.Count)
                    await store;
                else
                    Assert.Equal("wrong device", (await Assert.ThrowsAsync<InvalidOperationException>(() => store)).Message);
                Assert.False(serialPort.IsOpen);
            }

            Assert.Equal(project.Commands.Count, presenter.ProgressMaxValue);
            Assert.Equal(Enumerable.Range(0, done + 1), presenter.Progress);
            var requests = _line.Output.Skip(start).Where(line => line.StartsWith("jalmenex")).ToArray();
            Assert.Equal(new[] { "jalmenex W ver=1.0", "jalmenex R ver", "jalmenex R dev", "jalmenex W dev=MX-SIM" }.Take(done + 1),
                requests);
        }
    }
}
