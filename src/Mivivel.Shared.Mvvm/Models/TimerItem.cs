/*
 * Models one timer entry for a bound view and converts it to and from an eight-byte record. Hour
 * and minute values are chosen from four option lists, which callers must fill before Decode or
 * DisplayStartHourAsDateTime is used, since both look items up with Single. Encode packs the
 * state, the start and stop times and the start date into bytes. Decode reverses this and then
 * calls Update to rebuild the display strings. Setting DisplayState or DisplayStartDate cascades:
 * the state resets the date, and each date change refreshes the Danish weekday name.
 */
using Mivivel.Shared.Parser;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Runtime.CompilerServices;
using System.Linq;

namespace Mivivel.Shared.Mvvm.Models
{
    public class TimerItem : INotifyPropertyChanged
    {
        /// <summary>
        /// Each of the four time encoders emits the ItemValue of its selected combo item as one
        /// byte, so that item must be set before Encode is called.
        /// </summary>
        private byte EncodeStartTime()
        {
            return CheckAndReturnByteValue(DisplayStartHour.ItemValue);
        }
        private byte EncodeStartMin()
        {
            return CheckAndReturnByteValue(DisplayStartMin.ItemValue);
        }
        private byte EncodeStopTime()
        {
            return CheckAndReturnByteValue(DisplayStopHour.ItemValue);
        }
        private byte EncodeStopMin()
        {
            return CheckAndReturnByteValue(DisplayStopMin.ItemValue);
        }
        /// <summary>
        /// Rejects 255 and above with an exception; lower values are cast straight to a byte.
        /// </summary>
        private byte CheckAndReturnByteValue(int value)
        {
            if (value >= 255)
            {
                throw new Exception("value");
            }

            return (byte)value;
        }

        private bool isEnabled;

        private bool displayState;
        private DateTime displayStartDate;
        private DateTime displayStartHourAsDateTime;

        private ComboBoxDisplayItem displayStartHour;
        private ComboBoxDisplayItem displayStartMin;

        private ComboBoxDisplayItem displayStopHour;
        private ComboBoxDisplayItem displayStopMin;

        /// <summary>
        /// Raw day, month and year bytes from the last Decode, kept as they were read.
        /// </summary>
        private byte månedsDag, måned, år;


        private string displayDayName;
        private string friendlyFullDateText;
        private string friendlyStartTime;
        private string friendlyStopTime;
        private string friendlyFullItemDescriptionText;
        private DateTime timerStartDateTime;

        public int Id { get; set; }

        public DateTime TimerStartDateTime
        {
            get { return timerStartDateTime; }
            set { timerStartDateTime = value; OnPropertyChanged(); }
        }

        public bool IsEnabled
        {
            // Reads true only while both the stored flag and DisplayState are true; setting it
            // raises no change notification.
            get { return (isEnabled) && (DisplayState); }
            set { isEnabled = value; }
        }

        public ComboBoxDisplayItem DisplayStartHour
        {
            get { return displayStartHour; }
            set { displayStartHour = value; OnPropertyChanged(); }
        }

        public IEnumerable<ComboBoxDisplayItem> StartHourList { get; set; }

        public ComboBoxDisplayItem DisplayStartMin
        {
            get { return displayStartMin; }
            set { displayStartMin = value; OnPropertyChanged(); }
        }

        public IEnumerable<ComboBoxDisplayItem> StartMinList { get; set; }

        public ComboBoxDisplayItem DisplayStopHour
        {
            get { return displayStopHour; }
            set { displayStopHour = value; OnPropertyChanged(); }
        }

        public IEnumerable<ComboBoxDisplayItem> StopHourList { get; set; }

        public ComboBoxDisplayItem DisplayStopMin
        {
            get { return displayStopMin; }
            set { displayStopMin = value; OnPropertyChanged(); }
        }

        public IEnumerable<ComboBoxDisplayItem> StopMinList { get; set; }

        public DateTime DisplayStartDate
        {
            get { return displayStartDate; }
            set
            {
                displayStartDate = value;
                OnPropertyChanged();
                // Every date change, including the one made by the constructor, also rewrites
                // DisplayDayName.
                SetDisplayDayName(displayStartDate);
            }
        }

