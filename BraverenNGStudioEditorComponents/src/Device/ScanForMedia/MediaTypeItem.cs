/*
 * Holds a media type name and a validity flag, and tells bound listeners through PropertyChanged
 * only when the flag changes; the name is a plain stored value that raises no notification.
 */
using System;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Import.Device.ScanForMedia
{
    public class MediaTypeItem: INotifyPropertyChanged
    {
        private string _type = null;
        private bool _isValid = false;

        /// <summary>
        /// MediaType
        /// </summary>
        public string Type
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// IsValid
        /// </summary>
        public bool IsValid
        {
            get { return _isValid; }
            set
            {
                // The event fires only on a real change, so setting the same value again notifies
                // no one.
                if (_isValid != value)
                {
                    _isValid = value;
                    NotifyPropertyChanged("IsValid");
                }
            }
        }

        /// <param name="type">type</param>
        /// <param name="isValid">isValid</param>
        public MediaTypeItem(string type, bool isValid)
        {
            // Nothing can have subscribed yet, so setting IsValid here raises no PropertyChanged.
            this.Type = type;
            this.IsValid = isValid;            
        }

        // Implementation of the INotifyPropertyChanged interface
        public event PropertyChangedEventHandler PropertyChanged;
        private void NotifyPropertyChanged(string info)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(info));
            }
        }
    }
}
