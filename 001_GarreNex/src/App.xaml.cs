/*
 * Starts the kiosk. OnLaunched sets up logging and the UI dispatcher, reads the settings, builds
 * the service container, shows home inside a RootPage window and then checks the licence.
 * App_UnhandledException turns the "ExitAppServ" exception into a clean exit and logs every other
 * unhandled exception. MapViewModel pairs each view model with the view type that ViewModelToView
 * builds for it.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using GarreNex.Services;
using GarreNex.Store;
using GarreNex.Utils;
using GarreNex.ViewComponents;
using GarreNex.ViewModels;
using GarreNex.Views;
using log4net;
using log4net.Appender;
using log4net.Config;
using log4net.Layout;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;

namespace GarreNex;

public partial class App : Application
{
    /// <summary>The view that ViewModelToView creates for each view model.</summary>
    public static Dictionary<Type, Type> MapViewModel { get; } = new()
    {
        { typeof(LayoutViewModel), typeof(Layout) },
        { typeof(HomeViewModel), typeof(Home) },
        { typeof(RegistrationViewModel), typeof(Registration) },
        { typeof(CheckoutViewModel), typeof(Checkout) },
        { typeof(InformationViewModel), typeof(Information) },
        { typeof(CallViewModel), typeof(Call) },
        { typeof(PopupViewModel), typeof(PopupView) },
    };

    private Window? _window;
    private ServiceProvider? _services;

    public App()
    {
        InitializeComponent();
        UnhandledException += App_UnhandledException;
    }

    protected override async void OnLaunched(LaunchActivatedEventArgs args)
    {
        configureLogging();
        // Captured here, on the thread OnLaunched runs on, so that FnHelpers can hand later work
        // back to the UI thread.
        FnHelpers.UIDispatcherQueue = DispatcherQueue.GetForCurrentThread();

        var settingStore = new SettingStore();
        // The settings must be read before ConfigureServices, which builds every service from
        // AppSettings.
        await settingStore.init();
        _services = ConfigureServices(this, settingStore);
        // The app starts with the first language in the settings; an empty Languages list makes
        // this index throw.
        _services.GetRequiredService<LanguageStore>().ChangeLanguage(settingStore.AppSettings.Languages[0]);

        // The root view model subscribes to the licence result before the check starts.
        var rootPageViewModel = _services.GetRequiredService<RootPageViewModel>();
        _services.GetRequiredService<LayoutNavigationService<HomeViewModel>>().Navigate();

        var rootPage = new RootPage { DataContext = rootPageViewModel };
        rootPage.applyOnLoadedAction();
        _window = new Window { Content = rootPage, Title = DataValues.AppName };
        _window.Closed += (s, e) => rootPage.Dispose();
        _window.Activate();

        // This runs last, after the window is activated, so the UI is already on screen while the
        // licence is verified.
        await _services.GetRequiredService<LicenseStore>().verifyLicense(TimeSpan.FromSeconds(1));
    }

    /// <summary>ExitAppNavigationService ends the app by throwing "ExitAppServ".</summary>
    private void App_UnhandledException(object sender, Microsoft.UI.Xaml.UnhandledExceptionEventArgs e)
    {
        if (e.Exception.Message == "ExitAppServ")
        {
            // Marked handled so that the framework does not treat the exit exception as a crash.
            e.Handled = true;
            // A process held in DataValues.dymoProcess, if there is one, is killed first so that
            // it does not outlive the app.
            DataValues.dymoProcess?.Kill();
            Exit();
            return;
        }
        // Other exceptions are only logged, and Handled stays false for them.
        LoggingManager.log.Error($"Unhandled exception: {e.Exception}");
    }

    /// <summary>One log file a day in the logs folder of the program data.</summary>
    private static void configureLogging()
    {
        // With StaticLogFileName off, the date pattern is appended to the "GarreNex_" prefix. Each
        // day's log is therefore GarreNex_ followed by the year, month, day and ".log", and a
        // restart on the same day appends to that day's file.
        var appender = new RollingFileAppender
        {
            File = Path.Combine(DataValues.ProgramDataFilePath, DataValues.logFoldername, "GarreNex_"),
            AppendToFile = true,
            RollingStyle = RollingFileAppender.RollingMode.Date,
            DatePattern = "yyyyMMdd'.log'",
            StaticLogFileName = false,
            Layout = new PatternLayout("%date [%thread] %-5level - %message%newline"),
        };
        // log4net applies the File, rolling and layout settings only when ActivateOptions is
        // called, so this call must come before Configure.
        appender.ActivateOptions();
        // Attaches the appender to the repository of the running assembly, so its loggers write to
        // the daily file.
        BasicConfigurator.Configure(LogManager.GetRepository(Assembly.GetExecutingAssembly()), appender);
    }
}
