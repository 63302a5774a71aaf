/*
 * Opens a page inside the shared layout. Each Navigate call builds fresh content and header view
 * models through the injected factories, wraps them in a LayoutViewModel named after the layout,
 * makes it the current view and pushes it onto the history stack that BackNavigationService later
 * pops. Only the parameterless overload is supported.
 */
using GarreNex.ViewModels;
using System;
using GarreNex.Store;
using Microsoft.Extensions.DependencyInjection;
using GarreNex.Utils;

namespace GarreNex.Services
{
    public class LayoutNavigationService<TViewModel> : INavigationService where TViewModel : BaseViewModel
    {
        private readonly Func<TViewModel> _createViewModel;
        public readonly Func<HeaderViewModel> _createHeaderViewModel;
        private readonly IServiceProvider _serviceProvider;

        private string _nameLayout;

        public LayoutNavigationService(IServiceProvider serviceProvider, Func<TViewModel> createViewModel, Func<HeaderViewModel> createHeaderViewModel, string NameLayout)
        {
            _serviceProvider = serviceProvider;
            _createViewModel = createViewModel;
            _createHeaderViewModel = createHeaderViewModel;
            _nameLayout = NameLayout;
        }

        public void Navigate()
        {
            NavigationStore navigationStore = _serviceProvider.GetRequiredService<NavigationStore>();
            HistoryStackStore<BaseViewModel> historyStore = _serviceProvider.GetRequiredService<HistoryStackStore<BaseViewModel>>();

            LayoutViewModel newView = new LayoutViewModel(_serviceProvider, _createViewModel(), _createHeaderViewModel());
            newView.Name = _nameLayout;

            // The view is shown before it is pushed, so a failed push throws while the new view is
            // already current.
            navigationStore.CurrentViewModel = newView;

            if (!historyStore.TryPush(navigationStore.CurrentViewModel))
            {
                throw new GarreNexException($"Could not push {navigationStore.CurrentViewModel.Name} to history stack");
            }

            LoggingManager.log.Info("------------item in stack after Non param navi-----------");
            foreach (BaseViewModel item in historyStore.Items)
            {
                LoggingManager.log.Info($"item in stack: {item.Name}");
            }
        }

        public void Navigate(object[] parameter)
        {
            throw new NotSupportedException();
        }
    }
}
