/*
 * Subscribes to PropertyChanged on each element it holds and re-raises an element's change as a
 * CollectionChanged event of its own, so one listener sees both membership changes and edits
 * inside elements. Subscriptions follow OldItems and NewItems of each change.
 */
using System.Collections.Specialized;
using System.Collections;
using System.Collections.ObjectModel;
using System.ComponentModel;

namespace Braveren.NGStudio.EditorComponents.Import.Controls
{
    public class ObservableCollectionEx<T> : ObservableCollection<T> where T : INotifyPropertyChanged
    {
        public string Name;

        public ObservableCollectionEx() { }

        public ObservableCollectionEx(string name)
        {
            Name = name;
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Old items are unsubscribed before new ones are subscribed, so a Move that lists one
            // element on both sides keeps exactly one handler; an element added twice holds two
            // subscriptions.
            Unsubscribe(e.OldItems);
            Subscribe(e.NewItems);
            base.OnCollectionChanged(e);
        }

        protected override void ClearItems()
        {
            // Elements are unsubscribed here while they are still present, because the Reset
            // raised by clearing carries no OldItems.
            Unsubscribe(this);
            base.ClearItems();
        }

        private void Element_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            ContainedElementChanged((T)sender, e);
        }

        private void Subscribe(IList iList)
        {
            if (iList != null)
            {
                foreach (T element in iList)
                    element.PropertyChanged += Element_PropertyChanged;
            }
        }

        private void Unsubscribe(IList iList)
        {
            if (iList != null)
            {
                foreach (T element in iList)
                    element.PropertyChanged -= Element_PropertyChanged;
            }
        }

        private void ContainedElementChanged(T element, PropertyChangedEventArgs e)
        {
            // An element edit is reported as a Reset that carries the changed element and the
            // property name, and it passes through the override above before reaching listeners.
            ObservableCollectionExChangedEventArgs<T> arg = 
                new ObservableCollectionExChangedEventArgs<T>(NotifyCollectionChangedAction.Reset);
            arg.Item = element;
            arg.PropertyName = e.PropertyName;
            OnCollectionChanged(arg);
        }
    }
}
