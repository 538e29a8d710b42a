/*
 * Holds a temperature screen's state for WPF binding: five thermostat selections, each a chosen
 * ComboBoxDisplayItem beside its list of options and with its own enabled flag, plus eight
 * readings kept as text and a save command. Every setter stores its value and raises
 * PropertyChanged with the property's name; no property reads or changes another. Readings arrive
 * already formatted as strings, so any units, decimals or rounding come from the code that sets
 * them.
 */
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Mivivel.Shared.Mvvm.Models
{
    /// <summary>
    /// Thermostat groups and reading groups don't line up one to one: Grundvarme has a thermostat
    /// but no reading, while Planovne, Ude and both humidity values are readings with no
    /// thermostat.
    /// </summary>
    public class TemperatureData : INotifyPropertyChanged
    {
        /// <summary>
        /// Kept as a notifying property so a view bound before the command is assigned still gets
        /// it.
        /// </summary>
        private ICommand saveChangesCommand;
        /// <summary>
        /// For each thermostat the selection and its list are separate fields: replacing a list
        /// doesn't reset the selection, and a selection isn't checked to be one of the list's
        /// items, so callers must keep the pair consistent themselves, for example by setting the
        /// list first and then an item taken from it.
        /// </summary>
        private ComboBoxDisplayItem termostatSkib;
        private List<ComboBoxDisplayItem> termostatSkibList;
        private ComboBoxDisplayItem termostatKor;
        private List<ComboBoxDisplayItem> termostatKorList;
        private ComboBoxDisplayItem termostatOrgel;
        private List<ComboBoxDisplayItem> termostatOrgelList;
        private ComboBoxDisplayItem termostatVåbenhus;
        private List<ComboBoxDisplayItem> termostatVåbenhusList;
        private ComboBoxDisplayItem termostatGrundvarme;
        private List<ComboBoxDisplayItem> termostatGrundvarmeList;
        /// <summary>
        /// One flag per thermostat; a flag only raises PropertyChanged for its binding and doesn't
        /// clear or lock the thermostat's value here, so a disabled thermostat still holds and
        /// reports its last selection.
        /// </summary>
        private bool isSkibEnabled;
        private bool isKorEnabled;
        private bool isOrgelEnabled;
        private bool isVåbenhusEnabled;
        private bool isGrundvarmeEnabled;
        /// <summary>
        /// Readings are strings, not numbers, so this class does no arithmetic or range checks on
        /// them; null is stored as given, and any text, such as a placeholder for a missing sensor,
        /// shows as set.
        /// </summary>
        private string aktuelSkib;
        private string aktuelKor;
        private string aktuelOrgel;
        private string aktuelVåbenhus;
        private string aktuelPlanovne;
        private string aktuelUde;
        private string aktuelLuftFugtighed;
        /// <summary>
        /// Named without the Aktuel prefix but held and notified the same way as the other
        /// readings.
        /// </summary>
        private string relativFugtighedUde;

        public ICommand SaveChangesCommand
        {
            get { return saveChangesCommand; }
            set
            {
                saveChangesCommand = value;
                OnPropertyChanged("SaveChangesCommand");
            }
        }

        /// <summary>
        /// Setters raise PropertyChanged even when the value is unchanged, so writing every
        /// property again refreshes every binding without comparing old and new values first.
        /// </summary>
        public ComboBoxDisplayItem TermostatSkib
        {
            get { return termostatSkib; }
            set
            {
                termostatSkib = value;
                // The name literal must match the property's name exactly; on a mismatch the event
                // still fires but controls bound to TermostatSkib never refresh.
                OnPropertyChanged("TermostatSkib");
            }
        }

        public List<ComboBoxDisplayItem> TermostatSkibList
        {
            get { return termostatSkibList; }
            set
            {
                termostatSkibList = value;
                OnPropertyChanged("TermostatSkibList");
            }
        }

        public ComboBoxDisplayItem TermostatKor
        {
            get { return termostatKor; }
            set
            {
                termostatKor = value;
                OnPropertyChanged("TermostatKor");
            }
        }

        public List<ComboBoxDisplayItem> TermostatKorList
        {
            get { return termostatKorList; }
            set
            {
                termostatKorList = value;
                OnPropertyChanged("TermostatKorList");
            }
        }

        public ComboBoxDisplayItem TermostatOrgel
        {
            get { return termostatOrgel; }
            set
            {
                termostatOrgel = value;
                OnPropertyChanged("TermostatOrgel");
            }
        }

        public List<ComboBoxDisplayItem> TermostatOrgelList
        {
            get { return termostatOrgelList; }
            set
            {
                termostatOrgelList = value;
                OnPropertyChanged("TermostatOrgelList");
            }
        }

        public ComboBoxDisplayItem TermostatVåbenhus
        {
            get { return termostatVåbenhus; }
            set
            {
                termostatVåbenhus = value;
                OnPropertyChanged("TermostatVåbenhus");
            }
        }

        public List<ComboBoxDisplayItem> TermostatVåbenhusList
        {
            get { return termostatVåbenhusList; }
            set
            {
                termostatVåbenhusList = value;
                OnPropertyChanged("TermostatVåbenhusList");
            }
        }

        public ComboBoxDisplayItem TermostatGrundvarme
        {
            get { return termostatGrundvarme; }
            set
            {
                termostatGrundvarme = value;
                OnPropertyChanged("TermostatGrundvarme");
            }
        }

        public List<ComboBoxDisplayItem> TermostatGrundvarmeList
        {
            get { return termostatGrundvarmeList; }
            set
            {
                termostatGrundvarmeList = value;
                OnPropertyChanged("TermostatGrundvarmeList");
            }
        }

        public bool IsSkibEnabled
        {
            get { return isSkibEnabled; }
            set
            {
                isSkibEnabled = value;
                OnPropertyChanged("IsSkibEnabled");
            }
        }

        public bool IsKorEnabled
        {
            get { return isKorEnabled; }
            set
            {
                isKorEnabled = value;
                OnPropertyChanged("IsKorEnabled");
            }
        }

        public bool IsOrgelEnabled
        {
            get { return isOrgelEnabled; }
            set
            {
                isOrgelEnabled = value;
                OnPropertyChanged("IsOrgelEnabled");
            }
        }

        public bool IsVåbenhusEnabled
        {
            get { return isVåbenhusEnabled; }
            set
            {
                isVåbenhusEnabled = value;
                OnPropertyChanged("IsVåbenhusEnabled");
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

        public string AktuelSkib
        {
            get { return aktuelSkib; }
            set
            {
                aktuelSkib = value;
                OnPropertyChanged("AktuelSkib");
            }
        }

        public string AktuelKor
        {
            get { return aktuelKor; }
            set
            {
                aktuelKor = value;
                OnPropertyChanged("AktuelKor");
            }
        }

        public string AktuelOrgel
        {
            get { return aktuelOrgel; }
            set
            {
                aktuelOrgel = value;
                OnPropertyChanged("AktuelOrgel");
            }
        }

        public string AktuelVåbenhus
        {
            get { return aktuelVåbenhus; }
            set
            {
                aktuelVåbenhus = value;
                OnPropertyChanged("AktuelVåbenhus");
            }
        }

        public string AktuelPlanovne
        {
            get { return aktuelPlanovne; }
            set
            {
                aktuelPlanovne = value;
                OnPropertyChanged("AktuelPlanovne");
            }
        }

        public string AktuelUde
        {
            get { return aktuelUde; }
            set
            {
                aktuelUde = value;
                OnPropertyChanged("AktuelUde");
            }
        }

        public string AktuelLuftFugtighed
        {
            get { return aktuelLuftFugtighed; }
            set
            {
                aktuelLuftFugtighed = value;
                OnPropertyChanged("AktuelLuftFugtighed");
            }
        }

        public string RelativFugtighedUde
        {
            get { return relativFugtighedUde; }
            set
            {
                relativFugtighedUde = value;
                OnPropertyChanged("RelativFugtighedUde");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises the event only when a handler is attached; with no view bound, setters just store
        /// values. A subclass that overrides this must call the base to keep bindings updated.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
