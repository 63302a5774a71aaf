using System.Threading.Tasks;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarreNex.Tests
{
    [Collection("Kiosk")]
    public class NavigationTests
    {
        [Fact]
        public async Task PagesOpenInALayoutOnTheHistoryAndBackReturnsHome()
        {
            using var services = await Kiosk.Services();
            var navigation = services.GetRequiredService<NavigationStore>();
            var history = services.GetRequiredService<HistoryStackStore<BaseViewModel>>();

            services.GetRequiredService<LayoutNavigationService<HomeViewModel>>().Navigate();
            var home = Assert.IsType<LayoutViewModel>(navigation.CurrentViewModel);
            Assert.IsType<HomeViewModel>(home.ContentViewModel);

            services.GetRequiredService<LayoutNavigationService<InformationViewModel>>().Navigate();
            var information = Assert.IsType<LayoutViewModel>(navigation.CurrentViewModel);
            Assert.Equal("https://www.reception-demo.example/visitors", Assert.IsType<InformationViewModel>(information.ContentViewModel).WebviewUri.ToString());
            Assert.Equal(new BaseViewModel[] { home, information }, history.Items);

            ((InformationViewModel)information.ContentViewModel).GoHome();
            Assert.Same(home, navigation.CurrentViewModel);
            Assert.Equal(new BaseViewModel[] { home }, history.Items);
        }

        [Fact]
        public async Task AFullHistoryRefusesTheNextPage()
        {
            using var services = await Kiosk.Services();
            var history = services.GetRequiredService<HistoryStackStore<BaseViewModel>>();
            var information = services.GetRequiredService<LayoutNavigationService<InformationViewModel>>();
            for (int i = 0; i < history.Capacity; i++)
                information.Navigate();

            var ex = Assert.Throws<GarreNexException>(() => information.Navigate());
            Assert.Equal("Could not push Information to history stack", ex.Message);
            Assert.Equal(history.Capacity, history.Items.Count);
        }
    }
}
