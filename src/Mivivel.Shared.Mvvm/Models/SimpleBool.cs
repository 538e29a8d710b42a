/*
 * Wraps one boolean flag and raises PropertyChanged each time it is set, so a bound view can
 * follow it.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Mivivel.Shared.Mvvm.Models
{
    public class SimpleBool : INotifyPropertyChanged
    {
        private bool isEnabled;
        public bool IsEnabled
        {
            get { return isEnabled; }
            // The notification is raised even when the new value equals the old one.
            set { isEnabled = value; OnPropertyChanged(); }
        }



        public event PropertyChangedEventHandler PropertyChanged;
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            var handler = PropertyChanged;
            if (handler != null)
            {
                handler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
