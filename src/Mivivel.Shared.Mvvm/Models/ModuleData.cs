/*
 * Holds descriptive text about a controller, a display, a sensor and a client so that WPF bindings
 * can show it. Each public property reads and writes one private string field, and every setter
 * raises PropertyChanged with the property's own name, which is how a bound view learns to
 * refresh. The class does no parsing or checks: callers format version, revision and port values
 * into strings before they set them, and any string, null included, is stored as given.
 */
using System.ComponentModel;

namespace Mivivel.Shared.Mvvm.Models
{
    /// <summary>
    /// A setter raises PropertyChanged even when the new value equals the old one, so writing all
    /// properties again refreshes every bound control without comparing values first.
    /// </summary>
    public class ModuleData : INotifyPropertyChanged
    {
        /// <summary>
        /// Each backing field is written only by its property's setter; a write that went straight
        /// to a field from inside the class would not raise PropertyChanged, and bound controls
        /// would keep the old text.
        /// </summary>
        private string controllerType;
        private string controllerVersionRevision;
        private string controllerServices;
        private string controllerBase;
        private string controllerProtocolControllerDisplay;
        private string controllerProtocolControllerXport;
        private string displayType;
        private string displayVersionRevision;
        private string displayServices;
        private string displayProtocolControllerDisplay;
        private string sensorType;
        private string sensorVersionRevision;
        private string sensorServices;
        private string clientVersion;
        private string clientPort;

        public string ControllerType
        {
            get { return controllerType; }
            set
            {
                controllerType = value;
                // The literal must match the property name exactly; after a misspelling or a
                // rename the event names a property that doesn't exist, and controls bound to
                // ControllerType then stay unchanged.
                OnPropertyChanged("ControllerType");
            }
        }

        public string ControllerVersionRevision
        {
            get { return controllerVersionRevision; }
            set
            {
                controllerVersionRevision = value;
                OnPropertyChanged("ControllerVersionRevision");
            }
        }

        public string ControllerServices
        {
            get { return controllerServices; }
            set
            {
                controllerServices = value;
                OnPropertyChanged("ControllerServices");
            }
        }

        public string ControllerBase
        {
            get { return controllerBase; }
            set
            {
                controllerBase = value;
                OnPropertyChanged("ControllerBase");
            }
        }

        public string ControllerProtocolControllerDisplay
        {
            get { return controllerProtocolControllerDisplay; }
            set
            {
                controllerProtocolControllerDisplay = value;
                OnPropertyChanged("ControllerProtocolControllerDisplay");
            }
        }

        public string ControllerProtocolControllerXport
        {
            get { return controllerProtocolControllerXport; }
            set
            {
                controllerProtocolControllerXport = value;
                OnPropertyChanged("ControllerProtocolControllerXport");
            }
        }

        public string DisplayType
        {
            get { return displayType; }
            set
            {
                displayType = value;
                OnPropertyChanged("DisplayType");
            }
        }

        public string DisplayVersionRevision
        {
            get { return displayVersionRevision; }
            set
            {
                displayVersionRevision = value;
                OnPropertyChanged("DisplayVersionRevision");
            }
        }

        public string DisplayServices
        {
            get { return displayServices; }
            set
            {
                displayServices = value;
                OnPropertyChanged("DisplayServices");
            }
        }

        public string DisplayProtocolControllerDisplay
        {
            get { return displayProtocolControllerDisplay; }
            set
            {
                displayProtocolControllerDisplay = value;
                OnPropertyChanged("DisplayProtocolControllerDisplay");
            }
        }

        public string SensorType
        {
            get { return sensorType; }
            set
            {
                sensorType = value;
                OnPropertyChanged("SensorType");
            }
        }

        public string SensorVersionRevision
        {
            get { return sensorVersionRevision; }
            set
            {
                sensorVersionRevision = value;
                OnPropertyChanged("SensorVersionRevision");
            }
        }

        public string SensorServices
        {
            get { return sensorServices; }
            set
            {
                sensorServices = value;
                OnPropertyChanged("SensorServices");
            }
        }

        public string ClientVersion
        {
            get { return clientVersion; }
            set
            {
                clientVersion = value;
                OnPropertyChanged("ClientVersion");
            }
        }

        public string ClientPort
        {
            get { return clientPort; }
            set
            {
                // The port is kept as text, not a number, so nothing here checks that it parses or
                // lies in 0 to 65535.
                clientPort = value;
                OnPropertyChanged("ClientPort");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises PropertyChanged only when at least one handler is attached; with none, a setter
        /// just stores its value. Being protected virtual, a subclass can override it to act on
        /// each change, and must call the base to keep notifications going.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
