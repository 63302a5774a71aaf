/*
 * Returns the shell to an earlier page. It reads a view model out of the shared history stack,
 * makes it the current view in NavigationStore, then pops and disposes the entries above it. Both
 * stores are resolved from the service provider on every call, and the stack must hold more than
 * backLevel entries.
 */
using GarreNex.ViewModels;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GarreNex.Services
{
    public class BackNavigationService : INavigationService
    {
        private int _backLevel;
        private IServiceProvider _serviceProvider;

        public BackNavigationService(IServiceProvider serviceProvider, int backLevel)
        {
            _backLevel = backLevel;
            _serviceProvider = serviceProvider;
        }

        public void Navigate()
        {
            HistoryStackStore<BaseViewModel> historyStore = _serviceProvider.GetRequiredService<HistoryStackStore<BaseViewModel>>();
            //get before back element
            BaseViewModel resumeViewModel = historyStore.Items[historyStore.Items.Count - _backLevel - 1];
            NavigationStore layoutStore = _serviceProvider.GetRequiredService<NavigationStore>();
            //navigate to desired page
            layoutStore.CurrentViewModel = resumeViewModel;

            // Pops exactly backLevel entries and disposes each one; if a pop fails, the exception
            // is thrown after the current view has already changed.
            for (int i = 0; i < _backLevel; i++)
            {
                if(!historyStore.TryPop(out BaseViewModel view))
                {
                    throw new GarreNexException("Could not pop history stack");
                }
                view.Dispose();
            }

            LoggingManager.log.Info("------------item in stack after back navi-------");
            foreach (BaseViewModel item in historyStore.Items)
            {
                LoggingManager.log.Info($"item in stack : {item.Name}");
            }
        }

        public void Navigate(object[] parameter)
        {
            
        }
    }
}
