/*
 * Common base for view models, combining ObservableObject change notification, a Parent link to
 * the main view model and the standard dispose pattern.
 */
using System;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;

using RENTERIX.PL.Views;

namespace RENTERIX.PL.ViewModels
{
    public class BaseVM : ObservableObject, IDisposable
    {
        public MainVM Parent
        {
            get { return _parent; }
            set
            {
                SetProperty(ref _parent, value);
                OnPropertyChanged("Parent");
            }
        }
        private MainVM _parent;
        public BaseVM()
        {

        }

        #region IDisposable

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Derived view models override this to release their managed state; the base version
        /// releases nothing.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // Free the state of managed objects here.
            }
        }

        #endregion
    }
}
