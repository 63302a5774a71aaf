/*
 * Holds the one modal view model that may be open. Replacing it disposes the previous one and
 * notifies listeners, so Close both disposes the current modal and makes IsOpen false.
 */
using GarreNex.ViewModels;
using System;

namespace GarreNex.Store
{
    public class ModalNavigationStore
    {
        private BaseViewModel _currentModalViewModel;

        public event Action CurrentModalViewModelChanged;

        public BaseViewModel CurrentModalViewModel
        {
            get => _currentModalViewModel;
            set
            {
                // The outgoing modal is disposed before the reference is replaced, so nothing
                // keeps using a released modal through this store.
                _currentModalViewModel?.Dispose();
                _currentModalViewModel = value;
                OnCurrentViewModelChanged();
            }
        }
        public bool IsOpen => _currentModalViewModel != null;

        public void Close()
        {
            CurrentModalViewModel = null;
        }

        private void OnCurrentViewModelChanged()
        {
            CurrentModalViewModelChanged?.Invoke();
        }
    }
}
