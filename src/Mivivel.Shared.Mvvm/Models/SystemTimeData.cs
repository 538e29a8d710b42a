/*
 * Holds a time and date chosen on a screen for WPF binding: hour and minute each as a selected
 * ComboBoxDisplayItem with its list of options, a nullable date, a full date-time text and a save
 * command. Setters store their value and raise PropertyChanged with no checks and no links, so
 * changing the hour, minutes or date leaves FullDateTime as it was until someone sets it.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Input;

namespace Mivivel.Shared.Mvvm.Models
{
    public class SystemTimeData : INotifyPropertyChanged
    {
        private ICommand saveChangesCommand;
        /// <summary>
        /// The selected hour isn't checked against TimeHourList, and setting the list keeps the old
        /// selection; the same holds for the minutes.
        /// </summary>
        private ComboBoxDisplayItem timeHour;
        private List<ComboBoxDisplayItem> timeHourList;
        private ComboBoxDisplayItem timeMinutes;
        private List<ComboBoxDisplayItem> timeMinutesList;
        /// <summary>
        /// Nullable so that a view can hold no date; code that builds a time from it must handle
        /// null before using its value.
        /// </summary>
        private DateTime? date;
        private string fullDateTime;

        public ICommand SaveChangesCommand
        {
            get { return saveChangesCommand; }
            set
            {
                saveChangesCommand = value;
                OnPropertyChanged("SaveChangesCommand");
            }
        }

        public ComboBoxDisplayItem TimeHour
        {
            get { return timeHour; }
            set
            {
                timeHour = value;
                OnPropertyChanged("TimeHour");
            }
        }

        public List<ComboBoxDisplayItem> TimeHourList
        {
            get { return timeHourList; }
            set
            {
                timeHourList = value;
                OnPropertyChanged("TimeHourList");
            }
        }

        public ComboBoxDisplayItem TimeMinutes
        {
            get { return timeMinutes; }
            set
            {
                timeMinutes = value;
                OnPropertyChanged("TimeMinutes");
            }
        }

        public List<ComboBoxDisplayItem> TimeMinutesList
        {
            get { return timeMinutesList; }
            set
            {
                timeMinutesList = value;
                OnPropertyChanged("TimeMinutesList");
            }
        }

        public DateTime? Date
        {
            get { return date; }
            set
            {
                date = value;
                OnPropertyChanged("Date");
            }
        }

        public string FullDateTime
        {
            get { return fullDateTime; }
            set
            {
                fullDateTime = value;
                OnPropertyChanged("FullDateTime");
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