        public string DisplayDayName
        {
            get { return displayDayName; }
            set { displayDayName = value; OnPropertyChanged(); }
        }

        public bool DisplayState
        {
            get { return displayState; }
            set
            {
                // Turning the state on stamps the current date and turning it off stores
                // MvvmStaticData.MinimumTime; both happen before displayState changes, so
                // listeners of DisplayStartDate still see the old state.
                if (value)
                {
                    DisplayStartDate = DateTime.Now;
                }
                else
                {
                    DisplayStartDate = MvvmStaticData.MinimumTime;
                }
                displayState = value; OnPropertyChanged();
            }
        }

        public string FriendlyStartTime
        {
            get { return friendlyStartTime; }
            set
            {
                friendlyStartTime = value;
                OnPropertyChanged();
            }
        }
        
        public string FriendlyStopTime
        {
            get { return friendlyStopTime; }
            set
            {
                friendlyStopTime = value;
                OnPropertyChanged();
            }
        }

        public string FriendlyFullDateText
        {
            get { return friendlyFullDateText; }
            set
            {
                friendlyFullDateText = value;
                OnPropertyChanged();
            }
        }

        public string FriendlyFullItemDescriptionText
        {
            get { return friendlyFullItemDescriptionText; }
            set
            {
                friendlyFullItemDescriptionText = value;
                OnPropertyChanged();
            }
        }
        
        public DateTime DisplayStartHourAsDateTime
        {
            get { return displayStartHourAsDateTime; }
            set
            {

                displayStartHourAsDateTime = value;

                // Single throws unless StartHourList and StartMinList are assigned and each holds
                // exactly one matching item, e.g. 07:45 needs items with values 7 and 45.
                DisplayStartHour = StartHourList.Single(x => x.ItemValue == value.Hour);
                DisplayStartMin = StartMinList.Single(x => x.ItemValue == value.Minute);
                OnPropertyChanged();
            }
        }

        public TimerItem()
        {
            DisplayStartDate = DateTime.Now;
        }


        /// <summary>
        /// Stores the year as an offset from 1900, so 2024 gives 124; byte.Parse throws for years
        /// outside 1900 to 2155, whose offsets fall outside 0 to 255.
        /// </summary>
        private byte EncodeYear()
        {
            if (DisplayStartDate == DateTime.MinValue)
            {
                throw new Exception("DisplayStartDate");
            }

            return byte.Parse(((DisplayStartDate.Year + 100) - 2000).ToString(CultureInfo.InvariantCulture));
        }

        private byte EncodeState()
        {
            if (DisplayState == false)
            {
                return 0;
            }
            else
            {
                return 1;
            }
        }

        private byte EncodeDayOfMonth()
        {
            if (DisplayStartDate == DateTime.MinValue)
            {
                throw new Exception("DisplayStartDate");
            }

            // Day of month is stored as is, from 1 to 31.
            return byte.Parse(DisplayStartDate.Day.ToString(CultureInfo.InvariantCulture));
        }

        private byte EncodeMonth()
        {
            if (DisplayStartDate == DateTime.MinValue)
            {
                throw new Exception("DisplayStartDate");
            }

            // Month is stored zero-based, so June becomes 5; Decode adds the 1 back.
            return byte.Parse(((DisplayStartDate.Month-1)).ToString(CultureInfo.InvariantCulture));
        }

        private void SetDisplayDayName(DateTime dateTime)
        {
            // The weekday name always comes from the Danish culture, whatever the current culture
            // is, and its first letter is upper-cased.
            DisplayDayName = UppercaseFirst(dateTime.ToString("dddd", new CultureInfo("da-DK")));
        }

