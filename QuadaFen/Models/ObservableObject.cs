/*
 * Base for models that notify bound views of property changes through SetProperty.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace QuadaFen.Models
{
    public class ObservableObject : INotifyPropertyChanged
    {
        /// <summary>
        /// If EqualityComparer&lt;T&gt;.Default finds the values equal, it returns false and
        /// changes nothing; for example, setting IsChecked true when it is already true. Otherwise
        /// it assigns, runs onChanged, then raises the event, so listeners see whatever onChanged
        /// changed.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, Action onChanged = null,
            [CallerMemberName]string propertyName = "")
        {
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // The null-conditional call makes this a no-op when nothing is subscribed.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        #endregion
    }
}
