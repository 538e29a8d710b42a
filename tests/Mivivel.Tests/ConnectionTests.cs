/*
 * Drives the client's XportConnection over TCP against an XportDevice started on a local port, for
 * interface versions 13 to 16. Connect starts the device, builds the connection from the version
 * 13 command templates, wires the events and blocks until Ready, so the handshake itself must pick
 * up the device's version and data. Save writes one or two commands built by the connection's
 * parser, checks that the GUI is locked first and waits for it to be released. Each test then
 * polls the connection until the values read back match. Two tests use no device: one feeds raw
 * frames to ProcessIncomming and one connects to a closed port.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using Mivivel.Shared.Parser;
using Mivivel.Windows.Client.Communication;
using Xunit;

namespace Mivivel.Tests
{
    /// <summary>
    /// The client's XportConnection, joined as the start joins it, against the controller stand-in.
    /// </summary>
    public class ConnectionTests : IDisposable
    {
        /// <summary>
        /// Set by Connect in each test; xUnit builds a new class instance per test, so these fields
        /// never carry over between tests.
        /// </summary>
        private XportDevice.XportDevice device;
        private XportConnection connection;
        /// <summary>
        /// Names of the LockGui and ReleaseGui events in arrival order; the handlers and the
        /// polling in Save both take a lock on the list.
        /// </summary>
        private readonly List<string> guiEvents = new List<string>();

        /// <summary>
        /// icd sets the interface version the device reports; tcpKeepAliveTime goes straight to the
        /// connection and is 0 in every test but the version 13 handshake.
        /// </summary>
        private void Connect(byte icd, int tcpKeepAliveTime = 0)
        {
            device = new XportDevice.XportDevice(0, icd);
            device.Start();
            // The connection always starts from the version 13 templates, yet after Ready the
            // tests expect InterfaceVersion to equal the device's icd.
            connection = new XportConnection(XportParserProvider.Create(13).CommandArray, tcpKeepAliveTime);
            // Only the GUI events and Ready matter here, so every other event gets an empty
            // handler.
            EventHandler none = (sender, args) => { };
            connection.Temperatur += none;
            connection.Tid += none;
            connection.Status += none;
            connection.Timers += none;
            connection.AdgangsKoder += none;
            connection.Konfiguration += none;
            connection.Modules += none;
            connection.WriteComplete += none;
            connection.InitalProcessingFailed += none;
            connection.LockGui += (sender, args) => { lock (guiEvents) guiEvents.Add("LockGui"); };
            connection.ReleaseGui += (sender, args) => { lock (guiEvents) guiEvents.Add("ReleaseGui"); };
            // Waiting for Ready keeps the tests from reading half-filled properties; after 10
            // seconds the test fails with the message Ready.
            var ready = new ManualResetEventSlim();
            connection.Ready += (sender, args) => ready.Set();
            connection.Connect("127.0.0.1", device.Port);
            Assert.True(ready.Wait(10000), "Ready");
        }

        /// <summary>
        /// Polls every 50 ms for up to 10 seconds, then asserts the condition once more, so a
        /// timeout fails the test instead of returning quietly.
        /// </summary>
        private static void WaitFor(Func<bool> condition)
        {
            var until = DateTime.Now.AddSeconds(10);
            while (!condition() && DateTime.Now < until)
                Thread.Sleep(50);
            Assert.True(condition());
        }

        /// <summary>
        /// Sends cmd, plus also when it is nonzero, in a single Write, so two commands built from
        /// one DTO, such as timer halves 103 and 106, go out together; also = 0 means no second
        /// command.
        /// </summary>
        private void Save(byte cmd, XportCreatableValuesDto values, byte also = 0)
        {
            var commands = new Dictionary<byte, byte[]> { { cmd, connection.Parser.Create(cmd, values) } };
            if (also != 0)
                commands.Add(also, connection.Parser.Create(also, values));
            connection.Write(commands);
            // LockGui must already be the first recorded event when Write returns; the read-back
            // values are polled only after ReleaseGui.
            Assert.Equal("LockGui", guiEvents.First());
            WaitFor(() => { lock (guiEvents) return guiEvents.Contains("ReleaseGui"); });
        }

        public void Dispose()
        {
            // Null-conditional because a test can fail before any connection is created.
            connection?.Dispose();
        }

        [Fact]
        public void Icd16HandshakeReadsTheControllersData()
        {
            Connect(16);

            Assert.Equal(16, connection.InterfaceVersion);
            Assert.Equal(device.ChurchName, connection.KirkeNavn);
            Assert.Equal(device.Temperatures[0], connection.TemperaturSkibSigned);
            Assert.Equal(device.Temperatures[5], connection.TemperaturUdeSigned);
            Assert.Equal(device.HumidityOutdoor, connection.RelativFugtighedUde);
            Assert.Equal(device.SetPoints[4], connection.TermostatGrundvarme);
            Assert.Equal(device.Passwords[2], connection.PasswordOrganist);
            Assert.Equal(device.SystemMode, connection.SystemMode);
            Assert.Equal(device.Timers[1], connection.TimerList[1].Data);
            // SensorType can arrive after Ready, so it is polled; on version 16 the controller
            // type is the four-digit text 2100.
            WaitFor(() => connection.SensorType == "2102");
            Assert.Equal("2100", connection.ControllerType);
            Assert.Equal(device.ControllerVersionMinor, connection.ControllerRevision);
        }

        [Fact]
        public void Icd13HandshakeReadsTheControllersData()
        {
            Connect(13, 5000);

            Assert.Equal(13, connection.InterfaceVersion);
            Assert.Equal(device.ChurchName, connection.KirkeNavn);
            // Version 13 parses temperatures unsigned, so the device's values are cast to ushort
            // before comparing; -1 would read as 65535.
            Assert.Equal((ushort)device.Temperatures[0], connection.TemperaturSkib);
            Assert.Equal((ushort)device.Temperatures[4], connection.TemperaturPlanovne);
            Assert.Equal(device.Passwords[0], connection.PasswordSysAdmin);
            Assert.Equal(device.PulseCountLow, connection.PulseCountLow);
            // Version 13 configuration holds no controller type, so the connection reports Ukendt.
            Assert.Equal("Ukendt", connection.ControllerType);
        }

        [Fact]
        public void AFrameWithABadEndOrChecksumIsDroppedAndTheNextIsRead()
        {
            // No device or socket: frames go straight to ProcessIncomming, which needs no Connect.
            connection = new XportConnection(XportParserProvider.Create(13).CommandArray, 0);

            // Each frame starts with 2 and the accepted one ends with 3; the first has checksum
            // byte 0 where the accepted frame carries 18 (1+1+16), the second ends in 0, so only
            // the third sets the version to 16.
            connection.ProcessIncomming(ParserTests.Bytes(2, 1, 1, 15, 0, 3));
            connection.ProcessIncomming(ParserTests.Bytes(2, 1, 1, 15, 16, 0));
            connection.ProcessIncomming(ParserTests.Bytes(2, 1, 1, 16, 18, 3));

            Assert.Equal(16, connection.InterfaceVersion);
            connection.Dispose();
        }

        [Fact]
        public void LoginTakesThePasswordTheControllerHolds()
        {
            Connect(16);

            // Passwords[0] is the SysAdmin password and Passwords[1] the Admin one, as the version
            // 13 test shows, so Admin logs in only with Passwords[1]; failed attempts leave
            // LoggedInUserType null.
            Assert.False(connection.Login("Admin", device.Passwords[0]));
            Assert.False(connection.Login("Gæst", "<master-password>"));
            Assert.False(connection.Login("SysAdmin", "<sysadmin-password>"));
            Assert.Null(connection.LoggedInUserType);
            Assert.True(connection.Login("Admin", device.Passwords[1]));
            Assert.Equal("Admin", connection.LoggedInUserType);
        }

        [Fact]
        public void SavedSetPointsComeBack()
        {
            Connect(16);

            // Set-points are text with one decimal and a comma, each read back as tenths in one
            // byte: 22,5 becomes 225 and 08,5 becomes 85.
            Save(100, new XportCreatableValuesDto { TermostatSkib100 = "22,5", TermostatKor100 = "21,0", TermostatOrgel100 = "19,5", TermostatVåbenhus100 = "12,0", TermostatGrundvarme100 = "08,5" });

            WaitFor(() => connection.TermostatSkib == 225);
            Assert.Equal(new byte[] { 225, 210, 195, 120, 85 }, new[] { connection.TermostatSkib, connection.TermostatKor, connection.TermostatOrgel, connection.TermostatVåbenhus, connection.TermostatGrundvarme });
        }

        [Fact]
        public void SavedDateAndTimeComeBack()
        {
            Connect(16);

            Save(101, new XportCreatableValuesDto { TidTimer101 = "08", TidMinutter101 = "09", SelectedDate101 = new DateTime(2030, 5, 17) });

            // The date reads back as year minus 1900 and a zero-based month: 17 May 2030 gives
            // TidÅr 130, TidMåned 4, TidMånedsdag 17.
            WaitFor(() => connection.TidÅr == 130);
            Assert.Equal(new byte[] { 17, 4, 8, 9 }, new[] { connection.TidMånedsdag, connection.TidMåned, connection.TidTimer, connection.TidMinutter });
        }

        [Fact]
        public void SavedStatusComesBack()
        {
            // Version 15 carries only the status byte, without SystemMode.
            Connect(15);

            Save(102, new XportCreatableValuesDto { StatusByte102 = 0x63 });

            WaitFor(() => connection.StatusByte == 0x63);
        }

        [Fact]
        public void SavedTimersComeBack()
        {
            Connect(16);
            // Copies each entry into a new TimerData, so replacing Data on the copies leaves the
            // connection's entries alone until they are read back.
            var timers = connection.TimerList.Select(x => new TimerData { Id = x.Id, Data = x.Data }).ToList();
            timers[0].Data = ParserTests.Bytes(1, 7, 15, 9, 45, 1, 2, 131);
            timers[8].Data = ParserTests.Bytes(1, 16, 0, 17, 30, 28, 1, 131);

            // Timers 0-4 travel in command 103 and 5-8 in 106, so both are written to change
            // entries 0 and 8.
            Save(103, new XportCreatableValuesDto { TimerEntries = timers }, 106);

            WaitFor(() => connection.TimerList[8].Data[0] == 1);
            Assert.Equal(timers.Select(x => x.Data), connection.TimerList.Select(x => x.Data));
        }

        [Fact]
        public void SavedPasswordsComeBackAndLogIn()
        {
            // Version 14; the Gæst login uses the password read back after the save, not the one
            // from the handshake.
            Connect(14);

            Save(104, new XportCreatableValuesDto { PasswordSysAdmin104 = "root", PasswordAdmin104 = "nyt", PasswordOrganist104 = "orgel", PasswordGæst104 = "gæst" });

            WaitFor(() => connection.PasswordAdmin == "nyt");
            Assert.Equal("gæst", connection.PasswordGæst);
            Assert.True(connection.Login("Gæst", "gæst"));
        }

        [Theory]
        [InlineData(13)]
        [InlineData(14)]
        [InlineData(15)]
        [InlineData(16)]
        public void SavedConfigurationComesBack(byte icd)
        {
            Connect(icd);
            // read as MainView reads it: 207 after 205 leaves DisplaySelection at 0 on the connection
            byte displaySelection = 0;
            connection.Konfiguration += (sender, args) => displaySelection = connection.DisplaySelection;

            Save(105, new XportCreatableValuesDto
            {
                Kirkenavn105 = "Sankt Mikkels Kirke", HeatingTime = 4, BufferTime = 60, PulseCountHigh = 11, PulseCountLow = 21,
                PulseLength = 30, PulseHighTime = 7, PulseCountLow1 = 8, PulseCountLow2 = 9, PulseCountPlanovn = 3,
                UseExternalCalendar = 1, VentilationEnabled = 0, DisplaySelection = 1, AppletVersionMajor = 9, AppletVersionMinor = 1
            });

            WaitFor(() => connection.KirkeNavn == "Sankt Mikkels Kirke");
            Assert.Equal(4, connection.HeatingTime);
            // Version 13 sends no buffer time, so it keeps reading 120 whatever is saved.
            Assert.Equal(icd == 13 ? 120 : 60, connection.BufferTime);
            // Versions 13 and 14 carry PulseCountHigh and PulseCountLow; 15 and 16 carry the pulse
            // length group and UseExternalCalendar instead.
            if (icd <= 14)
                Assert.Equal(new byte[] { 11, 21 }, new[] { connection.PulseCountHigh, connection.PulseCountLow });
            else
                Assert.Equal(new byte[] { 30, 7, 8, 9, 1 }, new[] { connection.PulseLength, connection.PulseHighTime, connection.PulseCountLow1, connection.PulseCountLow2, connection.UseExternalCalendar });
            if (icd == 16)
            {
                // Only version 16 has DisplaySelection, PulseCountPlanovn and VentilationEnabled.
                WaitFor(() => displaySelection == 1);
                Assert.Equal(new byte[] { 3, 0 }, new[] { connection.PulseCountPlanovn, connection.VentilationEnabled });
            }
        }

        [Fact]
        public void ConnectWhereNothingListensIsRefused()
        {
            // Port 0 lets the OS pick a free port; stopping the listener at once leaves nothing
            // listening on it.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            connection = new XportConnection(XportParserProvider.Create(13).CommandArray, 0);

            var refused = Assert.Throws<SocketException>(() => connection.Connect("127.0.0.1", port));
            // 10061 is the Windows Sockets error code for a refused connection.
            Assert.Equal(10061, refused.ErrorCode);
        }
    }
}
