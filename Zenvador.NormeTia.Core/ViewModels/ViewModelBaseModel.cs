/*
 * Base for view models whose properties store through SetProperty. SetProperty raises
 * PropertyChanged only when a value really changes, so a binding that writes back the same value
 * starts no loop.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace Zenvador.NormeTia.Core.ViewModels
{
    public class ViewModelBaseModel : INotifyPropertyChanged
    {
        bool isBusy = false;
        public bool IsBusy
        {
            get { return isBusy; }
            set { SetProperty(ref isBusy, value); }
        }

        /// <summary>
        /// Stores the value and raises PropertyChanged, unless the value is unchanged, in which
        /// case nothing happens and false is returned.
        /// </summary>
        protected bool SetProperty<T>(ref T backingStore, T value, [CallerMemberName] string propertyName = "", Action onChanged = null)
        {
            // Uses T's default comparer, so a reference type without its own Equals counts a new
            // object with equal contents as a change.
            if (EqualityComparer<T>.Default.Equals(backingStore, value))
                return false;

            backingStore = value;
            // Runs before PropertyChanged, so handlers see whatever it updates.
            onChanged?.Invoke();
            OnPropertyChanged(propertyName);
            return true;
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = "")
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}
