using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace GarmeRia.UI.Common.ViewModels
{
    /// <summary>
    /// Base of bindable models: SetProperty stores a changed value and tells the watchers.
    /// </summary>
    public class NotifyBase : INotifyPropertyChanged
    {
        /// <summary>
        /// Raised after a property changed.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Stores the value and notifies when it differs from the field; false when it was equal.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value))
                return false;
            field = value;
            NotifyWatchers(propertyName);
            return true;
        }

        /// <summary>
        /// Tells the watchers that the property changed.
        /// </summary>
        public void NotifyWatchers(string propertyName)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
            OnPropertyHasChanged(propertyName);
        }

        /// <summary>
        /// Called after each change notification; derived models react to their own changes here.
        /// </summary>
        public virtual void OnPropertyHasChanged(string propertyName)
        {
        }
    }
}