        public byte[] Encode()
        {
            // The byte order is fixed and mirrored by Decode: state, start hour, start minute,
            // stop hour, stop minute, day, zero-based month, year minus 1900.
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

            // An all-zero record is treated as empty and leaves every property as it was, without
            // calling Update.
            var isAllZero = arr.All(singleByte => singleByte == 0);

            if (isAllZero == false)
            {
                int index = 0;

                // Both 1 and 2 count as on, though Encode only writes 0 or 1; this setter also
                // overwrites DisplayStartDate, which is replaced again further down.
                DisplayState = arr[index] == 1 || arr[index] == 2;

                index = index + 1;
                var val = arr[index];
                // Each lookup needs its list assigned and holding exactly one item with that
                // value; otherwise Single throws and the item is left partly decoded.
                DisplayStartHour = StartHourList.Single(x => x.ItemValue == val);

                index = index + 1;
                val = arr[index];
                DisplayStartMin = StartMinList.Single(x => x.ItemValue == val);

                index = index + 1;
                val = arr[index];
                DisplayStopHour = StopHourList.Single(x => x.ItemValue == val);

                index = index + 1;
                val = arr[index];
                DisplayStopMin = StopMinList.Single(x => x.ItemValue == val);



                index = index + 1;
                månedsDag = arr[index];

                index = index + 1;
                måned = arr[index];

                index = index + 1;
                år = arr[index];

                // Worked example: bytes 1, 8, 30, 17, 0, 15, 5, 124 give state on, 8:30 to 17:00
                // and 15 June 2024. A day that does not exist in that month makes the DateTime
                // constructor throw.
                DisplayStartDate = new DateTime(år - 100 + 2000, måned + 1, månedsDag);


                // Combines the decoded date with the selected start hour and minute, with seconds
                // set to zero.
                TimerStartDateTime = new DateTime(år - 100 + 2000, måned + 1, månedsDag, DisplayStartHour.ItemValue, DisplayStartMin.ItemValue, 0);
                       
                SetDisplayDayName(TimerStartDateTime);
                // Update reads all four selected combo items, so it can only run after they have
                // been set.
                Update();
            }
        }

        private void UpdateFriendlyFullDateText()
        {
            // The escaped slash prints literally instead of the culture's date separator, and the
            // weekday follows the current culture, unlike DisplayDayName; under English, 15 June
            // 2024 gives "Saturday, 15/06 2024".
            FriendlyFullDateText = string.Format("{0:dddd, dd\\/MM yyyy}", displayStartDate);
        }

        private void UpdateFriendlyStartTime()
        {
            // Joins the display texts of the selected hour and minute with a colon, and throws if
            // either selection is still null.
            FriendlyStartTime = string.Format("{0}", string.Format("{0}:{1}", displayStartHour.ItemDisplayText, displayStartMin.ItemDisplayText));
        }
        private void UpdateFriendlyStopTime()
        {
            FriendlyStopTime = string.Format("{0}", string.Format("{0}:{1}", displayStopHour.ItemDisplayText, displayStopMin.ItemDisplayText));
        }

        private void UpdateCompleteItemFriendlyDescriptionText()
        {
            // Left-aligns each time in five characters, e.g. "08:30 - 17:00 Saturday, 15/06 2024";
            // it reads the backing fields, so the other three updates must run first.
            FriendlyFullItemDescriptionText = string.Format("{0, -5} - {1, -5} {2}", friendlyStartTime, friendlyStopTime, friendlyFullDateText);
        }

        private static string UppercaseFirst(string s)
        {
            // Check for empty string.  
            if (string.IsNullOrEmpty(s))
            {
                return string.Empty;
            }
            // Return char and concat substring.  
            return char.ToUpper(s[0]) + s.Substring(1);
        }

        public void Update()
        {
            // The order matters, because the last step composes its text from the three strings
            // set before it.
            UpdateFriendlyFullDateText();
            UpdateFriendlyStartTime();
            UpdateFriendlyStopTime();
            UpdateCompleteItemFriendlyDescriptionText();
        }

        public override string ToString()
        {
            return string.Format("[TimerItem: Id={0}, TimerStartDateTime={1}, DisplayStartHour={2}, StartHourList={3}, DisplayStartMin={4}, StartMinList={5}, DisplayStopHour={6}, StopHourList={7}, DisplayStopMin={8}, StopMinList={9}, DisplayStartDate={10}, DisplayDayName={11}, DisplayState={12}]", Id, TimerStartDateTime, DisplayStartHour, StartHourList, DisplayStartMin, StartMinList, DisplayStopHour, StopHourList, DisplayStopMin, StopMinList, DisplayStartDate, DisplayDayName, DisplayState);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot cause a null reference.
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
