/*
 * Opens a modal by creating a new view model through the injected factory on every Navigate call
 * and assigning it to the ModalNavigationStore passed in directly; the parameterised overload
 * throws NotSupportedException.
 */
using GarreNex.ViewModels;
using System;
using GarreNex.Store;

namespace GarreNex.Services
{
    public class ModalNavigationService<TViewModel> : INavigationService where TViewModel : BaseViewModel
    {
        private readonly ModalNavigationStore _navigationStore;
        private readonly Func<TViewModel> _createViewModel;

        public ModalNavigationService(ModalNavigationStore navigationStore, Func<TViewModel> createViewModel)
        {
            _navigationStore = navigationStore;
            _createViewModel = createViewModel;
        }

        public void Navigate()
        {
            _navigationStore.CurrentModalViewModel = _createViewModel();
        }

        public void Navigate(object[] parameter)
        {
            throw new NotSupportedException();
        }
    }
}
