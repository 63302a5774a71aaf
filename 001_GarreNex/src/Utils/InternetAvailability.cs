/*
 * Passes operating-system network availability changes on to async subscribers.
 */
using System;
using System.Net.NetworkInformation;
using System.Threading.Tasks;

namespace GarreNex.Utils
{
    /// <summary>
    /// Watches the machine's network and tells each subscriber, in turn, whether it is now connected.
    /// </summary>
    public class InternetAvailability : IDisposable
    {
        public event Func<bool, Task>? onNetworkConnectionChanged;

        public InternetAvailability()
        {
            // NetworkChange's event is static, so Dispose must remove this handler, or the
            // instance stays subscribed.
            NetworkChange.NetworkAvailabilityChanged += NetworkAvailabilityChanged;
        }

        private async void NetworkAvailabilityChanged(object? sender, NetworkAvailabilityEventArgs e)
        {
            LoggingManager.log.Info($"Network available: {e.IsAvailable}");
            if (onNetworkConnectionChanged == null)
                return;
            // Each handler is awaited in turn. Invoking the event directly would return only the
            // last handler's Task. An exception in one handler stops the rest from running.
            foreach (Func<bool, Task> handler in onNetworkConnectionChanged.GetInvocationList())
            {
                await handler(e.IsAvailable);
            }
        }

        public void Dispose()
        {
            NetworkChange.NetworkAvailabilityChanged -= NetworkAvailabilityChanged;
        }
    }
}
