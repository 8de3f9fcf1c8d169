/*
 * Bindable wizard row pairing a calendar folder with a checked flag for selection. Each setter
 * returns early on an unchanged value and otherwise stores it and raises PropertyChanged, with the
 * property's name filled in by CallerMemberName.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool _isChecked;
        private OutlookCalendarFolder _outlookCalendarFolder;

        public bool IsChecked
        {
            get => _isChecked;
            set
            {
                if (_isChecked == value)
                {
                    return;
                }

                _isChecked = value;
                OnPropertyChanged();
            }
        }

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get => _outlookCalendarFolder;
            set
            {
                // Compares by reference, so an equal but distinct folder object still counts as a
                // change and notifies.
                if (ReferenceEquals(_outlookCalendarFolder, value))
                {
                    return;
                }

                _outlookCalendarFolder = value;
                OnPropertyChanged();
            }
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starts with an empty handler so the event has a subscriber before any binding attaches.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
