using System;
using System.Threading;
using System.Threading.Tasks;
using WinRT;
using Microsoft.UI.Dispatching;
using Microsoft.Windows.AppLifecycle;
using Windows.ApplicationModel.Activation;
using Microsoft.UI.Xaml;
using WinUIApp = Microsoft.UI.Xaml.Application;

namespace GarreNex;
/// <summary>
/// Custom entry point so the single-instance check runs before WinUI starts.
/// </summary>
class Program
{
    [STAThread]
    static async Task Main(string[] args)
    {
        // Bootstrap WinUI COM wrappers
        WinRT.ComWrappersSupport.InitializeComWrappers(null);

        // Single-instance redirection
        var redirect = await DecideRedirection();

        if (!redirect)
        {
            WinUIApp.Start(_ =>
            {
                // Attach the DispatcherQueue synchronization context
                SynchronizationContext.SetSynchronizationContext(
                    new DispatcherQueueSynchronizationContext(
                        DispatcherQueue.GetForCurrentThread()));

                // Instantiate and run the WinUI App
                new App();
            });
        }
    }

    /// <summary>
    /// Returns true when this activation was handed to an already running instance. Returns false
    /// when this process now owns the key and should start the UI.
    /// </summary>
    private static async Task<bool> DecideRedirection()
    {
        var args = AppInstance.GetCurrent().GetActivatedEventArgs();

        // Try to find an existing instance with our app key
        var instance = AppInstance.FindOrRegisterForKey("randomKey-garrenex-winui3");

        // Only the first process to register the key is current. Later launches arrive here
        // through the Activated event.
        if (instance.IsCurrent)
        {
            instance.Activated += OnActivated;
            return false;
        }

        // Redirect the activation to the existing instance
        await instance.RedirectActivationToAsync(args);
        return true;
    }

    private static void OnActivated(object sender, AppActivationArguments args)
    {
    }
}
