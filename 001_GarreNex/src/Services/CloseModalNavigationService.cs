/*
 * Closes the modal layer: the ModalNavigationStore is resolved once at construction and Navigate
 * only calls its Close, while the parameterised overload throws NotSupportedException.
 */
using GarreNex.ViewModels;
using GarreNex.Store;
using Microsoft.Extensions.DependencyInjection;
using System;

namespace GarreNex.Services
{
    public class CloseModalNavigationService : INavigationService
    {
        private readonly ModalNavigationStore _navigationStore;

        public CloseModalNavigationService(IServiceProvider serviceProvider)
        {
            _navigationStore = serviceProvider.GetRequiredService<ModalNavigationStore>();
        }

        public void Navigate()
        {
            _navigationStore.Close();
        }

        public void Navigate(object[] parameter)
        {
            throw new NotSupportedException();
        }
    }
}
