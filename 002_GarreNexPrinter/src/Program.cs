/*
 * Runs a command host over standard input and output: each line is a pipe-separated command and
 * gets one reply line. init loads a template and checks for a printer; until that succeeds with a
 * printer found, every other command is refused. Typing exit or closing input ends the process.
 */
using System;

namespace GarreNex.Printer
{
    class Program
    {
        static LabelPrinter printer;
        static bool initialized = false;

        static void Main()
        {
            LoggingManager.log.Info("DYMO Host Ready");

            // Start command loop
            while (true)
            {
                string input = Console.ReadLine();

                // Only this exit check ignores case; command names below are matched
                // case-sensitively.
                if (input == null || input.Trim().ToLower() == "exit")
                    break;

                // HandleCommand turns exceptions into an EXCEPTION reply, so one bad command does
                // not end the loop.
                string output = HandleCommand(input.Trim());
                Console.WriteLine(output);
            }

            // Clean exit
            Environment.Exit(0);
        }



        static string HandleCommand(string input)
        {
            try
            {
                if (input.StartsWith("init|"))
                {
                    string[] parts = input.Split('|');
                    // "init|shipping" splits into 2 parts; an extra pipe gives 3 and is rejected.
                    if (parts.Length != 2)
                        return "ERROR: Invalid args";

                    printer = LabelPrinter.Instance;
                    printer.init(parts[1]);
                    if (printer.HasPrinterConnected()) {
                        initialized = true;
                        return "OK";
                    } else {
                        // Clearing the flag means a re-init without a printer locks out print,
                        // ping and hasPrinter until a later init finds one.
                        initialized = false;
                        return "WARNING: No Printer Connected";
                    }

                }
                else if (input.StartsWith("print|") && initialized)
                {
                    printer = LabelPrinter.Instance;
                    if (printer.HasPrinterConnected()) { // block printing if no printer connected
                        string[] parts = input.Split('|');
                        // Expects first name, last name, company and logo path; a pipe inside any
                        // value changes the count.
                        if (parts.Length != 5)
                            return "ERROR: Invalid args";
                        return printer.PrintBadge(parts[1], parts[2], parts[3], parts[4]) ? "OK" : "ERROR: Cannot Print Badge. Please see DymoLog_ file";
                    }
                    else
                        return "WARNING: No Printer Connected";
                }
                else if (input.StartsWith("ping") && initialized)
                {
                    // Prefix match, so any line starting with ping gets pong.
                    return "pong";
                }
                else if (input.StartsWith("hasPrinter") && initialized)
                {
                    printer = LabelPrinter.Instance;
                    if (printer.HasPrinterConnected())
                        return "OK";
                    else
                        return "WARNING: No Printer Connected";
                }
                else
                {
                    return "ERROR: Not initialized or invalid command";
                }
            }
            catch (Exception ex)
            {
                return "EXCEPTION: " + ex.Message;
            }
        }
    }
}
