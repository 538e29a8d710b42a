// Stand-in for the XPort-connected church heating controller: it plays the controller's side of
// the XPort protocol on 127.0.0.1 and holds the controller's state. Every value it sends comes
// from that state, and every write from the client changes it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;

namespace XportDevice
{
    public class XportDevice
    {
        private const int CycleMilliseconds = 1000;
        private const int PauseMilliseconds = 40;
        private static readonly System.Text.Encoding CodePage865 = Portable.Text.Encoding.GetEncoding(865);

        private readonly TcpListener listener;
        private readonly byte icd;

        // Sensors in tenths of a degree: skib, kor, orgel, våbenhus, planovne, ude
        public short[] Temperatures = { 215, 198, 187, 120, 240, -35 };
        public byte Humidity = 55;
        public byte HumidityOutdoor = 81;
        // Set points in tenths of a degree: skib, kor, orgel, våbenhus, grundvarme
        public byte[] SetPoints = { 210, 200, 180, 100, 50 };
        public TimeSpan ClockOffset = TimeSpan.Zero;
        public byte Status = 0x81;
        public byte SystemModeEnable = 1;
        public byte SystemMode = 0x11;
        public byte[][] Timers = new byte[9][];
        public string[] Passwords = { "sysadmin", "admin", "organist", "gaest" };
        public string ChurchName = "Mivivel Kirke";
        public byte HeatingTime = 3, BufferTime = 120, PulseCountHigh = 10, PulseCountLow = 20;
        public byte PulseLength = 20, PulseHighTime = 6, PulseCountLow1 = 4, PulseCountLow2 = 5, PulseCountPlanovn = 2;
        public byte UseExternalCalendar, VentilationEnabled = 1, DisplaySelection, Mode;
        public byte AppletVersionMajor, AppletVersionMinor;
        public byte ControllerVersionMajor = 2, ControllerVersionMinor = 1, DisplayVersionMajor = 1, DisplayVersionMinor = 4;
        public ushort ControllerType = 2100, DisplayType = 2101, SensorType = 2102;
        // Module profile of 207: services, base and protocols of the controller, display and sensor
        public byte ControllerServices = 3, ControllerBase = 1, ControllerProtocolControllerDisplay = 2;
        public byte DisplayServices = 1, DisplayProtocolControllerDisplay = 2, SensorVersion = 1, SensorRevision = 2, SensorServices = 1;

        public XportDevice(int port, byte icd)
        {
            this.icd = icd;
            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            var today = DateTime.Today;
            for (var i = 0; i < Timers.Length; i++)
                Timers[i] = new byte[8];
            Timers[0] = Timer(today.AddDays(7), 10, 0, 12, 0);
            Timers[1] = Timer(today.AddDays(3), 18, 30, 20, 0);
        }

        public int Port => ((IPEndPoint)listener.LocalEndpoint).Port;

        public DateTime Clock => DateTime.Now + ClockOffset;

        private static byte[] Timer(DateTime date, int startHour, int startMin, int stopHour, int stopMin)
        {
            return new[] { 1, startHour, startMin, stopHour, stopMin, date.Day, date.Month - 1, date.Year - 1900 }.Select(x => (byte)x).ToArray();
        }

        /// <summary>Serves one client at a time, the next one after a client leaves.</summary>
        public void Run()
        {
            while (true)
            {
                using (var client = listener.AcceptTcpClient())
                {
                    try
                    {
                        Serve(client);
                    }
                    catch (Exception e) when (e is IOException || e is SocketException || e is InvalidDataException)
                    {
                        Console.WriteLine("Client left: {0}", e.Message);
                    }
                }
            }
        }

        public void Start()
        {
            new Thread(Run) { IsBackground = true }.Start();
        }

        private void Serve(TcpClient client)
        {
            client.NoDelay = true;
            client.ReceiveTimeout = 5000;
            var stream = client.GetStream();
            Exchange(stream, 0);
            Send(stream, 1, new[] { icd });
            var dataCommands = icd >= 16 ? 207 : 206;
            while (true)
            {
                var started = DateTime.Now;
                for (byte cmd = 100; cmd <= 106; cmd++)
                {
                    var answer = Exchange(stream, cmd);
                    if (answer.Length > 0 && answer[0] == 0x01)
                        Apply(cmd, answer);
                }
                for (var cmd = 200; cmd <= dataCommands; cmd++)
                    Send(stream, (byte)cmd, Build((byte)cmd));
                Exchange(stream, 0);
                var rest = CycleMilliseconds - (int)(DateTime.Now - started).TotalMilliseconds;
                if (rest > 0)
                    Thread.Sleep(rest);
            }
        }

