/*
 * Holds the state behind a client UI: nine timer rows, one data object per settings section, and
 * busy, editing and can-save flags. The constructor builds the timers through Init, creates each
 * section and fills its combo box lists. It also wires each section's SaveChangesCommand to a Fire
 * method that raises the matching event, so subscribing code does the actual saving.
 * ReOrderTimersByTime sorts the timers and compares a string hash so it only rebuilds the
 * collection when something changed. Init resets that hash. CanSave follows ValidationErrors only
 * when AssertCanSaveChanges is called.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using System.Windows.Input;
using Mivivel.Shared.Parser;

namespace Mivivel.Shared.Mvvm.Models
{
    public class MivivelClientMvvmViewModel
    {
        /// <summary>
        /// Starts empty. AssertCanSaveChanges reads it to decide CanSave.
        /// </summary>
        private List<string> validationErrors = new List<string>();
        private SimpleBool isBusy;
        private SimpleBool isEditing;
        /// <summary>
        /// The constructor later replaces this with a new instance set to false, so CanSave starts
        /// out false after construction.
        /// </summary>
        private SimpleBool canSave = new SimpleBool()
        {
            IsEnabled = true
        };

        public SimpleBool IsBusy
        {
            get
            {
                return isBusy;
            }

            set
            {
                isBusy = value;
            }
        }

        public SimpleBool IsEditing
        {
            get
            {
                return isEditing;
            }

            set
            {
                isEditing = value;
            }
        }

        /// <summary>
        /// Updates IsEnabled on the current CanSave object in place rather than swapping the
        /// object. For example, ["x"] gives false and an empty list gives true. Call it after
        /// changing the errors, and keep ValidationErrors non-null, because Any throws on a null
        /// source.
        /// </summary>
        public void AssertCanSaveChanges()
        {
            bool state = !validationErrors.Any();
            this.CanSave.IsEnabled = state;
        }

        public List<string> ValidationErrors
        {
            get
            {
                return validationErrors;
            }

            set
            {
                validationErrors = value;
            }
        }

        public SimpleBool CanSave
        {
            get
            {
                return canSave;
            }

            set
            {
                canSave = value;
            }
        }

        /// <summary>
        /// Each event is raised by its Fire method, or by ResetAppData, with this as sender and
        /// empty EventArgs. When nothing is subscribed, nothing happens.
        /// </summary>
        public event EventHandler OnResetAppData;
        public event EventHandler OnLogoutClicked;
        public event EventHandler OnGemÆndringerConfigurationClicked;
        public event EventHandler OnGemÆndringerTemperaturClicked;
        public event EventHandler OnGemÆndringerStatusClicked;
        public event EventHandler OnGemÆndringerSystemDataClicked;
        public event EventHandler OnGemÆndringerPasswordClicked;
        public event EventHandler OnGemÆndringerTimereClicked;


        // Entries
        private List<ComboBoxDisplayItem> Create0To24HourEntries()
        {
            // Builds 24 items with values 0 to 23 and two-digit text, so 7 shows as "07".
            List<ComboBoxDisplayItem> list = new List<ComboBoxDisplayItem>();
            foreach (var val in Enumerable.Range(0, 24))
                list.Add(CreateTimerComboBoxDisplayItem(val, String.Format("{0:D2}", val)));
            return list;
        }

        private List<ComboBoxDisplayItem> Create0To59MinIntervalEntries()
        {
            // Builds 60 items with values 0 to 59, formatted the same way, so 5 shows as "05".
            List<ComboBoxDisplayItem> list = new List<ComboBoxDisplayItem>();
            foreach (var val in Enumerable.Range(0, 60))
                list.Add(CreateTimerComboBoxDisplayItem(val, String.Format("{0:D2}", val)));
            return list;
        }

        private ComboBoxDisplayItem CreateTimerComboBoxDisplayItem(int value, string text)
        {
            return new ComboBoxDisplayItem() { ItemValue = value, ItemDisplayText = text };
        }

        /// <summary>
        /// from is inclusive and to is exclusive. CreateInterval(0, 24) gives the same values as
        /// Create0To24HourEntries, but as new item objects.
        /// </summary>
        private List<ComboBoxDisplayItem> CreateInterval(int from, int to)
        {
            List<ComboBoxDisplayItem> list = new List<ComboBoxDisplayItem>();
            for (int i = from; i < to; i++)
                list.Add(new ComboBoxDisplayItem() { ItemValue = i, ItemDisplayText = String.Format("{0:D2}", i)});
            return list;
        }

        private List<ComboBoxDisplayItem> CreateIntervalForNormalTemperature()
        {
            // Builds 31 items with ItemValue 10 to 40, and the text rises by 0.5 from 10.0. Value
            // 11 shows "10.5" and value 40 shows "25.0". The decimal separator follows the current
            // culture.
            List<ComboBoxDisplayItem> list = new List<ComboBoxDisplayItem>();

            // 10 - 40.0
            var rest = 10.0;
            for (int i = 10; i < 41; i++)
            {
                list.Add(new ComboBoxDisplayItem() { ItemValue = i, ItemDisplayText = String.Format("{0:00.0}", rest) });
                rest += 0.5;
            }
            return list;
        }

        private List<ComboBoxDisplayItem> CreateIntervalForGrundvarme()
        {
            // Builds 27 items with ItemValue 0 to 26 and text from "02.0" to "15.0". Value 3 shows
            // "03.5", because the format pads to two integer digits.
            List<ComboBoxDisplayItem> list = new List<ComboBoxDisplayItem>();
            var rest = 2.0;
            for (int i = 0; i < 27; i++)
            {
                list.Add(new ComboBoxDisplayItem() { ItemValue = i, ItemDisplayText = String.Format("{0:00.0}", rest) });
                rest += .5;
            }
            return list;
        }

        public ICommand LogoutCommand { get; set; }
        public ICommand SaveChangesTimersCommand { get; set; }

        /// <summary>
        /// Each Populate call comes after its section object exists, because it writes into that
        /// object. Every save command's can-execute check always returns true.
        /// </summary>
        public MivivelClientMvvmViewModel()
        {
            Init();
            PasswordData = new PasswordData();
            PasswordData.SaveChangesCommand = new RelayCommand(obj => FireSaveChangesPasswordAction(obj), param => true);

            ConfigurationData = new ConfigurationData();
            ConfigurationData.SaveChangesCommand = new RelayCommand(obj => FireSaveChangesConfigurationAction(obj), param => true);
            PopulateConfigurationData(this.ConfigurationData);
            TemperatureData = new TemperatureData();
            TemperatureData.SaveChangesCommand = new RelayCommand(obj => FireSaveChangesTemperatureAction(obj), param => true);
            PopulateTemperatureData(this.TemperatureData);
            
            StatusData = new StatusData();
            StatusData.SaveChangesCommand = new RelayCommand(obj => FireSaveChangesStatusAction(obj), param => true);
            
            PopulateStatusData(this.StatusData);
            SystemTimeData = new SystemTimeData();
            SystemTimeData.SaveChangesCommand = new RelayCommand(obj => FireSaveChangesSystemTimeAction(obj), param => true);

            ModuleData = new ModuleData();
            
            PopulateTimeData(this.SystemTimeData);


            LogoutCommand = new RelayCommand(obj => FireLogoutAction(obj), param => true);
            SaveChangesTimersCommand = new RelayCommand(obj => FireSaveTimersAction(obj), param => true);

            // The flags are set last, and each gets a new SimpleBool instance set to false.
            isBusy = new SimpleBool();
            isBusy.IsEnabled = false;
           
            isEditing = new SimpleBool();
            isEditing.IsEnabled = false;

            canSave = new SimpleBool();
            canSave.IsEnabled = false;
        }

        /// <summary>
        /// Offers two display choices, with values 0 and 1.
        /// </summary>
        private void PopulateConfigurationData(ConfigurationData configurationData)
        {
            List<ComboBoxDisplayItem> displayValgList = new List<ComboBoxDisplayItem>();
                displayValgList.Add(new ComboBoxDisplayItem() { ItemValue = 0, ItemDisplayText = "Våbenhus" });
                displayValgList.Add(new ComboBoxDisplayItem() { ItemValue = 1, ItemDisplayText = "Tårn" });
            
            configurationData.DisplayValgList = displayValgList;
        }

        /// <summary>
        /// Each Fire method ignores its argument and raises its event only when there are
        /// subscribers.
        /// </summary>
        public void FireSaveChangesPasswordAction(object obj)
        {
            if (OnGemÆndringerPasswordClicked != null)
                OnGemÆndringerPasswordClicked(this, new EventArgs());
        }

        public void FireSaveChangesSystemTimeAction(object obj)
        {
            if (OnGemÆndringerSystemDataClicked != null)
                OnGemÆndringerSystemDataClicked(this, new EventArgs());
        }

        public void FireSaveChangesStatusAction(object obj)
        {
            if (OnGemÆndringerStatusClicked != null)
                OnGemÆndringerStatusClicked(this, new EventArgs());
        }

        public void FireSaveChangesTemperatureAction(object obj)
        {
            if (OnGemÆndringerTemperaturClicked != null)
                OnGemÆndringerTemperaturClicked(this, new EventArgs());
        }

        public void FireSaveChangesConfigurationAction(object obj)
        {
            if (OnGemÆndringerConfigurationClicked != null)
                OnGemÆndringerConfigurationClicked(this, new EventArgs());
        }

        public void FireSaveTimersAction(object obj)
        {
            if (OnGemÆndringerTimereClicked != null)
                OnGemÆndringerTimereClicked(this, new EventArgs());
        }

        public void FireLogoutAction(object obj)
        {
            if (OnLogoutClicked != null)
                OnLogoutClicked(this, new EventArgs());
        }

        /// <summary>
        /// Each normal thermostat gets its own list from a separate call, so no item objects are
        /// shared. Each selection starts at the first entry of its own list: "10.0" for the normal
        /// thermostats and "02.0" for Grundvarme.
        /// </summary>
        public void PopulateTemperatureData(TemperatureData temperatureData)
        {
            temperatureData.TermostatVåbenhusList = CreateIntervalForNormalTemperature();
            temperatureData.TermostatVåbenhus = temperatureData.TermostatVåbenhusList[0];
            temperatureData.TermostatKorList = CreateIntervalForNormalTemperature();
            temperatureData.TermostatKor = temperatureData.TermostatKorList[0];
            temperatureData.TermostatOrgelList = CreateIntervalForNormalTemperature();
            temperatureData.TermostatOrgel = temperatureData.TermostatOrgelList[0];
            temperatureData.TermostatSkibList = CreateIntervalForNormalTemperature();
            temperatureData.TermostatSkib = temperatureData.TermostatSkibList[0];
            temperatureData.TermostatGrundvarmeList = CreateIntervalForGrundvarme();
            temperatureData.TermostatGrundvarme = temperatureData.TermostatGrundvarmeList[0];
        }

        /// <summary>
        /// Fills the choice lists only. No selected item is set here.
        /// </summary>
        public void PopulateStatusData(StatusData statusData)
        {
            List<ComboBoxDisplayItem> anlægList = new List<ComboBoxDisplayItem>();
            anlægList.Add(new ComboBoxDisplayItem() { ItemValue = 0, ItemDisplayText = "OFF" });
            anlægList.Add(new ComboBoxDisplayItem() { ItemValue = 1, ItemDisplayText = "Lav" });
            anlægList.Add(new ComboBoxDisplayItem() { ItemValue = 2, ItemDisplayText = "Høj" });
            statusData.StatusAnlægList = anlægList;
            statusData.StatusGrundvarmeList = new List<ComboBoxDisplayItem>() {
                new ComboBoxDisplayItem() { ItemValue = 0, ItemDisplayText = "OFF" },
                new ComboBoxDisplayItem() { ItemValue = 1, ItemDisplayText = "ON" }
            };
            statusData.StatusOrgelvarmeList = new List<ComboBoxDisplayItem>() {
                new ComboBoxDisplayItem() { ItemValue = 0, ItemDisplayText = "OFF" },
                new ComboBoxDisplayItem() { ItemValue = 1, ItemDisplayText = "ON" }
            };
            statusData.StatusUdluftningList = new List<ComboBoxDisplayItem>() {
                new ComboBoxDisplayItem() { ItemValue = 0, ItemDisplayText = "OFF" },
                new ComboBoxDisplayItem() { ItemValue = 1, ItemDisplayText = "ON" }
            };
        }

        /// <summary>
        /// Hours run 0 to 23 and minutes 0 to 59. Both selections start at "00".
        /// </summary>
        public void PopulateTimeData(SystemTimeData systemTimeData)
        {
            systemTimeData.TimeHourList = CreateInterval(0, 24);
            systemTimeData.TimeHour = systemTimeData.TimeHourList[0];
            systemTimeData.TimeMinutesList = CreateInterval(0, 60);
            systemTimeData.TimeMinutes = systemTimeData.TimeMinutesList[0];
        }

        // Populere CalenderData
        public TimerItem CreateTimerItem(int id, List<ComboBoxDisplayItem> hourItemsSourceList, List<ComboBoxDisplayItem> minutesItemsSourceList)
        {
            var item = new TimerItem() {
                Id = id,
                DisplayStartHour = hourItemsSourceList[0],
                StartHourList = hourItemsSourceList,
                StartMinList = minutesItemsSourceList,
                DisplayStartMin = minutesItemsSourceList[0],
                DisplayStopHour = hourItemsSourceList[0],
                StopHourList = hourItemsSourceList,
                StopMinList = minutesItemsSourceList,
                DisplayStopMin = minutesItemsSourceList[0],
                DisplayStartDate = DateTime.MinValue,
                DisplayDayName = "",
                DisplayState = false,
                IsEnabled = false // Disabled als standard
            };
            item.Update(); // set all data.
            return item;
        }

        public ObservableCollection<TimerItem> TimerItems { get; set; }
        public PasswordData PasswordData { get; set; }
        public ConfigurationData ConfigurationData { get; set; }
        public TemperatureData TemperatureData { get; set; }
        public StatusData StatusData { get; set; }
        public SystemTimeData SystemTimeData { get; set; }
        public ModuleData ModuleData { get; set; }
        public object SelectedDisplayValg { get; set; }

        /// <summary>
        /// Replaces TimerItems with a new collection of nine timers with Ids 0 to 8. All of them
        /// use one hour list and one minute list.
        /// </summary>
        public void Init()
        {
            var hourItemsSourceList = Create0To24HourEntries();
            var minutesItemsSourceList = Create0To59MinIntervalEntries();

            // Create timeritems
            TimerItems = new ObservableCollection<TimerItem>();
            for (int i = 0; i < 9; i++)
                this.TimerItems.Add(CreateTimerItem(i, hourItemsSourceList, minutesItemsSourceList));

            // Every hash that ReOrderTimersByTime builds contains "*", so it never equals "". This
            // makes the next reorder after Init always rebuild.
            timerHash = ""; // Reset timers hash
        }

        string timerHash = "";
        /// <summary>
        /// Joins each timer's ToString result with ":". The hash therefore changes when those
        /// strings or the order of the timers change.
        /// </summary>
        private string CreateHashString(IEnumerable<TimerItem> list) { return string.Join(":", list); }
       
        /// <summary>
        /// First sets every timer's IsEnabled from ConfigurationData.CanUserInputDataIntoCalendar,
        /// so ConfigurationData must already be set. Then it splits the timers on DisplayState.
        /// </summary>
        public void ReOrderTimersByTime()
        {
            // opdater enable timers på list pga calendarpopulate.
            foreach (var val in TimerItems)
                val.IsEnabled = ConfigurationData.CanUserInputDataIntoCalendar;

            // Split into disabled timers and active timers.
            var disabledTimerItems = TimerItems.Where(x => x.DisplayState == false).ToList();
            // ToList takes snapshots of both groups before Clear runs. Lazy queries would
            // otherwise read the collection after it has been emptied.
            var activeTimerItems = TimerItems.Where(x => x.DisplayState == true).ToList();

            // order active timers
            var orderedActiveTimerItems = activeTimerItems.OrderBy(x => x.TimerStartDateTime).ToList(); // OrderBy set rising

            // generate timers hash
            string hash = String.Format("{0}*{1}", CreateHashString(disabledTimerItems), CreateHashString(orderedActiveTimerItems));
            // When the grouping and order are unchanged, the collection is left alone, which
            // avoids the Clear and re-add notifications.
            if (this.timerHash != hash)
            {
                timerHash = hash;

                // Adds active timers first, rising by TimerStartDateTime, where OrderBy keeps ties
                // in their earlier order, and then disabled timers in their earlier order. For
                // example, active 08:00 and 06:00 plus one disabled timer gives 06:00, 08:00, then
                // the disabled one.
                TimerItems.Clear();
                // populate timerItem list
                foreach (var val in orderedActiveTimerItems)
                    this.TimerItems.Add(val); // Valid timers
                foreach (var val in disabledTimerItems)
                    this.TimerItems.Add(val); // Invalid timers
            }
        }

        #region resetappdata
        /// <summary>
        /// Only raises OnResetAppData; the reset itself is left to subscribers.
        /// </summary>
        public void ResetAppData()
        {
            if (OnResetAppData != null)
                OnResetAppData(this, new EventArgs());
        }
        #endregion
    }
}
