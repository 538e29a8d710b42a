/*
 * Builds outgoing command frames and decodes incoming payloads for interface version 13. Create
 * sends codes 100–106 to builders that read an XportCreatableValuesDto and return a new array that
 * starts with 0x01. Parse sends codes 200–206 to readers that fill an XportParsableValuesDto from
 * fixed offsets. Timers travel as 8-byte TimerData records split across two commands: the first
 * five on 103/203 and the next four on 106/206. Text slots are padded with '*' when sent and
 * trimmed when read. CommandArray, filled in the constructor, maps codes to empty buffers of fixed
 * length.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mivivel.Shared.Extensions;

namespace Mivivel.Shared.Parser
{
    public class XPortParserIcd13 : IXPortParserIcdParser
    {
        public int InterfaceVersion
        {
            get
            {
                return 13;
            }
        }

        public Dictionary<byte, byte[]> CommandArray
        {
            get
            {
                return this.commandArray;
            }
        }

        private readonly Dictionary<byte, byte[]> commandArray;

        /// <summary>
        /// Codes outside 100–106 throw.
        /// </summary>
        public byte[] Create(byte cmd, XportCreatableValuesDto values)
        {
            switch (cmd)
            {
                case 100:
                    return Create100(values);
                case 101:
                    return Create101(values);
                case 102:
                    return Create102(values);
                case 103:
                    return Create103(values);
                case 104:
                    return Create104(values);
                case 105:
                    return Create105(values);
                case 106:
                    return Create106(values);
                default:
                    throw new Exception("build");
            }
        }

        private static byte[] Create100(XportCreatableValuesDto values)
        {
            // Lead byte 0x01 followed by five thermostat setpoints, each in tenths.
            return new byte[]
            {
                0x01,
                Convert(values.TermostatSkib100),
                Convert(values.TermostatKor100),
                Convert(values.TermostatOrgel100),
                Convert(values.TermostatVåbenhus100),
                Convert(values.TermostatGrundvarme100)
            };
        }

        private static byte[] Create101(XportCreatableValuesDto values)
        {
            // byte.Parse takes invariant whole numbers 0–255; minutes come before hours in the
            // frame.
            var minutter = byte.Parse(values.TidMinutter101);
            var timer = byte.Parse(values.TidTimer101);

            var dayOfMonth = (byte)0;
            var month = (byte)0;
            var year = (byte)0;

            // Without a date, the day, month and year bytes stay 0.
            if (values.SelectedDate101.HasValue)
            {
                dayOfMonth = (byte)values.SelectedDate101.Value.Day;
                // Month is sent zero-based and the year as year + 100 - 2000, so 2024 becomes 124,
                // the same encoding ProgramElement uses.
                month = (byte)(values.SelectedDate101.Value.Month - 1);
                year = (byte)((values.SelectedDate101.Value.Year + 100) - 2000);
            }

            return new[] { (byte)0x01, minutter, timer, dayOfMonth, month, year };
        }

        private static byte[] Create102(XportCreatableValuesDto values)
        {
            return new[] { (byte)0x01, values.StatusByte102 };
        }

        private static byte[] Create103(XportCreatableValuesDto values)
        {
            var result = new List<byte> { 0x01 };

            // Timers are sorted by Id and the first five are sent; with fewer than five entries
            // the frame is shorter than the 41 bytes listed in CommandArray.
            var orderedList = values.TimerEntries.OrderBy(x => x.Id).Take(5).ToList();
            foreach (var singleTimer in orderedList)
            {
                result.AddRange(singleTimer.Data);
            }
            return result.ToArray();
        }

        private static byte[] Create104(XportCreatableValuesDto values)
        {
            const byte passwordSize = 12;
            // Each password is encoded by CodePage865.Encode and cut to at most 12 bytes, so
            // longer passwords are truncated without any error.
            var encodedPwdSysAdmin = CodePage865.Encode(values.PasswordSysAdmin104).ToList().Take(passwordSize).ToArray();
            var encodedPwdAdmin = CodePage865.Encode(values.PasswordAdmin104).ToList().Take(passwordSize).ToArray();
            var encodedPwdOrganist = CodePage865.Encode(values.PasswordOrganist104).ToList().Take(passwordSize).ToArray();
            var encodedPwdGæst = CodePage865.Encode(values.PasswordGæst104).ToList().Take(passwordSize).ToArray();
           
            var result = new List<byte> { 0x01 };

            //Create merged byte array.
            var mergedPwdSysAdmin = new byte[passwordSize];mergedPwdSysAdmin.ZeroWith(0x2A);Array.Copy(encodedPwdSysAdmin, mergedPwdSysAdmin, encodedPwdSysAdmin.Length);
            // Each 12-byte slot is first passed to ZeroWith with 0x2A, the byte for '*', and then
            // the encoded password is copied over the start of the slot; Parse204WritePassword
            // strips trailing '*' again.
            var mergedPwdAdmin = new byte[passwordSize];mergedPwdAdmin.ZeroWith(0x2A);Array.Copy(encodedPwdAdmin, mergedPwdAdmin, encodedPwdAdmin.Length);
            var mergedPwdOrganist = new byte[passwordSize];mergedPwdOrganist.ZeroWith(0x2A);Array.Copy(encodedPwdOrganist, mergedPwdOrganist, encodedPwdOrganist.Length);
            var mergedPwdGæst = new byte[passwordSize];mergedPwdGæst.ZeroWith(0x2A);Array.Copy(encodedPwdGæst, mergedPwdGæst, encodedPwdGæst.Length);

            // The frame is 0x01 followed by four 12-byte slots in the order sys-admin, admin,
            // organist, guest: 49 bytes in all.
            result.AddRange(mergedPwdSysAdmin);
            result.AddRange(mergedPwdAdmin);
            result.AddRange(mergedPwdOrganist);
            result.AddRange(mergedPwdGæst);
            return result.ToArray();
        }

        private static byte[] Create105(XportCreatableValuesDto values)
        {
            const byte kirkenavnMaxChars = 24;
            // The Kirkenavn105 slot is 24 bytes, padded the same way as the password slots;
            // Parse205WriteConfiguration turns every '*' into a space when reading.
            var encodedKirkeNavn = CodePage865.Encode(values.Kirkenavn105).ToList().Take(kirkenavnMaxChars).ToArray();
            
            var mergedKirkenavn = new byte[kirkenavnMaxChars];
            mergedKirkenavn.ZeroWith(0x2A);Array.Copy(encodedKirkeNavn, mergedKirkenavn, encodedKirkeNavn.Length);
            
            var result = new List<byte> { 0x01 };

            result.AddRange(mergedKirkenavn);
            // Five single bytes follow the name; BufferTime is not part of this frame.
            result.Add(values.HeatingTime);
            result.Add(values.PulseCountHigh);
            result.Add(values.PulseCountLow);
            result.Add(values.AppletVersionMajor);
            result.Add(values.AppletVersionMinor);
            return result.ToArray();
        }

        private static byte[] Create106(XportCreatableValuesDto values)
        {
            var result = new List<byte> { 0x01 };

            // Skip(5).Take(4) sends the sixth to ninth timers in Id order, continuing where
            // Create103 stopped.
            var orderedList = values.TimerEntries.OrderBy(x => x.Id).Skip(5).Take(4).ToList();
            foreach (var singleTimer in orderedList)
            {
                result.AddRange(singleTimer.Data);
            }
            return result.ToArray();
        }

        /// <summary>
        /// Accepts ',' or '.' as the decimal separator and returns tenths: "21,5" becomes 21.5,
        /// then 215. AllowDecimalPoint rejects signs, and byte.Parse throws when the product's text
        /// is not a whole number from 0 to 255.
        /// </summary>
        private static byte Convert(string value)
        {
            var result = double.Parse(value.Replace(",", "."), NumberStyles.AllowDecimalPoint, CultureInfo.InvariantCulture);
            return byte.Parse((result*10).ToString(CultureInfo.InvariantCulture));
        }

        /// <summary>
        /// Each reader takes its data from offset 0 of arr; codes outside 200–206 throw.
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

        private static XportParsableValuesDto Parse200WriteTemperature(byte[] arr)
        {
            var result = new XportParsableValuesDto();

			// Each two-byte pair at offsets 0, 2, 4, 6 and 8 is copied into a fresh buffer and
			// passed to ReverseArray before BitConverter.ToUInt16, which reads in host byte order.
			var tvalue = new byte[2];
			Array.Copy(arr, 0, tvalue, 0, 2);
			tvalue.ReverseArray();
            ushort temperaturSkib = BitConverter.ToUInt16(tvalue, 0);

			tvalue = new byte[2];
			Array.Copy(arr, 2, tvalue, 0, 2);
			tvalue.ReverseArray();
            ushort temperaturKor = BitConverter.ToUInt16(tvalue, 0);

			tvalue = new byte[2];
			Array.Copy(arr, 4, tvalue, 0, 2);
			tvalue.ReverseArray();
            ushort temperaturOrgel = BitConverter.ToUInt16(tvalue, 0);

			tvalue = new byte[2];
			Array.Copy(arr, 6, tvalue, 0, 2);
			tvalue.ReverseArray();
            ushort temperaturVåbenhus = BitConverter.ToUInt16(tvalue, 0);

			tvalue = new byte[2];
			Array.Copy(arr, 8, tvalue, 0, 2);
			tvalue.ReverseArray();
            ushort temperaturPlanovne = BitConverter.ToUInt16(tvalue, 0);

			result.TemperaturSkib = temperaturSkib;
			result.TemperaturKor = temperaturKor;
			result.TemperaturOrgel = temperaturOrgel;
			result.TemperaturVåbenhus = temperaturVåbenhus;
			result.TemperaturPlanovne = temperaturPlanovne;

            // Single bytes follow the five pairs, so arr needs at least 16 bytes or indexing
            // throws IndexOutOfRangeException.
            result.Fugtighed = arr[10];
            result.TermostatSkib = arr[11];
			result.TermostatKor = arr[12];
			result.TermostatOrgel = arr[13];
			result.TermostatVåbenhus = arr[14];
			result.TermostatGrundvarme = arr[15];
            return result;
        }

        private static XportParsableValuesDto Parse201WriteTime(byte[] arr)
        {
            // Values are copied raw, minutes before hours; unlike Create101, no month or year
            // offset is undone.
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
            return new XportParsableValuesDto { StatusByte = arr[0] };
        }

        private static XportParsableValuesDto Parse203WriteTimer15(byte[] arr)
        {
            var result = new XportParsableValuesDto();
            result.TimerDataEntries= new List<TimerData>();
            // Five 8-byte records at offsets 0–32 get Ids 0–4; if arr holds fewer than 40 bytes, a
            // short slice makes the TimerData setter throw.
            for (var x = 0; x <= 4; x++)
            {
                var temp = arr.ToList().Skip(8*x).Take(8);
                var t = new TimerData {Id = (x), Data = temp.ToArray()};
                result.TimerDataEntries.Add(t);
            }
            return result;
        }

        private static XportParsableValuesDto Parse204WritePassword(byte[] arr)
        {
            return new XportParsableValuesDto
            {
                PasswordSysAdmin = CodePage865.Decode(arr, 0, 12).TrimEnd('*').TrimEnd(),
                PasswordAdmin = CodePage865.Decode(arr, 12, 12).TrimEnd('*').TrimEnd(),
                PasswordOrganist = CodePage865.Decode(arr, 24, 12).TrimEnd('*').TrimEnd(),
                PasswordGæst = CodePage865.Decode(arr, 36, 12).TrimEnd('*').TrimEnd(),
            };
        }

        private static XportParsableValuesDto Parse205WriteConfiguration(byte[] arr)
        {
            var result = new XportParsableValuesDto();

            const int kirkenavnMaxChars = 24;

            // Replace turns every '*' into a space, including any inside the name, before trailing
            // spaces are trimmed.
            result.KirkeNavn = CodePage865.Decode(arr, 0, kirkenavnMaxChars).Replace("*", " ").TrimEnd();
            result.HeatingTime = arr[kirkenavnMaxChars + 0];
            // BufferTime and ControllerType are fixed values here, not read from arr; the eight
            // bytes after the name require arr to hold at least 32 bytes.
            result.BufferTime = 120;
            result.PulseCountHigh = arr[kirkenavnMaxChars + 1];
            result.PulseCountLow = arr[kirkenavnMaxChars + 2];
            result.ControllerVersionMajor = arr[kirkenavnMaxChars + 3];
            result.ControllerVersionMinor = arr[kirkenavnMaxChars + 4];
            result.DisplayVersionMajor = arr[kirkenavnMaxChars + 5];
            result.DisplayVersionMinor = arr[kirkenavnMaxChars + 6];
            result.ControllerType = "Ukendt";
            result.Mode = arr[kirkenavnMaxChars + 7];
            return result;
        }

        private static XportParsableValuesDto Parse206WriteTimer69(byte[] arr)
        {
            var result = new XportParsableValuesDto();
            result.TimerDataEntries = new List<TimerData>();
            // Four records get Ids 5–8 so they follow those from Parse203WriteTimer15; arr needs
            // at least 32 bytes.
            for (var x = 0; x <= 3; x++)
            {
                var temp = arr.ToList().Skip(8 * x).Take(8);
                var t = new TimerData { Id = (x + 5), Data = temp.ToArray() };
                result.TimerDataEntries.Add(t);
            }
            return result;
        }

        public XPortParserIcd13()
        {
            // Each buffer size equals the frame length its Create method produces, e.g. 103 is 1 +
            // 5 × 8 = 41 and 105 is 1 + 24 + 5 = 30; code 0x00 maps to an empty array.
            this.commandArray = new Dictionary<byte, byte[]>
			{
				{ 0x00, new byte[0] },
				{ 100, new byte[6] },
				{ 101, new byte[6] },
				{ 102, new byte[2] },
				{ 103, new byte[41] },
				{ 104, new byte[49] },
				{ 105, new byte[30] },
                { 106, new byte[33] }
			};
        }
    }
}
