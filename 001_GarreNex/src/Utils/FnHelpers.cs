using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Media.Imaging;
using Microsoft.Windows.AppLifecycle;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Mail;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using Windows.Storage.Streams;

namespace GarreNex.Utils
{
    public static class FnHelpers
    {
        /// <summary>
        /// The UI thread's queue, set by the app when its window starts. Without one, actions run
        /// inline.
        /// </summary>
        public static DispatcherQueue? UIDispatcherQueue { get; set; }

        public static void invokeIfNecessary(Action action)
        {
            var dispatcher = UIDispatcherQueue;
            if (dispatcher == null || dispatcher.HasThreadAccess)
                action();
            else
                dispatcher.TryEnqueue(() => action());
        }

        /// <summary>True for a domain name such as "contoso.com"; false for a tenant id.</summary>
        public static bool isStringDomain(string value) =>
            Regex.IsMatch(value.Trim(), @"^([A-Za-z0-9]([A-Za-z0-9-]*[A-Za-z0-9])?\.)+[A-Za-z]{2,}$");

        public static bool isValidEmailFormat(string email) =>
            MailAddress.TryCreate(email, out var address) && address.Address == email;

        /// <summary>True when any string property of the object is null or empty.</summary>
        public static bool IsAnyNullOrEmpty(object obj) =>
            obj.GetType().GetProperties()
                .Where(p => p.PropertyType == typeof(string) && p.CanRead)
                .Any(p => string.IsNullOrEmpty((string?)p.GetValue(obj)));

        /// <summary>The text of a file in the program data folder that is sent to the staff, or null when there is none.</summary>
        public static string? getTextToIMStaff(string fileName)
        {
            string path = Path.Combine(DataValues.ProgramDataFilePath, fileName);
            return File.Exists(path) ? File.ReadAllText(path).Trim() : null;
        }

        /// <summary>An embedded resource by its path in the project, e.g. "certs/domain.pfx".</summary>
        public static Stream GetResourceStream(string resourcePath)
        {
            var assembly = Assembly.GetExecutingAssembly();
            string suffix = "." + resourcePath.Replace('/', '.').Replace('\\', '.');
            string name = assembly.GetManifestResourceNames().Single(n => n.EndsWith(suffix));
            return assembly.GetManifestResourceStream(name)!;
        }

        /// <summary>The initials of the first two words of a name, e.g. "Ann Marie Lee" gives "AM".</summary>
        public static string getAbbreviation(string name)
        {
            if (string.IsNullOrWhiteSpace(name))
                return string.Empty;
            return string.Concat(name.Split(' ', StringSplitOptions.RemoveEmptyEntries).Take(2).Select(w => char.ToUpper(w[0])));
        }

        public static async Task<BitmapImage> convertToBitmap(byte[] image)
        {
            var bitmap = new BitmapImage();
            using var stream = new InMemoryRandomAccessStream();
            using (var writer = new DataWriter(stream.GetOutputStreamAt(0)))
            {
                writer.WriteBytes(image);
                await writer.StoreAsync();
            }
            await bitmap.SetSourceAsync(stream);
            return bitmap;
        }

        public static List<T> FindDescendants<T>(DependencyObject parent) where T : DependencyObject
        {
            var found = new List<T>();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                if (child is T match)
                    found.Add(match);
                found.AddRange(FindDescendants<T>(child));
            }
            return found;
        }

        /// <summary>Calls a door relay's web service.</summary>
        public static async Task callService(string url)
        {
            try
            {
                using var client = new HttpClient();
                var response = await client.GetAsync(url);
                LoggingManager.log.Info($"Door relay web service answered {(int)response.StatusCode}");
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error($"Could not call door relay web service: {ex.Message}");
            }
        }

        public static async void RestartAppAfterDelay(int milliseconds)
        {
            await Task.Delay(milliseconds);
            AppInstance.Restart(string.Empty);
        }

        #region printer host
        /// <summary>The badge printer host (002_GarreNexPrinter), built beside the kiosk.</summary>
        public static string DymoHostPath =>
            Path.Combine(AppContext.BaseDirectory, "GarreNexPrinter" + (OperatingSystem.IsWindows() ? ".exe" : ""));

        /// <summary>Starts the printer host (ending one already running) and loads the label layout; true when a printer is ready.</summary>
        public static async Task<bool> StartOrRestartDymoHostAsync(string labelType)
        {
            if (DataValues.dymoProcess != null)
            {
                try
                {
                    if (!DataValues.dymoProcess.HasExited)
                        await DataValues.dymoInputStream.WriteLineAsync("exit");
                    await DataValues.dymoInputStream.FlushAsync();
                }
                catch (IOException) { }
                if (!DataValues.dymoProcess.WaitForExit(2000))
                    DataValues.dymoProcess.Kill();
                DataValues.dymoProcess.Dispose();
            }

            DataValues.dymoProcess = Process.Start(new ProcessStartInfo(DymoHostPath)
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
                CreateNoWindow = true,
            })!;
            DataValues.dymoInputStream = DataValues.dymoProcess.StandardInput;
            DataValues.dymoOutputStream = DataValues.dymoProcess.StandardOutput;

            string reply = await SendDymoCommandAsync("init|" + labelType);
            LoggingManager.log.Info($"Printer host init: {reply}");
            return reply == "OK";
        }

        /// <summary>Pings the printer host and starts it again when it does not answer.</summary>
        public static async Task<bool> EnsurePrinterHostAliveAsync(string labelType)
        {
            try
            {
                if (DataValues.dymoProcess != null && !DataValues.dymoProcess.HasExited
                    && await SendDymoCommandAsync("ping") == "pong")
                    return true;
            }
            catch (IOException ex)
            {
                LoggingManager.log.Warn($"Printer host did not answer: {ex.Message}");
            }
            return await StartOrRestartDymoHostAsync(labelType);
        }

        /// <summary>Sends one command line to the printer host and returns its reply line.</summary>
        public static async Task<string> SendDymoCommandAsync(string command)
        {
            await DataValues.dymoInputStream.WriteLineAsync(command);
            await DataValues.dymoInputStream.FlushAsync();
            return await DataValues.dymoOutputStream.ReadLineAsync() ?? throw new IOException("Printer host closed its output");
        }
        #endregion
    }
}
