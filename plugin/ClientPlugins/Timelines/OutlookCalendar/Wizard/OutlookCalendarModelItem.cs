/*
 * Bindable wizard row pairing an Outlook calendar folder with a checked flag, raising change
 * notifications for the UI.
 */
using System.ComponentModel;

namespace ClientPlugins.Timelines.OutlookCalendar.Wizard
{
    public class OutlookCalendarModelItem : INotifyPropertyChanged
    {
        private bool isChecked;

        public bool IsChecked
        {
            get { return isChecked; }
            set
            {
                // The event fires only on a real change, so setting the same value again never
                // notifies bindings.
                if (isChecked != value)
                {
                    isChecked = value;
                    OnPropertyChanged("IsChecked");
                }
            }
        }

        private OutlookCalendarFolder folder;

        public OutlookCalendarFolder OutlookCalendarFolder
        {
            get { return folder; }
            set
            {
                if (folder != value)
                {
                    folder = value;
                    OnPropertyChanged("OutlookCalendarFolder");
                }
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Starting with an empty delegate keeps PropertyChanged non-null, which lets
        /// OnPropertyChanged invoke it without a null check.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged = delegate { };
    }
}
