/*
 * Holds four password strings and the save command for a password form. Every setter raises
 * PropertyChanged with its property's name, even when the value is unchanged, so bound views
 * refresh. MivivelClientMvvmViewModel assigns SaveChangesCommand, and that command raises
 * OnGemÆndringerPasswordClicked.
 */
using System.ComponentModel;
using System.Windows.Input;

namespace Mivivel.Shared.Mvvm.Models
{
    public class PasswordData : INotifyPropertyChanged
    {
        private ICommand saveChangesCommand;
        private string passwordSysAdmin;
        private string passwordAdmin;
        private string passwordOrganist;
        private string passwordGæst;

        public ICommand SaveChangesCommand
        {
            get { return saveChangesCommand; }
            set
            {
                saveChangesCommand = value;
                OnPropertyChanged("SaveChangesCommand");
            }
        }

        public string PasswordSysAdmin {
            get { return passwordSysAdmin; }
            set {
                passwordSysAdmin = value;
                OnPropertyChanged("PasswordSysAdmin");
            }
        }

        public string PasswordAdmin {
            get { return passwordAdmin; }
            set {
                passwordAdmin = value;
                OnPropertyChanged("PasswordAdmin");
            }
        }

        public string PasswordOrganist {
            get { return passwordOrganist; }
            set {
                passwordOrganist = value;
                OnPropertyChanged("PasswordOrganist");
            }
        }

        public string PasswordGæst {
            get { return passwordGæst; }
            set {
                passwordGæst = value;
                OnPropertyChanged("PasswordGæst");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Raises nothing when there are no subscribers. The names passed in are literal strings,
        /// so each must match its property's name exactly, or bindings to that property will not
        /// update.
        /// </summary>
        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
