/*
 * Builds the kiosk's dependency-injection container through Kiosk.Services from the sample
 * settings and language files, and checks two start-up paths. The first resolves the root page,
 * runs the licence check and expects a refusal popup whose only way out is an exit. The second
 * opens each home button's page inside a layout and returns home, using the shared navigation and
 * history stores.
 */
using System;
using System.Threading.Tasks;
using GarreNex.Models;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>
    /// Every test class shares the "Kiosk" collection, so xUnit runs them one at a time. They share
    /// process-wide state such as environment variables and the static DataValues.
    /// </summary>
    [Collection("Kiosk")]
    public class AppStartTests
    {
        [Fact]
        public async Task TheAppsContainerBuildsTheRootPageFromTheSampleFiles()
        {
            using var services = await Kiosk.Services();

            var root = services.GetRequiredService<RootPageViewModel>();
            Assert.Equal("Welcome", root.LanguageStore.CurrentLanguageFileElements.MainScreenTitle);
            Assert.Equal("Call reception", root.SettingStore.AppSettings.SettingContacts[0].textButton);
            Assert.Null(root.CurrentModalViewModel);

            // As at the app's start: the licence check runs once the root page listens, and here it is refused.
            await services.GetRequiredService<LicenseStore>().verifyLicense(TimeSpan.Zero);
            var popup = Assert.IsType<PopupViewModel>(root.CurrentModalViewModel);
            Assert.Equal("Error License Verification", popup.Header);
            Assert.True(popup.IsShowCloseButton);
            Assert.Equal("Exit", popup.CloseButtonText);
            // Closing the refusal popup signals the exit by throwing an Exception with the message
            // ExitAppServ, and the test asserts that message.
            Assert.Equal("ExitAppServ", Assert.Throws<Exception>(() => popup.Close()).Message);
            // The root page is disposed by hand, before the using declaration disposes the
            // provider.
            root.Dispose();
        }

        [Fact]
        public async Task EachHomeButtonOpensItsPageInALayoutAndBackReturnsHome()
        {
            using var services = await Kiosk.Services();
            var navigation = services.GetRequiredService<NavigationStore>();
            // The home page is shown wrapped in a LayoutViewModel. That layout instance is kept so
            // each return can be checked to be the very same object, not a new one.
            services.GetRequiredService<LayoutNavigationService<HomeViewModel>>().Navigate();
            var homeLayout = Assert.IsType<LayoutViewModel>(navigation.CurrentViewModel);
            var home = Assert.IsType<HomeViewModel>(homeLayout.ContentViewModel);
            Assert.Equal("Register", home.registerItem.TextButton);

            // Runs a home button's command and checks that a layout with a header is now current,
            // then returns the page inside it.
            BaseViewModel Open(MenuHomeSelectionItem item)
            {
                item.Command.Execute(null);
                var page = Assert.IsType<LayoutViewModel>(navigation.CurrentViewModel);
                Assert.IsType<HeaderViewModel>(page.HeaderViewModel);
                return page.ContentViewModel;
            }

            var registration = Assert.IsType<RegistrationViewModel>(Open(home.registerItem));
            Assert.False(registration.IsPreRegistered);
            // After one open, the history holds exactly two entries: the home layout, then the
            // layout just opened.
            Assert.Equal(new[] { homeLayout, navigation.CurrentViewModel }, services.GetRequiredService<HistoryStackStore<BaseViewModel>>().Items);
            registration.GoHome();
            Assert.Same(homeLayout, navigation.CurrentViewModel);

            var preRegistration = Assert.IsType<RegistrationViewModel>(Open(home.preRegisterItem));
            Assert.True(preRegistration.IsPreRegistered);
            preRegistration.GoHome();
            Assert.Same(homeLayout, navigation.CurrentViewModel);

            Assert.IsType<CheckoutViewModel>(Open(home.checkoutItem)).GoHome();
            Assert.Same(homeLayout, navigation.CurrentViewModel);

            Assert.IsType<InformationViewModel>(Open(home.infoItem)).GoHome();
            Assert.Same(homeLayout, navigation.CurrentViewModel);
            // Four round trips leave a single entry, so returning home does not let the history
            // grow.
            Assert.Single(services.GetRequiredService<HistoryStackStore<BaseViewModel>>().Items);
        }
    }
}
