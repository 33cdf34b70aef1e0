/*
 * Base for observable models: derived setters call SetProperty, which stores a value and raises
 * PropertyChanged only when it differs, and returns whether it changed so setters can chain
 * further updates.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace ZalveRex.MVVM
{
    public abstract class BindableBase : INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] string propertyName = null)
        {
            // Object.Equals treats two nulls as equal and compares strings by value, so
            // reassigning an equal value raises nothing.
            if (Object.Equals(storage, value))
                return false;

            storage = value;
            this.OnPropertyChanged(propertyName);
            return true;
        }

        protected void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Copying the handler first keeps a subscriber that leaves between the check and the
            // call from causing a null call.
            var eventHandler = this.PropertyChanged;
            if (eventHandler != null)
            {
                eventHandler(this, new PropertyChangedEventArgs(propertyName));
            }
        }
    }
}
