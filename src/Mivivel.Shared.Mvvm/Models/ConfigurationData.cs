/*
 * A bindable settings model: each property stores its value in a private backing field, and its
 * setter raises PropertyChanged with the property's name so bound views refresh. Setters accept
 * any value without validation or an equality check, and most numeric-looking settings are held as
 * strings. Only one property drives another: assigning UseExtendedCalendarEnabled also assigns
 * CanUserInputDataIntoCalendar the opposite value, which raises a second notification. The save
 * command and the display choice list are assigned from outside and only held here.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Mivivel.Shared.Mvvm.Models
{
    /// <summary>
    /// Change notification is the class's only behaviour; no setter checks ranges, parses text or
    /// compares the new value with the old one.
    /// </summary>
    public class ConfigurationData : INotifyPropertyChanged
    {
        private ICommand saveChangesCommand;
        /// <summary>
        /// The command object is supplied by whoever builds this model, not created here; assigning
        /// a new one raises a notification so a bound control switches to it, and null is stored as
        /// given.
        /// </summary>
        public ICommand SaveChangesCommand
        {
            get
            {
                return saveChangesCommand;
            }
            set
            {
                saveChangesCommand = value;
                // The notified name is a string literal that must match the property name exactly,
                // otherwise bound views never see the update; renaming a property means editing
                // its literal too.
                OnPropertyChanged("SaveChangesCommand");
            }
        }

        private string kirkeNavn;
        public string KirkeNavn
        {
            get
            {
                return kirkeNavn;
            }
            set
            {
                kirkeNavn = value;
                OnPropertyChanged("KirkeNavn");
            }
        }

        private string heatingTime;
        /// <summary>
        /// Stored as raw text, so input such as an empty string or non-digits is accepted here and
        /// any conversion to a number is left to the code reading it.
        /// </summary>
        public string HeatingTime
        {
            get
            {
                return heatingTime;
            }
            set
            {
                heatingTime = value;
                // Every assignment raises the event, even when the value equals the current one,
                // so handlers can run repeatedly for the same value.
                OnPropertyChanged("HeatingTime");
            }
        }

        private string bufferTime;
        public string BufferTime
        {
            get
            {
                return bufferTime;
            }
            set
            {
                bufferTime = value;
                OnPropertyChanged("BufferTime");
            }
        }

        private bool bufferTimeEnabled;
        /// <summary>
        /// This flag and BufferTime are independent fields; changing the flag neither clears nor
        /// alters the stored BufferTime text.
        /// </summary>
        public bool BufferTimeEnabled
        {
            get
            {
                return bufferTimeEnabled;
            }
            set
            {
                bufferTimeEnabled = value;
                OnPropertyChanged("BufferTimeEnabled");
            }
        }

        private bool pulseCountHighTimeEnabled;
        /// <summary>
        /// Like the other "Enabled" flags paired with a text value, this setter does not touch
        /// PulseCountHighTime, so a value typed while enabled stays stored after the flag is
        /// cleared.
        /// </summary>
        public bool PulseCountHighTimeEnabled
        {
            get
            {
                return pulseCountHighTimeEnabled;
            }
            set
            {
                pulseCountHighTimeEnabled = value;
                OnPropertyChanged("PulseCountHighTimeEnabled");
            }
        }

        private string pulseCountHighTime;
        public string PulseCountHighTime
        {
            get
            {
                return pulseCountHighTime;
            }
            set
            {
                pulseCountHighTime = value;
                OnPropertyChanged("PulseCountHighTime");
            }
        }

        private bool pulseCountLowTimeEnabled;
        /// <summary>
        /// Paired with PulseCountLowTime in the same way: the flag and the text are set and
        /// notified separately.
        /// </summary>
        public bool PulseCountLowTimeEnabled
        {
            get
            {
                return pulseCountLowTimeEnabled;
            }
            set
            {
                pulseCountLowTimeEnabled = value;
                OnPropertyChanged("PulseCountLowTimeEnabled");
            }
        }

        private string pulseCountLowTime;
        public string PulseCountLowTime
        {
            get
            {
                return pulseCountLowTime;
            }
            set
            {
                pulseCountLowTime = value;
                OnPropertyChanged("PulseCountLowTime");
            }
        }

        /// <summary>
        /// The version and type strings are plain holders with the same notify-on-set pattern;
        /// nothing here ties them to one another or to the port number.
        /// </summary>
        private string controllerVersion;
        public string ControllerVersion
        {
            get
            {
                return controllerVersion;
            }
            set
            {
                controllerVersion = value;
                OnPropertyChanged("ControllerVersion");
            }
        }

        private bool showDisplayVersion;
        public bool ShowDisplayVersion
        {
            get
            {
                return showDisplayVersion;
            }
            set
            {
                showDisplayVersion = value;
                OnPropertyChanged("ShowDisplayVersion");
            }
        }

        private string displayVersion;
        public string DisplayVersion
        {
            get
            {
                return displayVersion;
            }
            set
            {
                displayVersion = value;
                OnPropertyChanged("DisplayVersion");
            }
        }

        private string controllerType;
        public string ControllerType
        {
            get
            {
                return controllerType;
            }
            set
            {
                controllerType = value;
                OnPropertyChanged("ControllerType");
            }
        }

        private string portNumber;
        public string PortNumber
        {
            get
            {
                return portNumber;
            }
            set
            {
                portNumber = value;
                OnPropertyChanged("PortNumber");
            }
        }

        private string applicationVersion;
        public string ApplicationVersion
        {
            get
            {
                return applicationVersion;
            }
            set
            {
                applicationVersion = value;
                OnPropertyChanged("ApplicationVersion");
            }
        }

        private string interfaceVersion;
        public string InterfaceVersion
        {
            get
            {
                return interfaceVersion;
            }
            set
            {
                interfaceVersion = value;
                OnPropertyChanged("InterfaceVersion");
            }
        }

        private string pulseCountHigh;
        public string PulseCountHigh
        {
            get
            {
                return pulseCountHigh;
            }
            set
            {
                pulseCountHigh = value;
                OnPropertyChanged("PulseCountHigh");
            }
        }

        private string pulseLength;
        public string PulseLength
        {
            get
            {
                return pulseLength;
            }
            set
            {
                pulseLength = value;
                OnPropertyChanged("PulseLength");
            }
        }

        private bool pulseCountLow1Enabled;
        /// <summary>
        /// PulseCountLow1 and PulseCountLow2 each have their own flag, and no setter links the two
        /// flags to each other.
        /// </summary>
        public bool PulseCountLow1Enabled
        {
            get
            {
                return pulseCountLow1Enabled;
            }

            set
            {
                pulseCountLow1Enabled = value;
                OnPropertyChanged("PulseCountLow1Enabled");
            }
        }

        private string pulseCountLow1;
        public string PulseCountLow1
        {
            get
            {
                return pulseCountLow1;
            }
            set
            {
                pulseCountLow1 = value;
                OnPropertyChanged("PulseCountLow1");
            }
        }

        private bool pulseCountLow2Enabled;
        public bool PulseCountLow2Enabled
        {
            get
            {
                return pulseCountLow2Enabled;
            }
            set
            {
                pulseCountLow2Enabled = value;
                OnPropertyChanged("PulseCountLow2Enabled");
            }
        }

        private string pulseCountLow2;
        public string PulseCountLow2
        {
            get
            {
                return pulseCountLow2;
            }
            set
            {
                pulseCountLow2 = value;
                OnPropertyChanged("PulseCountLow2");
            }
        }

        private bool usePulseHighTime;
        /// <summary>
        /// UsePulseHighTime and PulseHighTimeEnabled are separate flags; neither setter reads or
        /// changes the other, so they can disagree.
        /// </summary>
        public bool UsePulseHighTime
        {
            get
            {
                return usePulseHighTime;
            }
            set
            {
                usePulseHighTime = value;
                OnPropertyChanged("UsePulseHighTime");
            }
        }

        private string pulseHighTime;
        public string PulseHighTime
        {
            get
            {
                return pulseHighTime;
            }
            set
            {
                pulseHighTime = value;
                OnPropertyChanged("PulseHighTime");
            }
        }

        private bool pulseHighTimeEnabled;
        public bool PulseHighTimeEnabled
        {
            get
            {
                return pulseHighTimeEnabled;
            }
            set
            {
                pulseHighTimeEnabled = value;
                OnPropertyChanged("PulseHighTimeEnabled");
            }
        }

        private bool pulseLengthEnabled;
        public bool PulseLengthEnabled
        {
            get
            {
                return pulseLengthEnabled;
            }
            set
            {
                pulseLengthEnabled = value;
                OnPropertyChanged("PulseLengthEnabled");
            }
        }

        private bool useExtendedCalendarEnabled;
        public bool UseExtendedCalendarEnabled
        {
            get
            {
                return useExtendedCalendarEnabled;
            }
            set
            {
                useExtendedCalendarEnabled = value;
                OnPropertyChanged("UseExtendedCalendarEnabled");
                // The dependent property is assigned after this property's own notification, so a
                // handler on UseExtendedCalendarEnabled still reads the old
                // CanUserInputDataIntoCalendar; setting true produces the notification for
                // UseExtendedCalendarEnabled first, then the one for CanUserInputDataIntoCalendar
                // with the value false. Going through the property rather than the field is what
                // makes that second notification fire.
                CanUserInputDataIntoCalendar = !value;
            }
        }

        /// <summary>
        /// Starting at true keeps it the opposite of useExtendedCalendarEnabled, which starts
        /// false; the property is also publicly settable, so a direct assignment can break that
        /// opposite pairing until UseExtendedCalendarEnabled is set again.
        /// </summary>
        private bool canUserInputDataIntoCalendar = true;

        public bool CanUserInputDataIntoCalendar
        {
            get
            {
                return canUserInputDataIntoCalendar;
            }
            set
            {
                canUserInputDataIntoCalendar = value;
                OnPropertyChanged("CanUserInputDataIntoCalendar");
            }
        }

        private bool canEnableExtendedPulseAndExtendedCalConfiguration;
        /// <summary>
        /// An enabling flag for the view; its setter only stores and notifies, and nothing in this
        /// class sets it from other values.
        /// </summary>
        public bool CanEnableExtendedPulseAndExtendedCalConfiguration
        {
            get
            {
                return canEnableExtendedPulseAndExtendedCalConfiguration;
            }
            set
            {
                canEnableExtendedPulseAndExtendedCalConfiguration = value;
                OnPropertyChanged("CanEnableExtendedPulseAndExtendedCalConfiguration");
            }
        }

        private bool isPulsPlanovnEnabled;
        /// <summary>
        /// Stored independently of PulseCountPlanovn and CanSetPulsPlanovnCount; turning it off
        /// does not clear the count.
        /// </summary>
        public bool IsPulsPlanovnEnabled
        {
            get
            {
                return isPulsPlanovnEnabled;
            }
            set
            {
                isPulsPlanovnEnabled = value;
                OnPropertyChanged("IsPulsPlanovnEnabled");
            }
        }

        /// <summary>
        /// An auto-property with no notification, unlike the rest: replacing the list after a view
        /// has bound to it does not refresh the view, so it needs to be assigned before binding. It
        /// starts as null.
        /// </summary>
        public List<ComboBoxDisplayItem> DisplayValgList { get; set; }

        private ComboBoxDisplayItem selectedDisplayValg;
        /// <summary>
        /// The selection is not checked against DisplayValgList, so an item that is not in the
        /// list, or null, is stored and notified as given.
        /// </summary>
        public ComboBoxDisplayItem SelectedDisplayValg
        {
            get
            {
                return selectedDisplayValg;
            }
            set
            {
                selectedDisplayValg = value;
                OnPropertyChanged("SelectedDisplayValg");
            }
        }

        private bool canEnableDisplayValgList;
        /// <summary>
        /// Only stores the view's enabled state for the display choice; it does not affect
        /// SelectedDisplayValg or the list.
        /// </summary>
        public bool CanEnableDisplayValgList
        {
            get
            {
                return canEnableDisplayValgList;
            }
            set
            {
                canEnableDisplayValgList = value;
                OnPropertyChanged("CanEnableDisplayValgList");
            }
        }

        private bool isVentilationEnabled;
        /// <summary>
        /// Nothing here enforces CanVentilationBeEnabled: this flag can be set to true even while
        /// that permission flag is false.
        /// </summary>
        public bool IsVentilationEnabled
        {
            get
            {
                return isVentilationEnabled;
            }
            set
            {
                isVentilationEnabled = value;
                OnPropertyChanged("IsVentilationEnabled");
            }
        }

        private string pulseCountPlanovn;
        /// <summary>
        /// Held as text like the other pulse counts; CanSetPulsPlanovnCount is not consulted when
        /// it is assigned.
        /// </summary>
        public string PulseCountPlanovn
        {
            get
            {
                return pulseCountPlanovn;
            }
            set
            {
                pulseCountPlanovn = value;
                OnPropertyChanged("PulseCountPlanovn");
            }
        }

        private bool canVentilationBeEnabled;
        /// <summary>
        /// A permission flag for the view only; its setter leaves IsVentilationEnabled unchanged
        /// when it turns false.
        /// </summary>
        public bool CanVentilationBeEnabled
        {
            get
            {
                return canVentilationBeEnabled;
            }
            set
            {
                canVentilationBeEnabled = value;
                OnPropertyChanged("CanVentilationBeEnabled");
            }
        }

        private bool canSetPulsPlanovnCount;
        public bool CanSetPulsPlanovnCount
        {
            get
            {
                return canSetPulsPlanovnCount;
            }
            set
            {
                canSetPulsPlanovnCount = value;
                OnPropertyChanged("CanSetPulsPlanovnCount");
            }
        }


        /// <summary>
        /// Raised once per setter call by every property above except DisplayValgList.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Virtual so a derived model can intercept or add to notifications; a subclass override
        /// that skips the base call stops all change events.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            // Copying the delegate to a local first means the null check and the invocation use
            // the same handler list, so a subscriber removed on another thread in between cannot
            // cause a null reference.
            PropertyChangedEventHandler handler = PropertyChanged;
            // With no subscribers the delegate is null and the call does nothing, so properties
            // can be set before any view has bound.
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
