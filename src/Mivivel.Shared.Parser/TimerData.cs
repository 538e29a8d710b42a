/*
 * Handles eight-byte timer records. TimerData keeps one record as raw bytes under an Id.
 * ProgramElement converts between eight bytes and readable fields: Encode writes state, start hour
 * and minute, stop hour and minute, day, zero-based month and year offset in that order, and
 * Decode reads the same layout back. Both classes use the same eight-byte size, but neither calls
 * the other.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Mivivel.Shared.Parser
{
    /// <summary>
    /// One raw timer record; XPortParserIcd13 sorts records by Id when packing them into commands
    /// 103 and 106.
    /// </summary>
    public class TimerData
    {
        /// <summary>
        /// Fixed eight-byte buffer; the setter copies into it, so later changes to the caller's
        /// array do not reach this record.
        /// </summary>
        private readonly byte[] arr = new byte[8];
        public int Id { get; set; }

        public byte[] Data
        {
            get
            {
                if (arr.Length != 8)
                {
                    throw new Exception("arr");
                }
                return arr;
            }
            set
            {
                // Any length other than 8 throws, so a short slice from Parse203WriteTimer15 or
                // Parse206WriteTimer69 fails here.
                if (value.Length != 8)
                {
                    throw new Exception("arr");
                }
                Array.Copy(value, arr, value.Length);
            }
        }
    }

    public class ProgramElement
    {
        /// <summary>
        /// Value of the first record byte; Decode casts any byte to this enum, so bytes outside 0–2
        /// are kept as unnamed values.
        /// </summary>
        public enum StateEnum : byte
        {
            TIMER_CLR = 0,
            TIMER_SET = 1,
            TIMER_ACTIVE = 2,
        };
        public int Id { get; set; }
        public int[] StartHourList { get; set; }
        public int[] StartMinList { get; set; }
        public int[] StopHourList { get; set; }
        public int[] StopMinList { get; set; }
        public StateEnum State { get; set; }
        public int Year { get; set; }
        public int Month { get; set; }
        public int Day { get; set; }
        public int StartHour { get; set; }
        public int StartMin { get; set; }
        public int StopHour { get; set; }
        public int StopMin { get; set; }

        /// <summary>
        /// Allowed hours are 0–23 and minutes are 0–59; the date defaults to 1 January 1970.
        /// </summary>
        public ProgramElement()
        {
            StartHourList = CreateInterval(0, 24);
            StartMinList = CreateInterval(0, 60);
            StopHourList = CreateInterval(0, 24);
            StopMinList = CreateInterval(0, 60);
            Year = 1970;
            Month = 1;
            Day = 1;
        }

        /// <summary>
        /// Always eight bytes, in the same order that Decode reads them.
        /// </summary>
        public byte[] Encode()
        {
            return new[]
            {
                EncodeState(), 
                EncodeStartTime(), 
                EncodeStartMin(),
                EncodeStopTime(), 
                EncodeStopMin(), 
                EncodeDayOfMonth(), 
                EncodeMonth(), 
                EncodeYear()
            };
        }

        public void Decode(byte[] arr)
        {
            if (arr.Length != 8) 
            {
                throw new Exception("arr");
            }

            // An all-zero record counts as empty and leaves every property as it was.
            if (!arr.All(singleByte => singleByte == 0))
            {
                var index = 0;
                State = (StateEnum) arr[index];

                index++;
                byte temp = arr[index];
                // Single throws InvalidOperationException when the byte is not in the allowed
                // list, e.g. hour 24 or minute 60.
                StartHour = StartHourList.Single(x => x == temp);

                index++;
                temp = arr[index];
                StartMin = StartMinList.Single(x => x == temp);

                index++;
                temp = arr[index];
                StopHour = StopHourList.Single(x => x == temp);

                index++;
                temp = arr[index];
                StopMin = StopMinList.Single(x => x == temp);

                index++;
                Day = arr[index++];

                // Month is stored zero-based: wire 0 becomes January.
                Month = arr[index++] + 1;

                // Year is stored as an offset from 1900: wire 124 gives 124 - 100 + 2000 = 2024.
                Year = arr[index] - 100 + 2000;
            }
        }

        private byte EncodeYear()
        {
            // Inverse of Decode's year rule, so 2024 gives 124; byte.Parse throws
            // OverflowException for years outside 1900–2155.
            return byte.Parse((Year + 100 - 2000).ToString(CultureInfo.InvariantCulture));
        }

        private byte EncodeState()
        {
            return (byte) State;
        }

        private byte EncodeDayOfMonth()
        {
            // byte.Parse rejects days outside 0–255 with OverflowException instead of wrapping
            // them.
            return byte.Parse(Day.ToString(CultureInfo.InvariantCulture));
        }

        private byte EncodeMonth()
        {
            return byte.Parse((Month - 1).ToString(CultureInfo.InvariantCulture));
        }

        private byte EncodeStartTime()
        {
            return CheckAndReturnByteValue(StartHour);
        }

        private byte EncodeStartMin()
        {
            return CheckAndReturnByteValue(StartMin);
        }

        private byte EncodeStopTime()
        {
            return CheckAndReturnByteValue(StopHour);
        }

        private byte EncodeStopMin()
        {
            return CheckAndReturnByteValue(StopMin);
        }

        private byte CheckAndReturnByteValue(int value)
        {
            // Values of 255 or more throw; smaller values are cast directly.
            if (value < 255)
            {
                return (byte) value;
            }
            throw new Exception("value");
        }

        /// <summary>
        /// Half-open range: CreateInterval(0, 24) gives 0 through 23.
        /// </summary>
        private int[] CreateInterval(int from, int to)
        {
            var ret = new List<int>();
            for (var x = from; x < to; x++)
            {
                ret.Add(x);
            }
            return ret.ToArray();
        }
    }
}
