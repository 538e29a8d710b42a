/*
 * Holds the state of a status screen for WPF binding: four selections, each a chosen
 * ComboBoxDisplayItem beside the list of items it may be chosen from, four enabled flags, a text
 * of the current system mode and a save command. Every setter stores its value and raises
 * PropertyChanged with the property's name, with no checks and no link between properties. Filling
 * the lists, picking the selections and acting on them when the command runs all happen outside
 * this class.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Mivivel.Shared.Mvvm.Models
{
    public class StatusData : INotifyPropertyChanged
    {
        /// <summary>
        /// Exposed as a notifying property rather than fixed at construction, so a view bound to it
        /// picks up a command assigned after the binding was made.
        /// </summary>
        private ICommand saveChangesCommand;
        /// <summary>
        /// Each status value is held twice: the selected item and its list of options. Setting a
        /// list leaves the selection as it was, and setting a selection doesn't check that it is
        /// one of the list's items, so the two stay consistent only if the caller keeps them so,
        /// for example by setting the list first and then an item taken from it.
        /// </summary>
        private ComboBoxDisplayItem statusAnlæg;
        private List<ComboBoxDisplayItem> statusAnlægList;
        private ComboBoxDisplayItem statusOrgelvarme;
        private List<ComboBoxDisplayItem> statusOrgelvarmeList;
        private ComboBoxDisplayItem statusGrundvarme;
        private List<ComboBoxDisplayItem> statusGrundvarmeList;
        private ComboBoxDisplayItem statusUdluftning;
        private List<ComboBoxDisplayItem> statusUdluftningList;
        /// <summary>
        /// These flags are independent of the selections: setting one to false doesn't clear or
        /// change any status value, it only raises PropertyChanged for whatever binds to it.
        /// </summary>
        private bool isAnlægEnabled;
        private bool isOrgelvarmeEnabled;
        private bool isGrundvarmeEnabled;
        private bool isVentilationEnabled;
        /// <summary>
        /// Free text, unlike the four status values, so it has no list of options and is shown
        /// exactly as set.
        /// </summary>
        private string currentSystemMode;

        public ICommand SaveChangesCommand
        {
            get { return saveChangesCommand; }
            set
            {
                saveChangesCommand = value;
                OnPropertyChanged("SaveChangesCommand");
            }
        }

        public ComboBoxDisplayItem StatusAnlæg
        {
            get { return statusAnlæg; }
            set
            {
                statusAnlæg = value;
                OnPropertyChanged("StatusAnlæg");
            }
        }

        public List<ComboBoxDisplayItem> StatusAnlægList
        {
            get { return statusAnlægList; }
            set
            {
                statusAnlægList = value;
                OnPropertyChanged("StatusAnlægList");
            }
        }

        public ComboBoxDisplayItem StatusOrgelvarme
        {
            get { return statusOrgelvarme; }
            set
            {
                statusOrgelvarme = value;
                OnPropertyChanged("StatusOrgelvarme");
            }
        }

        public List<ComboBoxDisplayItem> StatusOrgelvarmeList
        {
            get { return statusOrgelvarmeList; }
            set
            {
                statusOrgelvarmeList = value;
                OnPropertyChanged("StatusOrgelvarmeList");
            }
        }

        public ComboBoxDisplayItem StatusGrundvarme
        {
            get { return statusGrundvarme; }
            set
            {
                statusGrundvarme = value;
                OnPropertyChanged("StatusGrundvarme");
            }
        }

        public List<ComboBoxDisplayItem> StatusGrundvarmeList
        {
            get { return statusGrundvarmeList; }
            set
            {
                statusGrundvarmeList = value;
                OnPropertyChanged("StatusGrundvarmeList");
            }
        }

        public ComboBoxDisplayItem StatusUdluftning
        {
            get { return statusUdluftning; }
            set
            {
                statusUdluftning = value;
                OnPropertyChanged("StatusUdluftning");
            }
        }

        public List<ComboBoxDisplayItem> StatusUdluftningList
        {
            get { return statusUdluftningList; }
            set
            {
                statusUdluftningList = value;
                OnPropertyChanged("StatusUdluftningList");
            }
        }

        public bool IsAnlægEnabled
        {
            get { return isAnlægEnabled; }
            set
            {
                isAnlægEnabled = value;
                OnPropertyChanged("IsAnlægEnabled");
            }
        }

        public bool IsOrgelvarmeEnabled
        {
            get { return isOrgelvarmeEnabled; }
            set
            {
                isOrgelvarmeEnabled = value;
                OnPropertyChanged("IsOrgelvarmeEnabled");
            }
        }

        public bool IsGrundvarmeEnabled
        {
            get { return isGrundvarmeEnabled; }
            set
            {
                isGrundvarmeEnabled = value;
                OnPropertyChanged("IsGrundvarmeEnabled");
            }
        }

        public bool IsVentilationEnabled
        {
            get { return isVentilationEnabled; }
            set
            {
                isVentilationEnabled = value;
                OnPropertyChanged("IsVentilationEnabled");
            }
        }

        public string CurrentSystemMode
        {
            get { return currentSystemMode; }
            set
            {
                currentSystemMode = value;
                OnPropertyChanged("CurrentSystemMode");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached, so an object with no bound view just
        /// stores values; a subclass overriding it must call the base to keep bindings updated.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
