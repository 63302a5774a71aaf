/*
 * Registers the kiosk's services as singletons in one container: the setting, language,
 * navigation, history and licence stores, the Azure identities, the network watcher, the directory
 * lookup, the call and chat manager, and one navigation service per page. Every registration
 * except the setting store is a factory, so nothing is built until it is first resolved, and each
 * factory reads the settings and other services at that moment. Each page's navigation service
 * pairs a view model factory with a HeaderViewModel factory. Home's service is wired to the Call,
 * Registration, Checkout, Information and directory lookup services.
 */
using GarreNex.AzureAPI;
using GarreNex.AzureAPI.ACS;
using GarreNex.AzureAPI.Identity;
using GarreNex.Models.AzureApi;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.Utils;
using GarreNex.ViewModels;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Identity.Client;
using Microsoft.UI.Xaml;
using MQTTnet;
using System;
using System.IO;

namespace GarreNex;

public partial class App : Application
{
    /// <summary>Capacity of the page history: home, a page and a call above it fit with room to spare.</summary>
    private const int HistoryCapacity = 10;

    /// <summary>
    /// The kiosk's services, each built from the settings that settingStore has read. The app's start
    /// calls this, and so do the tests, so both get the same container.
    /// </summary>
    public static ServiceProvider ConfigureServices(App app, SettingStore settingStore)
    {
        // The factories below close over this same AppSettings object, so they read its values
        // when they run, not when they are registered.
        var settings = settingStore.AppSettings;
        var services = new ServiceCollection();

        // The store that OnLaunched has already initialised is registered as it is.
        services.AddSingleton(settingStore);
        services.AddSingleton(sp => new LanguageStore(settingStore));
        services.AddSingleton<NavigationStore>();
        services.AddSingleton<ModalNavigationStore>();
        services.AddSingleton(sp => new HistoryStackStore<BaseViewModel>(HistoryCapacity));
        // The licence data file is product.dat, placed beside the executable.
        services.AddSingleton(sp => new LicenseStore(settings.logincredentials.username, settings.licenseKey,
            DataValues.cryptlex_productID, Path.Combine(AppContext.BaseDirectory, "product.dat")));
        // Only the token types that fetch a Graph app token have an AppIdentity (ACSCallingOnly_OnlyACSUser is None).
        if (settings.AzureAppTokenTypeEnum != AzureAppTokenTypeEnum.None)
        {
            services.AddSingleton(sp => new AppIdentity(settings.tenant, settings.AzureAppTokenTypeEnum));
        }
        // The delegate client id depends on IsCallNoChatPermission. Without a tenant, the
        // "organizations" authority accepts work or school accounts from any tenant.
        services.AddSingleton(sp => new DelegateIdentity(
            PublicClientApplicationBuilder
                .Create(settings.IsCallNoChatPermission ? DataValues.clientID_Delegate_ACSCall_NoChat : DataValues.clientID_Delegate_ACSCall_Chat)
                .WithAuthority(AzureCloudInstance.AzurePublic, string.IsNullOrEmpty(settings.tenant) ? "organizations" : settings.tenant)
                .WithRedirectUri("http://localhost")
                .Build(),
            settings.logincredentials.username, sp));
        services.AddSingleton<InternetAvailability>();
        services.AddSingleton(sp => new DirLookUpStore(sp));
        // Built on first use, after the licence check has found the licence key.
        services.AddSingleton(sp =>
        {
            // The key is whatever LicenseStore.LicenseKey holds at the moment this factory first
            // runs; it is not read again later.
            string licenseKey = sp.GetRequiredService<LicenseStore>().LicenseKey;
            // The MQTT message channel gets its own client from MqttClientFactory, along with the
            // same username and licence key.
            return new CallChatManager(settings.OpenRelays, sp.GetRequiredService<DelegateIdentity>(), settings.logincredentials.username,
                settings.acsConnectionString, licenseKey, DataValues.exchangeTokenRestUrl, new GraphChatSubscriptionPayload(),
                settings.chatsub_relaycommand_filter,
                new MessageChannel(settings.logincredentials.username, new MqttClientFactory().CreateMqttClient(), licenseKey),
                settings.locationDescription, settings.IsCallNoChatPermission);
        });

        services.AddSingleton(sp => new CloseModalNavigationService(sp));
        services.AddSingleton(sp => new ExitAppNavigationService(app));
        services.AddSingleton(sp => new BackNavigationService(sp, 1));
        services.AddSingleton(sp => new DirLookUpNavigationService(sp));
        // Navigating to a call passes its parameters to this factory, which builds the
        // CallViewModel from them.
        services.AddSingleton(sp => new LayoutParamNavigationService<CallViewModel>(sp,
            (object callParams) => new CallViewModel(sp, callParams), () => new HeaderViewModel(sp), "Call"));
        // The registration factory receives isPreRegistered and gives the view model the back,
        // lookup and call navigation services.
        services.AddSingleton(sp => new LayoutParamNavigationService<RegistrationViewModel>(sp,
            (object isPreRegistered) => new RegistrationViewModel(sp, sp.GetRequiredService<BackNavigationService>(),
                sp.GetRequiredService<DirLookUpNavigationService>(), sp.GetRequiredService<LayoutParamNavigationService<CallViewModel>>(), isPreRegistered),
            () => new HeaderViewModel(sp), "Registration"));
        services.AddSingleton(sp => new LayoutNavigationService<CheckoutViewModel>(sp,
            () => new CheckoutViewModel(sp, sp.GetRequiredService<BackNavigationService>()), () => new HeaderViewModel(sp), "Checkout"));
        services.AddSingleton(sp => new LayoutNavigationService<InformationViewModel>(sp,
            () => new InformationViewModel(sp, sp.GetRequiredService<BackNavigationService>()), () => new HeaderViewModel(sp), "Information"));
        // The services Home needs are resolved inside the factory, so the order of these
        // registrations does not matter.
        services.AddSingleton(sp => new LayoutNavigationService<HomeViewModel>(sp,
            () => new HomeViewModel(sp, sp.GetRequiredService<LayoutParamNavigationService<CallViewModel>>(),
                sp.GetRequiredService<DirLookUpNavigationService>(), sp.GetRequiredService<LayoutParamNavigationService<RegistrationViewModel>>(),
                sp.GetRequiredService<LayoutNavigationService<CheckoutViewModel>>(), sp.GetRequiredService<LayoutNavigationService<InformationViewModel>>()),
            () => new HeaderViewModel(sp), "Home"));
        services.AddSingleton(sp => new RootPageViewModel(sp));

        // Singletons that implement IDisposable are disposed when this provider is disposed.
        return services.BuildServiceProvider();
    }
}
