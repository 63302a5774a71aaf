/*
 * Shows and hides the directory lookup alert by forwarding to the NavigationStore resolved at
 * construction. Only the overload taking an IDirLookupAlertViewModel and Hide do anything; both
 * overloads that take no argument or an object array throw NotSupportedException.
 */
using GarreNex.ViewModels;
using GarreNex.Store;
using GarreNex.Utils;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GarreNex.Services
{
    public class DirLookUpNavigationService : INavigationService
    {
        private readonly NavigationStore navigationStore;

        public DirLookUpNavigationService(IServiceProvider serviceProvider)
        {
            navigationStore = serviceProvider.GetRequiredService<NavigationStore>();
        }

        public void Navigate()
        {
            throw new NotSupportedException();
        }

        public void Navigate(object[] parameter)
        {
            throw new NotSupportedException();
        }
        public void Navigate(IDirLookupAlertViewModel dirLookupAlertViewModel)
        {
            navigationStore.ShowDirLookupExecute(dirLookupAlertViewModel);
        }
        public void Hide()
        {
            navigationStore.HideDirLookup();
        }
    }
}
