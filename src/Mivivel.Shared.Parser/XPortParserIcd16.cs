/*
 * Builds and reads the byte payloads exchanged with a controller under interface version 16.
 * Create turns values from an XportCreatableValuesDto into an outgoing frame for commands 100–106,
 * each frame starting with a 0x01 byte followed by fixed-width fields. Parse decodes incoming
 * payloads for commands 200–207 into an XportParsableValuesDto by reading at fixed offsets. Text
 * goes through CodePage865 in both directions, and each two-byte number is run through
 * ReverseArray before BitConverter reads it. The constructor fills CommandArray once, and nothing
 * else in the class changes state.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Mivivel.Shared.Extensions;

namespace Mivivel.Shared.Parser
{
    public class XPortParserIcd16 : IXPortParserIcdParser
    {
        /// <summary>
        /// Filled once in the constructor; CommandArray returns this same instance, so changes made
        /// through the property are visible here.
        /// </summary>
        private readonly Dictionary<byte, byte[]> commandArray;

        /// <summary>
        /// Matches the single byte stored under key 1 in commandArray.
        /// </summary>
        public int InterfaceVersion => 16;

        public Dictionary<byte, byte[]> CommandArray => commandArray;

        public byte[] Create(byte cmd, XportCreatableValuesDto values)
        {
            // The hex cases 0x64–0x6A are commands 100–106, the same keys used in commandArray;
            // any other value throws a plain Exception with message "build".
            switch (cmd)
            {
                case 0x64:
                    return Create100(values);
                case 0x65:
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

        private static byte[] Create100(XportCreatableValuesDto values)
        {
            // Layout is 0x01, then one byte per thermostat in tenths of a degree, so "21,5"
            // becomes 215.
            var retArr = new byte[6];
            retArr[0] = 0x01;
            retArr[1] = Convert(values.TermostatSkib100);
            retArr[2] = Convert(values.TermostatKor100);
            retArr[3] = Convert(values.TermostatOrgel100);
            retArr[4] = Convert(values.TermostatVåbenhus100);
            retArr[5] = Convert(values.TermostatGrundvarme100);

            return retArr;
        }

        private static byte[] Create101(XportCreatableValuesDto values)
        {
            var retArr = new byte[6];
            retArr[0] = 0x01;
            // byte.Parse uses the current culture and throws on null, empty or non-numeric text,
            // or on a number outside 0–255.
            retArr[1] = byte.Parse(values.TidMinutter101);
            retArr[2] = byte.Parse(values.TidTimer101);

            var date = values.SelectedDate101;

            byte day = 0x00;
            byte month = 0x00;
            byte year = 0x00;

            // With no date the three date bytes stay 0.
            if (date.HasValue)
            {
                day = (byte)date.Value.Day;
                month = (byte)(date.Value.Month - 1); //We're sending 8 bit values, where january should be 0
                // Adding 100 and subtracting 2000 gives years since 1900, so 2024 becomes 124; the
                // byte cast keeps only the low 8 bits, so years after 2155 wrap around.
                year = (byte)(date.Value.Year + 100 - 2000); // Format is years since 1900
            }

            retArr[3] = day;
            retArr[4] = month;
            retArr[5] = year;

            return retArr;
        }

        private static byte[] Create102(XportCreatableValuesDto values)
        {
            var retarr = new byte[2];

            retarr[0] = 0x01;
            retarr[1] = values.StatusByte102;
            return retarr;
        }

        private static byte[] Create103(XportCreatableValuesDto values)
        {
            var retList = new List<byte> {0x01};

            // Entries are sorted by Id and the first five are taken, whatever their Ids. Their
            // Data arrays are concatenated as they are, so the frame length is 1 plus the sum of
            // their lengths: 41 for five 8-byte entries, the size stored under 103 in
            // commandArray.
            var orderedTimerEntries = values.TimerEntries.OrderBy(x => x.Id).Take(5).ToList();
            foreach (var entry in orderedTimerEntries)
            {
                retList.AddRange(entry.Data);
            }

            return retList.ToArray();
        }

        private static byte[] Create104(XportCreatableValuesDto values)
        {
            // Each password is encoded and cut to 12 bytes, then copied over the start of a
            // 12-byte field prepared by ZeroWith(0x2A). 0x2A is '*', which Parse204WritePassword
            // trims off again. Four fields after the 0x01 byte give 49 bytes.
            var sysadm = CodePage865.Encode(values.PasswordSysAdmin104).ToList().Take(12).ToArray();
            var admin = CodePage865.Encode(values.PasswordAdmin104).ToList().Take(12).ToArray();
            var org = CodePage865.Encode(values.PasswordOrganist104).ToList().Take(12).ToArray();
            var gst = CodePage865.Encode(values.PasswordGæst104).ToList().Take(12).ToArray();

            var retList = new List<byte> { 0x01 };
            var sysadmArr = new byte[12];
            sysadmArr.ZeroWith(0x2A);
            Array.Copy(sysadm, sysadmArr, sysadm.Length);
            var adminArr = new byte[12];
            adminArr.ZeroWith(0x2A);
            Array.Copy(admin, adminArr, admin.Length);
            var orgArr = new byte[12];
            orgArr.ZeroWith(0x2A);
            Array.Copy(org, orgArr, org.Length);
            var gstArr = new byte[12];
            gstArr.ZeroWith(0x2A);
            Array.Copy(gst, gstArr, gst.Length);
            retList.AddRange(sysadmArr);
            retList.AddRange(adminArr);
            retList.AddRange(orgArr);
            retList.AddRange(gstArr);

            return retList.ToArray();
        }

        private static byte[] Create105(XportCreatableValuesDto values)
        {
            // The church name gets the same treatment as the passwords: it is encoded, cut to 24
            // bytes and copied into a field prepared with 0x2A.
            var kirkenavn = CodePage865.Encode(values.Kirkenavn105).ToList().Take(24).ToArray();


            var kirkenavnArr = new byte[24];
            kirkenavnArr.ZeroWith(0x2A);
            Array.Copy(kirkenavn, kirkenavnArr, kirkenavn.Length);

            var retList = new List<byte>
            {
                0x01
            };

            //Kirkenavn
            retList.AddRange(kirkenavnArr);
            // Ten single-byte settings follow the name in a fixed order, giving 1 + 24 + 10 = 35
            // bytes. Parse205WriteConfiguration reads them back in the same order.
            retList.Add(values.HeatingTime);
            retList.Add(values.BufferTime);
            retList.Add(values.PulseLength);
            retList.Add(values.PulseHighTime);
            retList.Add(values.PulseCountLow1);
            retList.Add(values.PulseCountLow2);
            retList.Add(values.PulseCountPlanovn);
            retList.Add(values.UseExternalCalendar);
            retList.Add(values.VentilationEnabled);
            retList.Add(values.DisplaySelection);

            return retList.ToArray();
        }

        private static byte[] Create106(XportCreatableValuesDto values)
        {
            var retList = new List<byte> { 0x01 };

            // Skip(5).Take(4) selects the sixth to ninth entries in Id order, the ones Create103
            // leaves out. With 8-byte entries this gives 1 + 4×8 = 33 bytes.
            var orderedTimerEntries = values.TimerEntries.OrderBy(x => x.Id).Skip(5).Take(4).ToList();
            foreach (var entry in orderedTimerEntries)
            {
                retList.AddRange(entry.Data);
            }

            return retList.ToArray();
        }

        private static byte Convert(string value)
        {
            // Commas are turned into dots, so "21,5" and "21.5" both parse under the invariant
            // culture. AllowDecimalPoint alone rejects signs, spaces and thousands separators.
            var dbl = double.Parse(
                value.Replace(",", "."),
                NumberStyles.AllowDecimalPoint,
                CultureInfo.InvariantCulture);

            // The value times ten is printed and parsed back as a byte, so it must come out as a
            // whole number from 0 to 255. "21,5" gives 215, while a second decimal leaves a
            // fraction and byte.Parse throws, as does anything above 25.5.
            return byte.Parse((dbl*10).ToString(CultureInfo.InvariantCulture));
        }

        public XportParsableValuesDto Parse(byte cmd, byte[] arr)
        {
            // Anything outside 200–207 throws a plain Exception with message "parse". Most parsers
            // index arr directly at fixed offsets, so a shorter array raises
            // IndexOutOfRangeException; the two timer parsers use Skip/Take instead.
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
                case 207:
                    return Parse207WriteProfile(arr);
                default:
                    throw new Exception("parse");
            }
        }

        private static XportParsableValuesDto Parse200WriteTemperature(byte[] arr)
        {
            //Start position
            var offset = 0;

            // The six leading bytes are read only to advance offset, and none of them reaches the
            // dto.
            var dto = new XportParsableValuesDto();

            //Unavailability byte. Leave.
            var byte1 = arr[offset++];

            var byte2 = arr[offset++];

            //Should be fixed. Leave.
            var byte3 = arr[offset++];

            //Second level of byte1.
            var byte4 = arr[offset++];

            // Should always be 0. Because controller resends this automatically.
            var byte5 = arr[offset++];

            //Same as byte 2.
            var byte6 = arr[offset++];

            //TemperaturSkib
            var data = new byte[2];
            // Each temperature is two bytes that are passed through ReverseArray before ToInt16
            // reads them as a signed value; the six temperatures occupy offsets 6 to 17.
            Array.Copy(arr, offset, data, 0, 2);
            data.ReverseArray();

            var temp = BitConverter.ToInt16(data, 0);
            offset += 2;

            dto.TemperaturSkibSigned = temp;

            //TemperaturKor
            data = new byte[2];
            Array.Copy(arr, offset, data, 0, 2);
            data.ReverseArray();

            temp = BitConverter.ToInt16(data, 0);
            offset += 2;

            dto.TemperaturKorSigned = temp;

            //TemperaturOrgel
            data = new byte[2];
            Array.Copy(arr, offset, data, 0, 2);
            data.ReverseArray();

            temp = BitConverter.ToInt16(data, 0);
            offset += 2;

            dto.TemperaturOrgelSigned = temp;

            //TemperaturVåbenHus
            data = new byte[2];
            Array.Copy(arr, offset, data, 0, 2);
            data.ReverseArray();

            temp = BitConverter.ToInt16(data, 0);
            offset += 2;

            dto.TemperaturVåbenhusSigned = temp;

            //TemperaturPlanovn
            data = new byte[2];
            Array.Copy(arr, offset, data, 0, 2);
            data.ReverseArray();

            temp = BitConverter.ToInt16(data, 0);
            offset += 2;

            dto.TemperaturPlanovneSigned = temp;

            //TemperaturUde
            data = new byte[2];
            Array.Copy(arr, offset, data, 0, 2);
            data.ReverseArray();

            temp = BitConverter.ToInt16(data, 0);
            offset += 2;

            dto.TemperaturUdeSigned = temp;

            //FugtighedInde
            dto.Fugtighed = arr[offset++];

            //FugtighedUde
            dto.RelativFugtighedUde = arr[offset++];

            //TermostatSkib
            dto.TermostatSkib = arr[offset++];

            //TermostatKor
            dto.TermostatKor = arr[offset++];

            //TermostatOrgel
            dto.TermostatOrgel = arr[offset++];

            //TermostatVåbenhus
            dto.TermostatVåbenhus = arr[offset++];

            //TermostatGrundvarme
            dto.TermostatGrundvarme = arr[offset];

            // Seven single bytes at offsets 18 to 24 follow the temperatures, so arr must hold at
            // least 25 bytes. The thermostats come back as raw bytes and are not divided by the
            // ten that Convert multiplies by.
            return dto;
        }

        private static XportParsableValuesDto Parse201WriteTime(byte[] arr)
        {
            // The bytes are stored as received, without undoing the 0-based month and
            // years-since-1900 offsets that Create101 applies.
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
            // Three bytes, read from offsets 0 to 2.
            return new XportParsableValuesDto
            {
                StatusByte = arr[0],
                SystemModeEnable = arr[1],
                SystemMode = arr[2]
            };
        }

        private static XportParsableValuesDto Parse203WriteTimer15(byte[] arr)
        {
            var dto = new XportParsableValuesDto
            {
                TimerDataEntries = new List<TimerData>()
            };

            //Only valid timer entries are sent. (Der sendes 4 eller 5)
            for (var i = 0; i <= 4; i++)
            {
                // Entry i takes bytes 8i to 8i+7. When only four entries arrive, Skip/Take give
                // the fifth entry a short or empty Data instead of throwing; a 32-byte array, for
                // example, leaves entry 4 with no bytes. The Ids 0–4 are positions and are not
                // read from the payload.
                var data = arr.ToList().Skip(8 * i).Take(8);
                var timerData = new TimerData() { Id = i };
                timerData.Data = data.ToArray();

                dto.TimerDataEntries.Add(timerData);
            }

            return dto;
        }

        private static XportParsableValuesDto Parse204WritePassword(byte[] arr)
        {
            // Four 12-byte fields at offsets 0, 12, 24 and 36; trailing '*' padding is trimmed
            // first, then trailing whitespace.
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
            var dto = new XportParsableValuesDto();

            // offset starts at 24 because the name fills bytes 0–23. Every '*' in the name becomes
            // a space, not only the padding, before trailing spaces are trimmed.
            var offset = 24;
            //Kirkenavn
            dto.KirkeNavn = CodePage865.Decode(arr, 0, offset).Replace("*", " ").TrimEnd();
            // Eleven bytes at offsets 24 to 34 follow, so arr needs at least 35 bytes; Mode is
            // read here but has no counterpart in Create105.
            dto.HeatingTime = arr[offset++];
            dto.BufferTime = arr[offset++];
            dto.PulseLength = arr[offset++];
            dto.PulseHighTime = arr[offset++];
            dto.PulseCountLow1 = arr[offset++];
            dto.PulseCountLow2 = arr[offset++];
            dto.PulseCountPlanovn = arr[offset++];
            dto.UseExternalCalendar = arr[offset++];
            dto.VentilationEnabled = arr[offset++];
            dto.DisplaySelection = arr[offset++];
            dto.Mode = arr[offset];

            return dto;
        }

        private static XportParsableValuesDto Parse206WriteTimer69(byte[] arr)
        {
            var dto = new XportParsableValuesDto
            {
                TimerDataEntries = new List<TimerData>()
            };

            // Four 8-byte entries at offsets 0, 8, 16 and 24 get Ids 5–8, continuing the numbering
            // of Parse203WriteTimer15. As there, a short array gives short or empty Data.
            for (var i = 0; i <= 3; i++)
            {
                var data = arr.ToList().Skip(8 * i).Take(8);
                var timerData = new TimerData
                {
                    Id = i + 5,
                    Data = data.ToArray()
                };

                dto.TimerDataEntries.Add(timerData);
            }

            return dto;
        }


        private static XportParsableValuesDto Parse207WriteProfile(byte[] arr)
        {
            // Offsets are controller type 0–1, six controller bytes 2–7, display type 8–9, four
            // display bytes 10–13, sensor type 14–15 and three sensor bytes 16–18, so arr needs at
            // least 19 bytes.
            var dto = new XportParsableValuesDto();

            //Start position
            var offset = 0;
            // The two-byte buffer is reused for all three type fields. Both bytes are overwritten
            // before each ReverseArray, so nothing carries over from the previous read.
            var data = new byte[2];

            //IcdProfile
            //controllerType
            data[0] = arr[offset++];
            data[1] = arr[offset++];

            data.ReverseArray();
            var swappedValue = BitConverter.ToUInt16(data, 0);

            // D4 pads the value to at least four digits: 42 becomes "0042", while 12345 stays at
            // five digits.
            dto.ControllerType = string.Format("{0:D4}", swappedValue);

            dto.ControllerVersion = arr[offset++];
            dto.ControllerRevision = arr[offset++];
            dto.ControllerServices = arr[offset++];
            dto.ControllerBase = arr[offset++];
            dto.ControllerProtocolControllerDisplay = arr[offset++];
            dto.ControllerProtocolControllerXport = arr[offset++];

            //displayType
            data[0] = arr[offset++];
            data[1] = arr[offset++];
            data.ReverseArray();
            swappedValue = BitConverter.ToUInt16(data, 0);

            dto.DisplayType = string.Format("{0:D4}", swappedValue);

            dto.DisplayVersion = arr[offset++];
            dto.DisplayRevision = arr[offset++];
            dto.DisplayServices = arr[offset++];
            dto.DisplayProtocolControllerDisplay = arr[offset++];

            //sensorType
            data[0] = arr[offset++];
            data[1] = arr[offset++];
            data.ReverseArray();
            swappedValue = BitConverter.ToUInt16(data, 0);

            dto.SensorType = string.Format("{0:D4}", swappedValue);

            dto.SensorVersion = arr[offset++];
            dto.SensorRevision = arr[offset++];
            dto.SensorServices = arr[offset];


            return dto;
        }


        public XPortParserIcd16()
        {
            // Keys are command numbers. 0 maps to an empty array and 1 to the interface version
            // 16. 100–106 map to zero-filled arrays whose lengths equal the frames built by
            // Create: 6, 6, 2, 1+5×8, 1+4×12, 1+24+10 and 1+4×8. 107 maps to 50 bytes.
            commandArray = new Dictionary<byte, byte[]>
            {
                {0, new byte[0]},
                {1, new byte[]{16}},
                {100, new byte[6]},
                {101, new byte[6] },
                {102, new byte[2] },
                {103, new byte[41] },
                {104, new byte[49] },
                {105, new byte[35] },
                {106, new byte[33] },
                {107, new byte[50] },
            };
        }
    }
}
