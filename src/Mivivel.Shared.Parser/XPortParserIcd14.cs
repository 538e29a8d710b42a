/*
 * Builds outgoing payloads for commands 100 to 106 and reads incoming payloads for commands 200 to
 * 206 under interface version 14. Create and Parse each switch on the command byte to a static
 * helper. Every builder starts with 0x01 followed by fixed-width fields, and with full input its
 * length equals the zero-filled template held for that command in CommandArray. Text goes through
 * CodePage865, and timer entries are split across two commands: five in 103/203 and the next four
 * in 106/206.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Globalization;
using Mivivel.Shared.Extensions;

namespace Mivivel.Shared.Parser
{
    public class XPortParserIcd14 : IXPortParserIcdParser
    {
        /// <summary>
        /// One zero-filled template per command, sized like the payload Create builds; key 1
        /// carries the version number 14 itself and key 0 an empty array.
        /// </summary>
        private readonly Dictionary<byte, byte[]> commandArray;
        public int InterfaceVersion => 14;

        public Dictionary<byte, byte[]> CommandArray => commandArray;

        public XPortParserIcd14()
        {
            // Sizes follow the builders: 1+5 for 100 and 101, 1+1 for 102, 1+5×8 = 41 for 103,
            // 1+4×12 = 49 for 104, 1+24+6 = 31 for 105 and 1+4×8 = 33 for 106.
            commandArray = new Dictionary<byte, byte[]>
            {
                {0, new byte[0]},
                {1, new byte[] {14}},
                {100, new byte[6]},
                {101, new byte[6]},
                {102, new byte[2]},
                {103, new byte[41]},
                {104, new byte[49]},
                {105, new byte[31]},
                {106, new byte[33]}
            };
        }

        /// <summary>
        /// 0x64 to 0x6A are commands 100 to 106; any other byte, including the 0 and 1 keys of
        /// CommandArray, throws an Exception with message "build".
        /// </summary>
        public byte[] Create(byte cmd, XportCreatableValuesDto values)
        {
            switch (cmd)
            {
                case 0x64:  //temperature
                    return Create100(values);
                case 0x65:  //tid
                    return Create101(values);
                case 0x66:
                    return Create102(values);
                case 0x67:
                    return Create103(values);
                case 0x68:
                    return Create104(values);
                case 0x69:
                    return Create105(values);
                case 0x6A:
                    return Create106(values);
                default:
                    throw new Exception("build");
            }
        }

        /// <summary>
        /// Five thermostat strings become tenths through Convert, so one bad value throws here and
        /// no partial payload is returned.
        /// </summary>
        private static byte[] Create100(XportCreatableValuesDto values)
        {
            return new[]
            {
                (byte) 0x01,
                Convert(values.TermostatSkib100),
                Convert(values.TermostatKor100),
                Convert(values.TermostatOrgel100),
                Convert(values.TermostatVåbenhus100),
                Convert(values.TermostatGrundvarme100)
            };
        }

        /// <summary>
        /// Emits 0x01, minutes, hours, day, zero-based month and year minus 1900; the time strings
        /// must parse as 0 to 255. With no date the last three bytes are 0, while 15 March 2024
        /// gives 15, 2 and 124.
        /// </summary>
        private static byte[] Create101(XportCreatableValuesDto values)
        {
            var tidMinutter = byte.Parse(values.TidMinutter101);
            var tidTimer = byte.Parse(values.TidTimer101);
            byte tidMånedsdag = 0;
            byte tidMåned = 0;
            byte tidÅr = 0;

            var dt = values.SelectedDate101;
            if (dt != null)
            {
                tidMånedsdag = (byte) dt.Value.Day;
                tidMåned = (byte) (dt.Value.Month - 1);
                tidÅr = (byte) (dt.Value.Year + 100 - 2000);
            }

            return new[] {(byte) 0x01, tidMinutter, tidTimer, tidMånedsdag, tidMåned, tidÅr};
        }

        private static byte[] Create102(XportCreatableValuesDto values)
        {
            return new byte[] {0x01, values.StatusByte102};
        }

        /// <summary>
        /// Sends the Data of the five lowest-Id entries after 0x01; with fewer entries or shorter
        /// Data the result is shorter than the 41-byte template, and later entries are left to
        /// Create106.
        /// </summary>
        private static byte[] Create103(XportCreatableValuesDto values)
        {
            var retList = new List<byte> {0x01};
            var list = values.TimerEntries
                .OrderBy(x => x.Id)
                .Take(5)
                .ToList();
            foreach (var d in list)
                retList.AddRange(d.Data);
            return retList.ToArray();
        }

        /// <summary>
        /// Four passwords in the order SysAdmin, Admin, Organist, Gæst are encoded and cut to their
        /// first 12 bytes, so longer ones are silently truncated and the payload is always 1+4×12 =
        /// 49 bytes.
        /// </summary>
        private static byte[] Create104(XportCreatableValuesDto values)
        {
            var passwordSysAdmin =
                CodePage865.Encode(values.PasswordSysAdmin104)
                    .ToList()
                    .Take(12)
                    .ToArray();

            var passwordAdmin =
                CodePage865.Encode(values.PasswordAdmin104)
                    .ToList()
                    .Take(12)
                    .ToArray();

            var passwordOrganist =
                CodePage865.Encode(values.PasswordOrganist104)
                    .ToList()
                    .Take(12)
                    .ToArray();

            var passwordGæst =
                CodePage865.Encode(values.PasswordGæst104)
                    .ToList()
                    .Take(12)
                    .ToArray();

            var list = new List<byte> {0x01};
            // Each field is prepared with ZeroWith(0x2A) and then overwritten from the start, so
            // bytes past a short password keep what ZeroWith put there; Parse204WritePassword
            // trims trailing '*' when reading a field back.
            var paddedSysAdmin = new byte[12];
            paddedSysAdmin.ZeroWith(0x2A);
            Array.Copy(passwordSysAdmin, paddedSysAdmin, passwordSysAdmin.Length);

            var paddedAdmin = new byte[12];
            paddedAdmin.ZeroWith(0x2A);
            Array.Copy(passwordAdmin, paddedAdmin, passwordAdmin.Length);

            var paddedOrganist = new byte[12];
            paddedOrganist.ZeroWith(0x2A);
            Array.Copy(passwordOrganist, paddedOrganist, passwordOrganist.Length);

            var paddedGæst = new byte[12];
            paddedGæst.ZeroWith(0x2A);
            Array.Copy(passwordGæst, paddedGæst, passwordGæst.Length);

            list.AddRange(paddedSysAdmin);
            list.AddRange(paddedAdmin);
            list.AddRange(paddedOrganist);
            list.AddRange(paddedGæst);

            return list.ToArray();
        }

        /// <summary>
        /// Kirkenavn105 is encoded, cut to 24 bytes and placed in a 24-byte field prepared like the
        /// passwords, then six DTO bytes follow unchanged, giving 31 bytes.
        /// </summary>
        private static byte[] Create105(XportCreatableValuesDto values)
        {
            var kirkenavn =
                CodePage865.Encode(values.Kirkenavn105)
                    .ToList()
                    .Take(24)
                    .ToArray();

            var padded = new byte[24];
            padded.ZeroWith(42);
            // The Take(24) above keeps this copy within the 24-byte buffer.
            Array.Copy(kirkenavn, padded, kirkenavn.Length);

            var list = new List<byte> {0x01};
            list.AddRange(padded);
            list.Add(values.HeatingTime);
            list.Add(values.BufferTime);
            list.Add(values.PulseCountHigh);
            list.Add(values.PulseCountLow);
            list.Add(values.AppletVersionMajor);
            list.Add(values.AppletVersionMinor);
            return list.ToArray();
        }

        private static byte[] Create106(XportCreatableValuesDto values)
        {
            // Skips the five entries Create103 sends and takes the next four by Id, giving 33
            // bytes when each carries 8 bytes of Data.
            var retList = new List<byte> {0x01};
            var list = values.TimerEntries
                .OrderBy(x => x.Id)
                .Skip(5)
                .Take(4)
                .ToList();
            foreach (var d in list)
                retList.AddRange(d.Data);
            return retList.ToArray();
        }

        /// <summary>
        /// Turns decimal text into tenths: "21,5" becomes "21.5", parses to 21.5 and yields 215.
        /// Only a decimal point is allowed, so signs or spaces fail, and the tenfold value must
        /// print as a whole number from 0 to 255, so "25.6" (256) or "21.25" (212.5) makes
        /// byte.Parse throw.
        /// </summary>
        private static byte Convert(string value)
        {
            var n = double.Parse(value.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            return byte.Parse((n*10).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Commands 200 to 206 select a reader and anything else throws "parse". All readers except
        /// the two timer ones index arr directly and throw on a payload shorter than their layout.
        /// </summary>
        public XportParsableValuesDto Parse(byte cmd, byte[] arr)
        {
            switch (cmd)
            {
                case 200:
                    return Parse200WriteTemperature(arr);
                case 201:
                    return Parse201WriteTime(arr);
                case 202:
                    return Parse202WriteStatus(arr);
                case 203:
                    return Parse203WriteTimer15(arr);
                case 204:
                    return Parse204WritePassword(arr);
                case 205:
                    return Parse205WriteConfiguration(arr);
                case 206:
                    return Parse206WriteTimer69(arr);
                default:
                    throw new Exception("parse");
            }
        }

        /// <summary>
        /// Needs 16 bytes: five 2-byte temperatures at offsets 0 to 9, then Fugtighed and five
        /// thermostat bytes at 10 to 15, all stored without scaling.
        /// </summary>
        private static XportParsableValuesDto Parse200WriteTemperature(byte[] arr)
        {
            var value = new XportParsableValuesDto();

            var temperaturSkibBuffer = new byte[2];
            Array.Copy(arr, 0, temperaturSkibBuffer, 0, 2);
            // ReverseArray runs before BitConverter.ToUInt16, which reads in the host's byte
            // order; every temperature repeats these same steps.
            temperaturSkibBuffer.ReverseArray();
            var temperaturSkibTotal = BitConverter.ToUInt16(temperaturSkibBuffer, 0);

            var temperaturKorBuffer = new byte[2];
            Array.Copy(arr, 2, temperaturKorBuffer, 0, 2);
            temperaturKorBuffer.ReverseArray();
            var temperaturKorTotal = BitConverter.ToUInt16(temperaturKorBuffer, 0);

            var temperaturOrgelBuffer = new byte[2];
            Array.Copy(arr, 4, temperaturOrgelBuffer, 0, 2);
            temperaturOrgelBuffer.ReverseArray();
            var temperaturOrgelTotal = BitConverter.ToUInt16(temperaturOrgelBuffer, 0);

            var temperaturVåbenhusBuffer = new byte[2];
            Array.Copy(arr, 6, temperaturVåbenhusBuffer, 0, 2);
            temperaturVåbenhusBuffer.ReverseArray();
            var temperaturVåbenhusTotal = BitConverter.ToUInt16(temperaturVåbenhusBuffer, 0);

            var temperaturPlanovneBuffer = new byte[2];
            Array.Copy(arr, 8, temperaturPlanovneBuffer, 0, 2);
            temperaturPlanovneBuffer.ReverseArray();
            var temperaturPlanovneTotal = BitConverter.ToUInt16(temperaturPlanovneBuffer, 0);

            value.Fugtighed = arr[10];
            value.TermostatSkib = arr[11];
            value.TermostatKor = arr[12];
            value.TermostatOrgel = arr[13];
            value.TermostatVåbenhus = arr[14];
            value.TermostatGrundvarme = arr[15];

            value.TemperaturSkib = temperaturSkibTotal;
            value.TemperaturKor = temperaturKorTotal;
            value.TemperaturOrgel = temperaturOrgelTotal;
            value.TemperaturVåbenhus = temperaturVåbenhusTotal;
            value.TemperaturPlanovne = temperaturPlanovneTotal;
            return value;
        }

        /// <summary>
        /// Bytes are copied as received; no offset is added back to month or year the way Create101
        /// subtracts them when writing.
        /// </summary>
        private static XportParsableValuesDto Parse201WriteTime(byte[] arr)
        {
            return new XportParsableValuesDto
            {
                TidMinutter = arr[0],
                TidTimer = arr[1],
                TidMånedsdag = arr[2],
                TidMåned = arr[3],
                TidÅr = arr[4]
            };
        }


        private static XportParsableValuesDto Parse202WriteStatus(byte[] arr)
        {
            return new XportParsableValuesDto() {StatusByte = arr[0]};
        }

        /// <summary>
        /// Five 8-byte slices get Ids 0 to 4; Skip and Take do not throw, so a short payload gives
        /// shorter or empty Data instead of an error.
        /// </summary>
        private static XportParsableValuesDto Parse203WriteTimer15(byte[] arr)
        {
            var value = new XportParsableValuesDto();
            value.TimerDataEntries = new List<TimerData>();
            for (int i = 0; i <= 4; i++)
            {
                var data = arr.ToList().Skip(8*i).Take(8);
                var t = new TimerData() {Id = i};
                t.Data = data.ToArray();
                value.TimerDataEntries.Add(t);
            }
            return value;
        }

        /// <summary>
        /// Needs 48 bytes, with fields at 0, 12, 24 and 36. TrimEnd('*') runs before TrimEnd(), so
        /// "abc * **" becomes "abc *", and a password that really ends in '*' loses those
        /// characters.
        /// </summary>
        private static XportParsableValuesDto Parse204WritePassword(byte[] arr)
        {
            return new XportParsableValuesDto
            {
                PasswordSysAdmin = CodePage865.Decode(arr, 0, 12).TrimEnd('*').TrimEnd(), // 12
                PasswordAdmin = CodePage865.Decode(arr, 12, 12).TrimEnd('*').TrimEnd(), // 12
                PasswordOrganist = CodePage865.Decode(arr, 24, 12).TrimEnd('*').TrimEnd(),
                // 12
                PasswordGæst = CodePage865.Decode(arr, 36, 12).TrimEnd('*').TrimEnd() // 12
            };
        }


        /// <summary>
        /// Needs 35 bytes: name at 0 to 23, eight single bytes at 24 to 31, controller type at 32
        /// and 33, and Mode at 34.
        /// </summary>
        private static XportParsableValuesDto Parse205WriteConfiguration(byte[] arr)
        {
            var value = new XportParsableValuesDto();
            var offset = 24;
            // Every '*' becomes a space, not just the padding, before trailing spaces are cut.
            value.KirkeNavn = CodePage865.Decode(arr, 0, offset).Replace("*", " ").TrimEnd();
            value.HeatingTime = arr[offset++];
            value.BufferTime = arr[offset++];
            value.PulseCountHigh = arr[offset++];
            value.PulseCountLow = arr[offset++];
            value.ControllerVersionMajor = arr[offset++];
            value.ControllerVersionMinor = arr[offset++];
            value.DisplayVersionMajor = arr[offset++];
            value.DisplayVersionMinor = arr[offset++];
            // Initializer elements run left to right, so buffer holds arr[32] then arr[33] before
            // ReverseArray; offset stops at 34, which Mode reads.
            var buffer = new[] {arr[offset++], arr[offset++]};
            buffer.ReverseArray();
            var controllerType = BitConverter.ToUInt16(buffer, 0);
            // D4 pads to at least four digits, so 42 gives "0042".
            value.ControllerType = $"{controllerType:D4}";
            value.Mode = arr[offset];
            return value;
        }


        /// <summary>
        /// Up to four 8-byte slices get Ids 5 to 8, continuing the numbering of
        /// Parse203WriteTimer15.
        /// </summary>
        private static XportParsableValuesDto Parse206WriteTimer69(byte[] arr)
        {
            var value = new XportParsableValuesDto();
            value.TimerDataEntries = new List<TimerData>();
            for (int i = 0; i <= 3; i++)
            {
                var data = arr.ToList().Skip(8*i).Take(8);
                var t = new TimerData() {Id = i + 5};
                t.Data = data.ToArray();
                value.TimerDataEntries.Add(t);
            }
            return value;
        }
    }
}
