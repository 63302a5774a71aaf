/*
 * Holds the main view model and passes requests to show or hide the directory lookup flyout on to
 * listeners as events. Unlike the modal store, it does not dispose the view model it replaces.
 */
using GarreNex.ViewModels;
using System;
using GarreNex.Utils;

namespace GarreNex.Store
{
    public class NavigationStore
    {
        private BaseViewModel _currentViewModel;

        public event Action CurrentViewModelChanged;
        public event Action HideDirLookupExecuted;
        public event Action<IDirLookupAlertViewModel> DirLookUpFlyoutOpenExecuted;

        public BaseViewModel CurrentViewModel
        {
            get => _currentViewModel;
            set
            {
                // Every assignment raises CurrentViewModelChanged, even when the same instance is
                // assigned again.
                _currentViewModel = value;
                OnCurrentViewModelChanged();
            }
        }

        private void OnCurrentViewModelChanged()
        {
            CurrentViewModelChanged?.Invoke();
        }

        /// <summary>
        /// Only forwards the alert view model to subscribers; nothing is shown when no one is
        /// subscribed.
        /// </summary>
        public void ShowDirLookupExecute(IDirLookupAlertViewModel dirLookupAlertViewModel)
        {
            DirLookUpFlyoutOpenExecuted?.Invoke(dirLookupAlertViewModel);
        }

        public void HideDirLookup()
        {
            HideDirLookupExecuted?.Invoke();
        }
    }
}
