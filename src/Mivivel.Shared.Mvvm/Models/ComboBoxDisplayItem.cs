/*
 * Pairs an integer value with the text a combo box shows, and raises PropertyChanged with the
 * property's name on every set, even when the value is unchanged.
 */
using System.ComponentModel;

namespace Mivivel.Shared.Mvvm.Models
{
    public class ComboBoxDisplayItem : INotifyPropertyChanged
    {
        private int itemValue;
        private string itemDisplayText;

        public int ItemValue {
            get { return itemValue; }
            set {
                itemValue = value;
                OnPropertyChanged("ItemValue");
            }
        }
        public string ItemDisplayText {
            get { return itemDisplayText; }
            set {
                itemDisplayText = value;
                OnPropertyChanged("ItemDisplayText");
            }
        }

        /// <summary>
        /// Lists that fall back to ToString show the display text, and this returns null until
        /// ItemDisplayText is set.
        /// </summary>
        public override string ToString()
        {
            return ItemDisplayText;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
