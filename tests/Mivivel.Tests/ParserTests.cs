/*
 * Checks the per-version Xport parsers from XportParserProvider without any connection. Parse
 * turns a command's data bytes into an XportParsableValuesDto, and Create turns an
 * XportCreatableValuesDto into an outgoing command whose length must match the version's
 * CommandArray template. Commands 200-207 are parsed and 100-106 created; temperature, status and
 * configuration layouts differ between versions 13 to 16, while time, passwords and timers are
 * alike. Text fields are fixed-width ASCII padded with asterisks, and two-byte numbers are
 * big-endian. ConnectionTests also uses Bytes to build frames and timer data.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Mivivel.Shared.Extensions;
using Mivivel.Shared.Parser;
using Xunit;

namespace Mivivel.Tests
{
    public class ParserTests
    {
        /// <summary>
        /// Lets byte data be written as int literals, each narrowed to one byte.
        /// </summary>
        public static byte[] Bytes(params int[] values)
        {
            return values.Select(x => (byte)x).ToArray();
        }

        /// <summary>
        /// Builds a fixed-width text field padded with '*'; text longer than length is not cut
        /// here.
        /// </summary>
        public static byte[] Padded(string text, int length)
        {
            return Encoding.ASCII.GetBytes(text.PadRight(length, '*'));
        }

        private static byte[] Concat(params byte[][] parts)
        {
            return parts.SelectMany(x => x).ToArray();
        }

        /// <summary>
        /// Parse and Create each ask XportParserProvider for the parser of the given version.
        /// </summary>
        private static XportParsableValuesDto Parse(int icd, int cmd, byte[] data)
        {
            return XportParserProvider.Create((byte)icd).Parse((byte)cmd, data);
        }

        private static byte[] Create(int icd, int cmd, XportCreatableValuesDto values)
        {
            return XportParserProvider.Create((byte)icd).Create((byte)cmd, values);
        }

        [Fact]
        public void ProviderServesIcd13To16()
        {
            foreach (var icd in new byte[] { 13, 14, 15, 16 })
            {
                Assert.True(XportParserProvider.IsSupported(icd));
                Assert.Equal(icd, XportParserProvider.Create(icd).InterfaceVersion);
            }
            // Version 12 is unsupported, and Create returns null for 17 instead of throwing.
            Assert.False(XportParserProvider.IsSupported(12));
            Assert.Null(XportParserProvider.Create(17));
        }

        [Theory]
        [InlineData(13)]
        [InlineData(14)]
        [InlineData(15)]
        public void Icd13To15ParseUnsignedTemperatures(int icd)
        {
            // Two big-endian bytes per temperature for five zones (0xFF,0xFF reads as 65535, not
            // -1), then one humidity byte and five set-point bytes.
            var result = Parse(icd, 200, Bytes(0, 215, 0, 190, 0, 180, 0, 120, 0xFF, 0xFF, 55, 220, 210, 200, 150, 40));
            Assert.Equal(215, result.TemperaturSkib);
            Assert.Equal(190, result.TemperaturKor);
            Assert.Equal(180, result.TemperaturOrgel);
            Assert.Equal(120, result.TemperaturVåbenhus);
            Assert.Equal(0xFFFF, result.TemperaturPlanovne);
            Assert.Equal(55, result.Fugtighed);
            Assert.Equal(new byte[] { 220, 210, 200, 150, 40 }, new[] { result.TermostatSkib, result.TermostatKor, result.TermostatOrgel, result.TermostatVåbenhus, result.TermostatGrundvarme });
        }

        [Fact]
        public void Icd16ParsesSignedTemperaturesWithOutdoorValues()
        {
            // Nine signed big-endian pairs, the first three not checked here, then humidity,
            // outdoor humidity and five set-points; by two's complement 0x8000 reads as -32768 and
            // 0xFFCE as -50.
            var result = Parse(16, 200, Bytes(0, 0, 0, 0, 0, 0, 0, 215, 0, 190, 0, 180, 0, 120, 0x80, 0x00, 0xFF, 0xCE, 55, 81, 220, 210, 200, 150, 40));
            Assert.Equal(215, result.TemperaturSkibSigned);
            Assert.Equal(190, result.TemperaturKorSigned);
            Assert.Equal(180, result.TemperaturOrgelSigned);
            Assert.Equal(120, result.TemperaturVåbenhusSigned);
            Assert.Equal(-0x8000, result.TemperaturPlanovneSigned);
            Assert.Equal(-50, result.TemperaturUdeSigned);
            Assert.Equal(55, result.Fugtighed);
            Assert.Equal(81, result.RelativFugtighedUde);
            Assert.Equal(new byte[] { 220, 210, 200, 150, 40 }, new[] { result.TermostatSkib, result.TermostatKor, result.TermostatOrgel, result.TermostatVåbenhus, result.TermostatGrundvarme });
        }

        [Theory]
        [InlineData(13)]
        [InlineData(14)]
        [InlineData(15)]
        [InlineData(16)]
        public void TimePasswordsAndTimersParseAlike(int icd)
        {
            // Time order is minutes, hours, day, month, year.
            var time = Parse(icd, 201, Bytes(45, 13, 24, 11, 126));
            Assert.Equal(new byte[] { 45, 13, 24, 11, 126 }, new[] { time.TidMinutter, time.TidTimer, time.TidMånedsdag, time.TidMåned, time.TidÅr });

            // Four 12-byte fields; only trailing asterisks are removed, so or*gel keeps its inner
            // one and an all-asterisk field reads as empty.
            var passwords = Parse(icd, 204, Concat(Padded("sys", 12), Padded("admin", 12), Padded("or*gel", 12), Padded("", 12)));
            Assert.Equal(new[] { "sys", "admin", "or*gel", "" }, new[] { passwords.PasswordSysAdmin, passwords.PasswordAdmin, passwords.PasswordOrganist, passwords.PasswordGæst });

            // Command 203 holds five 8-byte entries with ids 0-4, so entry 4 is bytes 32-39.
            var first = Parse(icd, 203, Enumerable.Range(0, 40).Select(x => (byte)x).ToArray()).TimerDataEntries;
            Assert.Equal(new[] { 0, 1, 2, 3, 4 }, first.Select(x => x.Id));
            Assert.Equal(Bytes(32, 33, 34, 35, 36, 37, 38, 39), first[4].Data);
            // Command 206 holds four entries with ids 5-8; entry 1 is id 6, bytes 8-15.
            var last = Parse(icd, 206, Enumerable.Range(0, 32).Select(x => (byte)x).ToArray()).TimerDataEntries;
            Assert.Equal(new[] { 5, 6, 7, 8 }, last.Select(x => x.Id));
            Assert.Equal(Bytes(8, 9, 10, 11, 12, 13, 14, 15), last[1].Data);
        }

        [Fact]
        public void StatusCarriesSystemModeOnIcd16Only()
        {
            // Version 15 status is one byte; version 16 adds SystemModeEnable and SystemMode.
            Assert.Equal(0xC3, Parse(15, 202, Bytes(0xC3)).StatusByte);
            var result = Parse(16, 202, Bytes(0xC3, 1, 5));
            Assert.Equal(new byte[] { 0xC3, 1, 5 }, new[] { result.StatusByte, result.SystemModeEnable, result.SystemMode });
        }

        [Fact]
        public void StatusBitsAreSetAndCleared()
        {
            // Bits count from the least significant: setting bit 5 on 0x81 adds 0x20 giving 0xA1,
            // clearing bit 7 removes 0x80 giving 0x21. The local changes in place, so these
            // extensions take the byte by reference.
            byte status = 0x81;
            status.SetBitTrue(5);
            Assert.Equal(0xA1, status);
            status.SetBitFalse(7);
            Assert.Equal(0x21, status);
        }

        [Fact]
        public void ConfigurationLayoutsPerIcd()
        {
            // Every version starts with a 24-byte padded name; the bytes after it differ.
            var name = Padded("Mivivel Kirke", 24);

            // Version 13 has no buffer-time byte and parses BufferTime as 120; after heating time
            // come pulse counts high and low, controller and display versions, then mode, and with
            // no type byte the controller type is Ukendt.
            var icd13 = Parse(13, 205, Concat(name, Bytes(3, 10, 20, 2, 5, 1, 7, 9)));
            Assert.Equal("Mivivel Kirke", icd13.KirkeNavn);
            Assert.Equal(new byte[] { 3, 120, 10, 20, 2, 5, 1, 7, 9 }, new[] { icd13.HeatingTime, icd13.BufferTime, icd13.PulseCountHigh, icd13.PulseCountLow, icd13.ControllerVersionMajor, icd13.ControllerVersionMinor, icd13.DisplayVersionMajor, icd13.DisplayVersionMinor, icd13.Mode });
            Assert.Equal("Ukendt", icd13.ControllerType);

            // Version 14 inserts buffer time after heating time and a two-byte controller type
            // before the mode: 0x04D2 is 1234.
            var icd14 = Parse(14, 205, Concat(name, Bytes(3, 90, 10, 20, 2, 5, 1, 7, 0x04, 0xD2, 9)));
            Assert.Equal(new byte[] { 3, 90, 10, 20, 2, 5, 1, 7, 9 }, new[] { icd14.HeatingTime, icd14.BufferTime, icd14.PulseCountHigh, icd14.PulseCountLow, icd14.ControllerVersionMajor, icd14.ControllerVersionMinor, icd14.DisplayVersionMajor, icd14.DisplayVersionMinor, icd14.Mode });
            Assert.Equal("1234", icd14.ControllerType);

            // Version 15 replaces the pulse counts with pulse length, high time, two low counts
            // and UseExternalCalendar; its type bytes 0,42 show as four digits, 0042.
            var icd15 = Parse(15, 205, Concat(name, Bytes(3, 90, 20, 6, 4, 5, 1, 2, 5, 1, 7, 0, 42, 9)));
            Assert.Equal(new byte[] { 3, 90, 20, 6, 4, 5, 1, 2, 5, 1, 7, 9 }, new[] { icd15.HeatingTime, icd15.BufferTime, icd15.PulseLength, icd15.PulseHighTime, icd15.PulseCountLow1, icd15.PulseCountLow2, icd15.UseExternalCalendar, icd15.ControllerVersionMajor, icd15.ControllerVersionMinor, icd15.DisplayVersionMajor, icd15.DisplayVersionMinor, icd15.Mode });
            Assert.Equal("0042", icd15.ControllerType);

            // Version 16 drops the version and type bytes and adds PulseCountPlanovn,
            // VentilationEnabled and DisplaySelection; the module types come from command 207.
            var icd16 = Parse(16, 205, Concat(name, Bytes(3, 90, 20, 6, 4, 5, 8, 1, 1, 1, 9)));
            Assert.Equal("Mivivel Kirke", icd16.KirkeNavn);
            Assert.Equal(new byte[] { 3, 90, 20, 6, 4, 5, 8, 1, 1, 1, 9 }, new[] { icd16.HeatingTime, icd16.BufferTime, icd16.PulseLength, icd16.PulseHighTime, icd16.PulseCountLow1, icd16.PulseCountLow2, icd16.PulseCountPlanovn, icd16.UseExternalCalendar, icd16.VentilationEnabled, icd16.DisplaySelection, icd16.Mode });
        }

        [Fact]
        public void Icd16ParsesModuleProfile()
        {
            // Three blocks, each led by a two-byte type shown as four decimal digits: controller
            // 0x0834 = 2100 with six bytes, display 0x0835 = 2101 with four, sensor 0x002A = 0042
            // with three.
            var result = Parse(16, 207, Bytes(0x08, 0x34, 3, 7, 1, 2, 4, 16, 0x08, 0x35, 2, 9, 3, 4, 0x00, 0x2A, 1, 6, 5));
            Assert.Equal("2100", result.ControllerType);
            Assert.Equal(new byte[] { 3, 7, 1, 2, 4, 16 }, new[] { result.ControllerVersion, result.ControllerRevision, result.ControllerServices, result.ControllerBase, result.ControllerProtocolControllerDisplay, result.ControllerProtocolControllerXport });
            Assert.Equal("2101", result.DisplayType);
            Assert.Equal(new byte[] { 2, 9, 3, 4 }, new[] { result.DisplayVersion, result.DisplayRevision, result.DisplayServices, result.DisplayProtocolControllerDisplay });
            Assert.Equal("0042", result.SensorType);
            Assert.Equal(new byte[] { 1, 6, 5 }, new[] { result.SensorVersion, result.SensorRevision, result.SensorServices });
        }

        [Theory]
        [InlineData(13)]
        [InlineData(14)]
        [InlineData(15)]
        [InlineData(16)]
        public void CommandArraysCarrySetPointsTimeStatusTimersAndPasswords(int icd)
        {
            // One DTO carries the values for all six commands created below.
            var values = new XportCreatableValuesDto
            {
                TermostatSkib100 = "21,5", TermostatKor100 = "20.0", TermostatOrgel100 = "18,0", TermostatVåbenhus100 = "10,0", TermostatGrundvarme100 = "02,5",
                TidMinutter101 = "07", TidTimer101 = "23", SelectedDate101 = new DateTime(2026, 1, 31),
                StatusByte102 = 0xC3,
                TimerEntries = Enumerable.Range(0, 9).Reverse().Select(i => new TimerData { Id = i, Data = Enumerable.Repeat((byte)i, 8).ToArray() }).ToList(),
                PasswordSysAdmin104 = "sys", PasswordAdmin104 = "admin", PasswordOrganist104 = "orgel", PasswordGæst104 = "abcdefghijklmn"
            };
            var arrays = XportParserProvider.Create((byte)icd).CommandArray;

            // Each created command starts with a 1 byte. Set-points become tenths: 21,5 gives 215,
            // 20.0 gives 200 so a dot works as well as a comma, and 02,5 gives 25.
            Assert.Equal(Bytes(1, 215, 200, 180, 100, 25), Create(icd, 100, values));
            // Minutes 7 and hours 23, then 31 January 2026 as day 31, month 0 and year 126.
            Assert.Equal(Bytes(1, 7, 23, 31, 0, 126), Create(icd, 101, values));
            Assert.Equal(Bytes(1, 0xC3), Create(icd, 102, values));
            // Entries were given from id 8 down to 0, yet 103 carries ids 0-4 and 106 ids 5-8 in
            // id order, each as eight bytes.
            Assert.Equal(Concat(Bytes(1), Enumerable.Range(0, 5).SelectMany(i => Enumerable.Repeat((byte)i, 8)).ToArray()), Create(icd, 103, values));
            Assert.Equal(Concat(Bytes(1), Enumerable.Range(5, 4).SelectMany(i => Enumerable.Repeat((byte)i, 8)).ToArray()), Create(icd, 106, values));
            // A password over 12 characters is cut to 12; shorter ones are padded.
            Assert.Equal(Concat(Bytes(1), Padded("sys", 12), Padded("admin", 12), Padded("orgel", 12), Padded("abcdefghijkl", 12)), Create(icd, 104, values));
            // Each created command fills the version's CommandArray template exactly.
            foreach (var cmd in new byte[] { 100, 101, 102, 103, 104, 106 })
                Assert.Equal(arrays[cmd].Length, Create(icd, cmd, values).Length);
            // Command 107 throws exactly Exception, the type Assert.Throws checks; an empty
            // set-point text throws FormatException.
            Assert.Throws<Exception>(() => Create(icd, 107, values));
            values.TermostatSkib100 = "";
            Assert.Throws<FormatException>(() => Create(icd, 100, values));
        }

        [Fact]
        public void ConfigurationCommandLayoutsPerIcd()
        {
            var values = new XportCreatableValuesDto
            {
                Kirkenavn105 = "Mivivel Kirke", HeatingTime = 3, BufferTime = 90, PulseCountHigh = 10, PulseCountLow = 20,
                PulseLength = 20, PulseHighTime = 6, PulseCountLow1 = 4, PulseCountLow2 = 5, PulseCountPlanovn = 8,
                UseExternalCalendar = 1, VentilationEnabled = 1, DisplaySelection = 1, AppletVersionMajor = 9, AppletVersionMinor = 1
            };
            // Command 105 also starts with 1, then the 24-byte padded name.
            var name = Concat(Bytes(1), Padded("Mivivel Kirke", 24));
            // After heating time, version 13 sends pulse counts and applet version 9, 1 but no
            // buffer time; 14 adds buffer time; 15 sends the pulse length group and
            // UseExternalCalendar without applet version; 16 adds PulseCountPlanovn,
            // VentilationEnabled and DisplaySelection.
            var expected = new Dictionary<int, byte[]>
            {
                { 13, Concat(name, Bytes(3, 10, 20, 9, 1)) },
                { 14, Concat(name, Bytes(3, 90, 10, 20, 9, 1)) },
                { 15, Concat(name, Bytes(3, 90, 20, 6, 4, 5, 1)) },
                { 16, Concat(name, Bytes(3, 90, 20, 6, 4, 5, 8, 1, 1, 1)) }
            };
            foreach (var icd in expected.Keys)
            {
                Assert.Equal(expected[icd], Create(icd, 105, values));
                // Each expected layout must also match the length of the version's 105 template.
                Assert.Equal(XportParserProvider.Create((byte)icd).CommandArray[105].Length, expected[icd].Length);
            }
        }
    }
}
