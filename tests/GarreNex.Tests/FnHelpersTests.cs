/*
 * Exercises FnHelpers' client for the label printer host. It starts the host, sends a print
 * command, keeps a live host as it is, and starts a new process once the old one is killed.
 * UsePrinter is shared with the other test classes, which call it before the kiosk starts so the
 * host it launches inherits the printer settings.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using GarreNex.Utils;
using Xunit;

namespace GarreNex.Tests
{
    [Collection("Kiosk")]
    public class FnHelpersTests
    {
        /// <summary>Printer settings for the DYMO stand-in, inherited by the host the kiosk starts.</summary>
        public static string UsePrinter()
        {
            // Each call makes a fresh temporary directory, so the label files a test counts are
            // only its own.
            string output = Directory.CreateTempSubdirectory("badges").FullName;
            // These are process-wide variables. They stay set for later tests until something
            // overwrites them.
            Environment.SetEnvironmentVariable("DYMO_PRINTERS", "LabelWriter");
            Environment.SetEnvironmentVariable("DYMO_CONNECTED", "LabelWriter");
            Environment.SetEnvironmentVariable("DYMO_OUTPUT_DIR", output);
            return output;
        }

        [Fact]
        public async Task ThePrinterHostClientStartsPrintsAndRestartsADeadHost()
        {
            string output = UsePrinter();
            try
            {
                Assert.True(await FnHelpers.StartOrRestartDymoHostAsync("small"));
                Assert.Equal("OK", await FnHelpers.SendDymoCommandAsync("print|Ann|Lee|Acme|logo.png"));
                // Each print writes one file to the output directory, and its text holds the label
                // fields, such as lblFirstName.
                Assert.Contains("lblFirstName: Ann", File.ReadAllText(Directory.GetFiles(output).Single()));

                var first = DataValues.dymoProcess;
                Assert.True(await FnHelpers.EnsurePrinterHostAliveAsync("small"));
                // A live host is left alone, so the same Process object remains.
                Assert.Same(first, DataValues.dymoProcess);

                first.Kill();
                first.WaitForExit();
                // After the kill, the alive check must start a new process. That process prints
                // the second label, which makes two files in all.
                Assert.True(await FnHelpers.EnsurePrinterHostAliveAsync("small"));
                Assert.NotSame(first, DataValues.dymoProcess);
                Assert.Equal("OK", await FnHelpers.SendDymoCommandAsync("print|Bob|Ray|Acme|logo.png"));
                Assert.Equal(2, Directory.GetFiles(output).Length);
            }
            finally
            {
                DataValues.dymoProcess?.Kill();
            }
        }

        [Fact]
        public async Task WithoutAConnectedPrinterTheHostStartIsAFailure()
        {
            UsePrinter();
            // With the connected-printer variable emptied, starting the host must report false.
            Environment.SetEnvironmentVariable("DYMO_CONNECTED", "");
            try
            {
                Assert.False(await FnHelpers.StartOrRestartDymoHostAsync("small"));
            }
            finally
            {
                DataValues.dymoProcess?.Kill();
            }
        }
    }
}
