/*
 * Gives view models a shared change-notification base. Properties store their values through
 * SetProperty, which skips equal values, runs an optional callback, then raises PropertyChanged.
 * Any raised change other than IsModified's own also sets IsModified to true, but only while a
 * handler is attached, so values set before a view subscribes leave it false. LoadAsync and
 * UnloadAsync are empty hooks that subclasses may override.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace QuadaFen.ViewModels
{
    public class BaseViewModel : System.ComponentModel.INotifyPropertyChanged
    {
        string title = string.Empty;
        public string Title
        {
            get { return title; }
            set { SetProperty(ref title, value); }
        }

        bool isModified;
        public bool IsModified
        {
            get { return isModified; }
            set { SetProperty(ref isModified, value); }
        }

        public virtual Task LoadAsync()
        {
            return Task.CompletedTask;
        }

        public virtual Task UnloadAsync()
        {
            return Task.CompletedTask;
        }

        bool isBusy;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        protected bool SetProperty<T>(ref T backingStore, T value,
            Action onChanged = null, [CallerMemberName] string propertyName = null)
        {
            // Returns false without raising anything when the new value equals the stored one, so
            // re-assigning a value costs no event and does not set IsModified.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        #region INotifyPropertyChanged
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        protected void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            // Reading the event into a local keeps the null check and the invoke on the same
            // delegate list.
            var changed = PropertyChanged;
            if (changed == null)
                return;

            // The name check stops recursion: setting IsModified re-enters here with "IsModified"
            // and skips this step; as a result the IsModified event (on its first change) fires
            // before the event for the property that caused it.
            if (propertyName != "IsModified")
                IsModified = true;

            changed.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