        private static void Write(Stream stream, byte cmd, byte[] data)
        {
            var checksum = (byte)(cmd + data.Length + data.Sum(x => x));
            var frame = new List<byte> { 0x02, cmd, (byte)data.Length };
            frame.AddRange(data);
            frame.Add(checksum);
            frame.Add(0x03);
            stream.Write(frame.ToArray(), 0, frame.Count);
        }

        /// <summary>Sends a frame that has no answer, then pauses so that the client reads it alone.</summary>
        private static void Send(Stream stream, byte cmd, byte[] data)
        {
            Write(stream, cmd, data);
            Thread.Sleep(PauseMilliseconds);
        }

        /// <summary>Sends a frame with no data and returns the data of the client's answer.</summary>
        private static byte[] Exchange(Stream stream, byte cmd)
        {
            Write(stream, cmd, new byte[0]);
            while (ReadByte(stream) != 0x02)
            {
            }
            var header = new[] { ReadByte(stream), ReadByte(stream) };
            var data = Enumerable.Range(0, header[1]).Select(x => ReadByte(stream)).ToArray();
            var checksum = ReadByte(stream);
            if (header[0] != cmd || ReadByte(stream) != 0x03 || checksum != (byte)(header[0] + header[1] + data.Sum(x => x)))
                throw new InvalidDataException(string.Format("bad answer to {0}", cmd));
            return data;
        }

        private static byte ReadByte(Stream stream)
        {
            var b = stream.ReadByte();
            if (b < 0)
                throw new IOException("closed");
            return (byte)b;
        }

        private static byte[] BigEndian(int value)
        {
            return new[] { (byte)(value >> 8), (byte)value };
        }

        private static byte[] Padded(string text, int length)
        {
            var bytes = Enumerable.Repeat((byte)'*', length).ToArray();
            var encoded = CodePage865.GetBytes(text);
            Array.Copy(encoded, bytes, Math.Min(encoded.Length, length));
            return bytes;
        }

        private static string Unpadded(byte[] data, int from, int length)
        {
            return CodePage865.GetString(data, from, length).Replace("*", " ").TrimEnd();
        }

        private byte[] Build(byte cmd)
        {
            var data = new List<byte>();
            var clock = Clock;
            switch (cmd)
            {
                case 200:
                    if (icd >= 16)
                        data.AddRange(new byte[6]);
                    foreach (var temperature in Temperatures.Take(icd >= 16 ? 6 : 5))
                        data.AddRange(BigEndian(temperature));
                    data.Add(Humidity);
                    if (icd >= 16)
                        data.Add(HumidityOutdoor);
                    data.AddRange(SetPoints);
                    break;
                case 201:
                    data.AddRange(new[] { clock.Minute, clock.Hour, clock.Day, clock.Month - 1, clock.Year - 1900 }.Select(x => (byte)x));
                    break;
                case 202:
                    data.Add(Status);
                    if (icd >= 16)
                        data.AddRange(new[] { SystemModeEnable, SystemMode });
                    break;
                case 203:
                    data.AddRange(Timers.Take(5).SelectMany(x => x));
                    break;
                case 204:
                    data.AddRange(Passwords.SelectMany(x => Padded(x, 12)));
                    break;
                case 205:
                    data.AddRange(Padded(ChurchName, 24));
                    data.Add(HeatingTime);
                    if (icd >= 14)
                        data.Add(BufferTime);
                    if (icd <= 14)
                        data.AddRange(new[] { PulseCountHigh, PulseCountLow });
                    else
                        data.AddRange(new[] { PulseLength, PulseHighTime, PulseCountLow1, PulseCountLow2 });
                    if (icd == 16)
                        data.AddRange(new[] { PulseCountPlanovn, UseExternalCalendar, VentilationEnabled, DisplaySelection });
                    else
                    {
                        if (icd == 15)
                            data.Add(UseExternalCalendar);
                        data.AddRange(new[] { ControllerVersionMajor, ControllerVersionMinor, DisplayVersionMajor, DisplayVersionMinor });
                        if (icd >= 14)
                            data.AddRange(BigEndian(ControllerType));
                    }
                    data.Add(Mode);
                    break;
                case 206:
                    data.AddRange(Timers.Skip(5).SelectMany(x => x));
                    break;
                case 207:
                    data.AddRange(BigEndian(ControllerType));
                    data.AddRange(new[] { ControllerVersionMajor, ControllerVersionMinor, ControllerServices, ControllerBase, ControllerProtocolControllerDisplay, icd });
                    data.AddRange(BigEndian(DisplayType));
                    data.AddRange(new[] { DisplayVersionMajor, DisplayVersionMinor, DisplayServices, DisplayProtocolControllerDisplay });
                    data.AddRange(BigEndian(SensorType));
                    data.AddRange(new[] { SensorVersion, SensorRevision, SensorServices });
                    break;
            }
            return data.ToArray();
        }

