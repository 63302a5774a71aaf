/*
 * Fills the navigation history to its capacity with Information pages, then checks that one more
 * push throws and leaves the stack at capacity.
 */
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
        public async Task AFullHistoryRefusesTheNextPage()
        {
            using var services = await Kiosk.Services();
            var history = services.GetRequiredService<HistoryStackStore<BaseViewModel>>();
            var information = services.GetRequiredService<LayoutNavigationService<InformationViewModel>>();
            // Starting from an empty history, each Navigate pushes one page, so exactly Capacity
            // calls fill it; an earlier entry would make the loop itself throw.
            for (int i = 0; i < history.Capacity; i++)
                information.Navigate();

            var ex = Assert.Throws<GarreNexException>(() => information.Navigate());
            Assert.Equal("Could not push Information to history stack", ex.Message);
            Assert.Equal(history.Capacity, history.Items.Count);
        }
    }
}
