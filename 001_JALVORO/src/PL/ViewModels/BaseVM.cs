/*
 * Serves as a view-model base on ObservableObject that holds a Parent link to the main view model
 * and has an empty, overridable dispose hook.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System;

namespace RENTERIX.PL.ViewModels
{
    public class BaseVM : ObservableObject, IDisposable
    {
        MainVM _parent;
        public MainVM Parent
        {
            get => _parent;
            set
            {
                SetProperty(ref _parent, value);
                // This raises PropertyChanged on every set, even when the value is unchanged.
                OnPropertyChanged(nameof(Parent));
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing) { }
    }
}
