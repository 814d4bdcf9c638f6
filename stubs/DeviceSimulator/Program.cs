// Stand-in for a controller on the line (a device is not rebuilt here): serves one Device over Modbus TCP on
// 127.0.0.1 and/or on a serial line (a pty path), logging each request on one line to stdout.
//
//   mono DeviceSimulator.exe [--address 1] [--name MX-SIM] [--version 1.0] [--password PW] [--folder DIR]
//                            [--port N] [--serial PATH] [--param NAME=VALUE]... [--exit-with-stdin]
//
// --address is the Modbus slave address and the Jalmenex address alike. --port 0 takes a free port. Once listening it prints "ready tcp=127.0.0.1:PORT serial=PATH".
// --param adds a Jalmenex parameter to the table beside dev (= name) and ver (= version).
// --exit-with-stdin ends the program when its standard input closes (so it dies with its starter).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace DeviceSimulator
{
    internal static class Program
    {
        private static readonly object LogSync = new object();

        public static void Log(string line)
        {
            lock (LogSync)
            {
                Console.Out.WriteLine(line);
                Console.Out.Flush();
            }
        }

        private static int Main(string[] args)
        {
            var options = new Dictionary<string, string>();
            var parameters = new List<KeyValuePair<string, string>>();
            for (var i = 0; i < args.Length; i++)
            {
                if (args[i] == "--exit-with-stdin") { options[args[i]] = ""; continue; }
                if (!args[i].StartsWith("--") || i + 1 == args.Length) return Usage($"bad argument {args[i]}");
                var value = args[++i];
                if (args[i - 1] != "--param") options[args[i - 1]] = value;
                else if (value.IndexOf('=') > 0) parameters.Add(new KeyValuePair<string, string>(value.Substring(0, value.IndexOf('=')), value.Substring(value.IndexOf('=') + 1)));
                else return Usage("--param needs NAME=VALUE");
            }
            string Option(string name, string fallback) => options.TryGetValue(name, out var v) ? v : fallback;
            if (!options.ContainsKey("--port") && !options.ContainsKey("--serial")) return Usage("give --port and/or --serial");

            var device = new Device(byte.Parse(Option("--address", "1")), Option("--name", "MX-SIM"), Option("--version", "1.0"),
                Option("--password", null), Path.GetFullPath(Option("--folder", "device-files")), parameters);
            var ready = "ready";
            if (options.TryGetValue("--port", out var port))
            {
                var listener = new TcpListener(IPAddress.Loopback, int.Parse(port));
                listener.Start();
                ready += " tcp=127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port;
                Start(() => Accept(listener, device));
            }
            if (options.TryGetValue("--serial", out var serial))
            {
                var stream = new FileStream(serial, FileMode.Open, FileAccess.ReadWrite, FileShare.ReadWrite, 1);
                ready += " serial=" + serial;
                Start(() => new SerialLine(stream, device).Run());
            }
            Log(ready);
            if (options.ContainsKey("--exit-with-stdin"))
                while (Console.In.ReadLine() != null) { }
            else
                Thread.Sleep(Timeout.Infinite);
            return 0;
        }

        private static int Usage(string error)
        {
            Console.Error.WriteLine(error);
            Console.Error.WriteLine("usage: DeviceSimulator [--address 1] [--name MX-SIM] [--version 1.0] [--password PW] [--folder DIR] " +
                                    "[--port N] [--serial PATH] [--param NAME=VALUE]... [--exit-with-stdin]");
            return 2;
        }

        private static void Start(ThreadStart body) => new Thread(body) { IsBackground = true }.Start();

        private static void Accept(TcpListener listener, Device device)
        {
            while (true)
            {
                var client = listener.AcceptTcpClient();
                Start(() => Serve(client, device));
            }
        }

        /// <summary>Modbus TCP: MBAP header (transaction id, protocol 0, length, unit id) + PDU.</summary>
        private static void Serve(TcpClient client, Device device)
        {
            using (client)
            {
                var stream = client.GetStream();
                try
                {
                    while (true)
                    {
                        var header = ReadExactly(stream, 7);
                        if (header == null) return;
                        var pdu = ReadExactly(stream, (header[4] << 8 | header[5]) - 1);
                        if (pdu == null || pdu.Length == 0) return;
                        if (header[6] != device.Address)
                        {
                            Log($"tcp unit {header[6]}: no answer");
                            continue;
                        }
                        var response = device.Process(pdu);
                        var length = response.Length + 1;
                        var frame = header.Take(4).Concat(new[] { (byte)(length >> 8), (byte)length, header[6] }).Concat(response).ToArray();
                        stream.Write(frame, 0, frame.Length);
                    }
                }
                catch (IOException)
                {
                }
            }
        }

        private static byte[] ReadExactly(Stream stream, int count)
        {
            if (count < 0) return null;
            var buffer = new byte[count];
            for (var offset = 0; offset < count;)
            {
                var n = stream.Read(buffer, offset, count - offset);
                if (n <= 0) return null;
                offset += n;
            }
            return buffer;
        }
    }
}
