/*
 * Runs the badge printer host, GarreNexPrinter.dll, as a dotnet child process and talks to it over
 * standard input and output, one command line in and one reply line out. Environment variables
 * give the host a printer list, the name of the connected printer, and a folder for label output
 * that the tests read back. A host answers ping, print and hasPrinter only after a successful init
 * with a layout name. Failures come back as reply lines, not as a crashed process. Exit needs no
 * reply and ends the process with code 0.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using Xunit;

namespace GarreNex.Tests
{
    /// <summary>The badge printer host, driven as the kiosk drives it: a child process, one reply line per command.</summary>
    public sealed class PrinterHost : IDisposable
    {
        public readonly Process Process;
        /// <summary>
        /// Each host gets its own new temp folder, so a test only ever sees the label files it
        /// produced.
        /// </summary>
        public readonly string OutputDir = Directory.CreateTempSubdirectory("dymo").FullName;

        public PrinterHost(bool connected = true, string? folder = null)
        {
            // The DLL path is quoted for paths with spaces and defaults to the test output folder.
            var info = new ProcessStartInfo("dotnet", $"\"{Path.Combine(folder ?? AppContext.BaseDirectory, "GarreNexPrinter.dll")}\"")
            {
                RedirectStandardInput = true,
                RedirectStandardOutput = true,
                UseShellExecute = false,
            };
            info.Environment["DYMO_PRINTERS"] = "LW450,LW550";
            // An empty value means no printer is connected while LW450 and LW550 are still listed.
            info.Environment["DYMO_CONNECTED"] = connected ? "LW550" : "";
            info.Environment["DYMO_OUTPUT_DIR"] = OutputDir;
            Process = Process.Start(info)!;
        }

        public string Send(string line)
        {
            Process.StandardInput.WriteLine(line);
            Process.StandardInput.Flush();
            // Blocks until the host writes a full line; ReadLine gives null if the host has closed
            // its output.
            return Process.StandardOutput.ReadLine()!;
        }

        public void Dispose()
        {
            // Kills a host that is still running, since most tests end without sending Exit.
            if (!Process.HasExited) Process.Kill();
            Process.Dispose();
        }
    }

    public class PrinterHostTests
    {
        [Fact]
        public void InitAnswersOkWithAPrinterAndWarnsWithout()
        {
            using (var host = new PrinterHost())
                Assert.Equal("OK", host.Send("init|small"));
            using (var host = new PrinterHost(connected: false))
            {
                Assert.Equal("WARNING: No Printer Connected", host.Send("init|small"));
                // After a warning on init the host is still not initialized, so ping is refused.
                Assert.Equal("ERROR: Not initialized or invalid command", host.Send("ping"));
            }
        }

        [Fact]
        public void PrintFillsTheLabelOnTheConnectedPrinter()
        {
            using var host = new PrinterHost();
            Assert.Equal("OK", host.Send("init|shipping_logo"));
            Assert.Equal("OK", host.Send("print|Ann|Lee|Acme|/tmp/logo.png"));
            // Single also checks that the print wrote exactly one file.
            string label = File.ReadAllText(Directory.GetFiles(host.OutputDir).Single());
            Assert.Contains("Printer: LW550", label);
            Assert.Contains("shipping_logo.label", label);
            Assert.Contains("lblFirstName: Ann", label);
            Assert.Contains("lblLastName: Lee", label);
            Assert.Contains("lblHeader: Acme", label);
            Assert.Contains("LOGO: /tmp/logo.png", label);
            // The date is formatted with the current culture as day, full month name and year.
            Assert.Contains("lblDateTime: " + DateTime.Now.ToString("dd MMMM yyyy"), label);
        }

        [Fact]
        public void PingAnswersPong()
        {
            using var host = new PrinterHost();
            host.Send("init|hidden");
            Assert.Equal("pong", host.Send("ping"));
        }

        [Fact]
        public void HasPrinterAnswersOk()
        {
            using var host = new PrinterHost();
            host.Send("init|shipping");
            Assert.Equal("OK", host.Send("hasPrinter"));
        }

        [Fact]
        public void ExitEndsTheProcess()
        {
            using var host = new PrinterHost();
            // Written directly rather than through Send, because Exit gets no reply and ReadLine
            // would wait.
            host.Process.StandardInput.WriteLine("Exit");
            Assert.True(host.Process.WaitForExit(10000));
            Assert.Equal(0, host.Process.ExitCode);
        }

        [Fact]
        public void ErrorsAreReportedAsReplies()
        {
            using var host = new PrinterHost();
            // Print before init is refused with the same message as an unknown command.
            Assert.Equal("ERROR: Not initialized or invalid command", host.Send("print|Ann|Lee|Acme|logo"));
            // An init with too many parts is rejected as invalid arguments, and so is a print with
            // too few.
            Assert.Equal("ERROR: Invalid args", host.Send("init|small|extra"));
            Assert.Equal("OK", host.Send("init|small"));
            Assert.Equal("ERROR: Invalid args", host.Send("print|Ann|Lee"));
            Assert.Equal("ERROR: Not initialized or invalid command", host.Send("status"));
            // None of the failed commands wrote a label file.
            Assert.Empty(Directory.GetFiles(host.OutputDir));
        }

        [Fact]
        public void AMissingLayoutFileIsReportedAsAnException()
        {
            string folder = Directory.CreateTempSubdirectory("dymohost").FullName;
            // Copies only files with these name prefixes, so the layout files the host looks for
            // are missing from its folder.
            foreach (var file in Directory.GetFiles(AppContext.BaseDirectory).Where(f =>
                         Path.GetFileName(f).StartsWith("GarreNexPrinter.") || Path.GetFileName(f).StartsWith("log4net.") ||
                         Path.GetFileName(f).StartsWith("DymoSDK.") || Path.GetFileName(f).StartsWith("System.Configuration.")))
                File.Copy(file, Path.Combine(folder, Path.GetFileName(file)));
            using var host = new PrinterHost(folder: folder);
            // The exception text comes back with the "EXCEPTION: " prefix, and the host is left
            // uninitialized.
            Assert.StartsWith("EXCEPTION: ", host.Send("init|small"));
            Assert.Equal("ERROR: Not initialized or invalid command", host.Send("ping"));
        }
    }
}