        /// <summary>Applies the values of a saved command array, as that ICD's Create100..Create106 lay them out.</summary>
        private void Apply(byte cmd, byte[] data)
        {
            var before = Describe();
            switch (cmd)
            {
                case 100:
                    Array.Copy(data, 1, SetPoints, 0, 5);
                    break;
                case 101:
                    var time = data[3] == 0
                        ? Clock.Date.AddHours(data[2]).AddMinutes(data[1])
                        : new DateTime(data[5] + 1900, data[4] + 1, data[3], data[2], data[1], 0);
                    ClockOffset = time - DateTime.Now;
                    break;
                case 102:
                    Status = data[1];
                    break;
                case 103:
                case 106:
                    var first = cmd == 103 ? 0 : 5;
                    for (var i = 0; i < (data.Length - 1) / 8; i++)
                        Timers[first + i] = data.Skip(1 + 8 * i).Take(8).ToArray();
                    break;
                case 104:
                    for (var i = 0; i < 4; i++)
                        Passwords[i] = CodePage865.GetString(data, 1 + 12 * i, 12).TrimEnd('*');
                    break;
                case 105:
                    ChurchName = Unpadded(data, 1, 24);
                    var values = new Queue<byte>(data.Skip(25));
                    HeatingTime = values.Dequeue();
                    if (icd >= 14)
                        BufferTime = values.Dequeue();
                    if (icd <= 14)
                    {
                        PulseCountHigh = values.Dequeue();
                        PulseCountLow = values.Dequeue();
                        AppletVersionMajor = values.Dequeue();
                        AppletVersionMinor = values.Dequeue();
                        break;
                    }
                    PulseLength = values.Dequeue();
                    PulseHighTime = values.Dequeue();
                    PulseCountLow1 = values.Dequeue();
                    PulseCountLow2 = values.Dequeue();
                    if (icd == 16)
                        PulseCountPlanovn = values.Dequeue();
                    UseExternalCalendar = values.Dequeue();
                    if (icd == 16)
                    {
                        VentilationEnabled = values.Dequeue();
                        DisplaySelection = values.Dequeue();
                    }
                    break;
            }
            var after = Describe();
            foreach (var name in after.Keys.Where(x => before[x] != after[x]))
                Console.WriteLine("{0} saved: {1} = {2}", cmd, name, after[name]);
        }

        private Dictionary<string, string> Describe()
        {
            return new Dictionary<string, string>
            {
                { "set points", string.Join(" ", SetPoints.Select(x => (x / 10.0).ToString("0.0"))) },
                { "clock", Clock.ToString("yyyy-MM-dd HH:mm") },
                { "status", Status.ToString("X2") },
                { "timers", string.Join(" ", Timers.Select(x => BitConverter.ToString(x))) },
                { "passwords", string.Join(" ", Passwords) },
                { "church name", ChurchName },
                { "configuration", string.Join(" ", HeatingTime, BufferTime, PulseCountHigh, PulseCountLow, PulseLength, PulseHighTime, PulseCountLow1, PulseCountLow2, PulseCountPlanovn, UseExternalCalendar, VentilationEnabled, DisplaySelection, AppletVersionMajor, AppletVersionMinor) }
            };
        }
    }
}
