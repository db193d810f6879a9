/*
 * Holds a list of time-of-day strings and one DateTime for a settings view, raising
 * PropertyChanged when either changes. AddData checks the format of an entry, then rebuilds the
 * list in time order as a new collection, while RemoveData deletes an entry in place.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Globalization;
using System.Linq;

namespace ObriRel.Back.Kiosk.GeneralSettings
{
    public class GeneralSettingsViewModel : INotifyPropertyChanged
    {
        private ObservableCollection<string> _data = new ObservableCollection<string>();
        private DateTime _time;

        public event PropertyChangedEventHandler PropertyChanged;

        public ObservableCollection<string> Data
        {
            get => _data;
            set
            {
                _data = value;
                OnPropertyChanged("Data");
            }
        }
        public DateTime Time
        {
            get => _time;
            set
            {
                // Unlike Data, Time raises the event only when the value actually differs.
                if (_time != value)
                {
                    _time = value;
                    OnPropertyChanged("Time");
                }
            }
        }
        public void AddData(string newData)
        {
            DateTime.ParseExact(newData, "HH:mm", CultureInfo.InvariantCulture);
            // The entry first goes onto the current collection, so its own CollectionChanged fires
            // before sorting.
            _data.Add(newData);
            // Each entry must parse as "HH:mm" under the invariant culture, or ParseExact throws
            // FormatException before the item is added. Sorting is by time of day, so
            // "09:05" precedes "10:00" and duplicates are kept.
            List<string> sortedList = _data.OrderBy(x => DateTime.ParseExact(x, "HH:mm", CultureInfo.InvariantCulture)).ToList();
            // Swapping in a new instance means anything holding the old collection must re-read
            // Data after the notification.
            _data = new ObservableCollection<string>(sortedList);
            OnPropertyChanged("Data");
        }

        public void RemoveData(int index)
        {
            // An index outside 0..Count-1 is ignored and raises no event.
            if (index >= 0 && index < _data.Count)
            {
                _data.RemoveAt(index);
                OnPropertyChanged("Data");
            }
        }

        protected void OnPropertyChanged(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }

}
