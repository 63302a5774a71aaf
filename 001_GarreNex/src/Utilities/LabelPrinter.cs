/*
 * Provides one lazily created instance that finds a connected Dymo printer, loads a label layout
 * and fills its named fields to print a badge. The constructor initializes the SDK and takes the
 * printer list once. HasPrinterConnected rescans that list and, only when it moves from
 * disconnected to connected, loads the label file chosen by LabelType and caches its objects.
 * printBadge depends on that cache and on _printer, so HasPrinterConnected must have returned true
 * first, and LabelType must be non-null before that call.
 */
using DymoSDK;
using DymoSDK.Implementations;
using DymoSDK.Interfaces;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GarreNex.Utilities
{
    /// <summary>
    /// Singleton that manages printing name badges on a Dymo LabelPrinter. 
    /// Before printing the LabelPrinter is determined to be connected or not.
    /// </summary>
    public sealed class LabelPrinter
    {
        /// <summary>
        /// Lazy defers the constructor, and with it App.Init and the printer query, until the first
        /// read of Instance, and runs it at most once.
        /// </summary>
        private static readonly Lazy<LabelPrinter> lazy = new Lazy<LabelPrinter>(() => new LabelPrinter());

        private IDymoLabel _dymoSDKLabel;
        private List<ILabelObject> _labelObjects;
        private IPrinter _printer;
        /// <summary>
        /// Fetched once in the constructor; findConnectedPrinter only walks this collection and
        /// never queries the SDK again.
        /// </summary>
        private IEnumerable<IPrinter> _printers;
        private bool _hasPrinterConnected;

        public string LabelType { get; set; }

        public static LabelPrinter Instance
        {
            get { return lazy.Value; }
        }

        private LabelPrinter()
        {
            App.Init();
            _dymoSDKLabel = DymoLabel.Instance;
            _printers = DymoPrinter.Instance.GetPrinters();
        }

        public bool HasPrinterConnected()
        {
            if (findConnectedPrinter())
            {
                // The label is reloaded only on a false-to-true change, so a LabelType set while a
                // printer stays connected is not applied until a scan finds no printer.
                if (!_hasPrinterConnected)
                {
                    _hasPrinterConnected = true;
                    loadLabel();
                    loadLabelObjects();
                }
            }
            else
            {
                _hasPrinterConnected = false;
            }
            LoggingManager.log.Info(string.Format("HasPrinterConnected ? {0}", _hasPrinterConnected));
            return _hasPrinterConnected;
        }

        private bool findConnectedPrinter()
        {
            // Cleared first so a scan with no connected printer leaves it null; when several are
            // connected, the first one in the list wins.
            _printer = null;
            foreach (var printer in _printers)
            {
                LoggingManager.log.Info(string.Format("Found Dymo Label Printer Name: {0}, DriverName: {1}, isConnected: {2}", printer.Name, printer.DriverName, printer.IsConnected));
                if (printer.IsConnected)
                {
                    _printer = printer;
                    return true;
                }
            }
            return false;
        }


        private void loadLabel()
        {
            string pathToLabel = "x";
            // Matching is case-insensitive: "Shipping" gives shipping.label, "hidden" gives
            // HL.label, and "small" or any other value gives LargeHL.label.
            if (LabelType.ToLower() == "shipping")
            {
                pathToLabel = "shipping.label";
            }
            else if (LabelType.ToLower() == "small")
            {
                pathToLabel = "LargeHL.label";
            }
            else if (LabelType.ToLower()== "hidden")
            {
                pathToLabel = "HL.label";
            }
            else
            {
                pathToLabel = "LargeHL.label";
            }

            _dymoSDKLabel.LoadLabelFromFilePath(pathToLabel);
        }

        private void loadLabelObjects()
        {
            _labelObjects = _dymoSDKLabel.GetLabelObjects().ToList();
            LoggingManager.log.Info(string.Format("Found {0} Label Objects.", _labelObjects.Count));
        }


        public bool printBadge(string firstName, string lastName, string companyName)
        {
            // Names are matched exactly and case-sensitively; objects with any other name keep
            // whatever text the loaded label file gives them.
            foreach (var labelObject in _labelObjects)
            {
                if (labelObject.Name.Equals("lblFirstName"))
                {
                    _dymoSDKLabel.UpdateLabelObject(labelObject, firstName);
                }
                else if (labelObject.Name.Equals("lblLastName"))
                {
                    _dymoSDKLabel.UpdateLabelObject(labelObject, lastName);
                }
                else if (labelObject.Name.Equals("lblHeader"))
                {
                    _dymoSDKLabel.UpdateLabelObject(labelObject, companyName);
                }
                else if (labelObject.Name.Equals("lblDateTime"))
                {
                    // Printed as a two-digit day, full month name and four-digit year, using the
                    // current culture's month names.
                    _dymoSDKLabel.UpdateLabelObject(labelObject, DateTime.Now.ToString("dd MMMM yyyy"));
                }
            }

            // A print failure is logged and reported as false instead of propagating to the
            // caller.
            try
            {
                DymoPrinter.Instance.PrintLabel(_dymoSDKLabel, _printer.Name);
                return true;
            }
            catch (Exception ex)
            {
                LoggingManager.log.Error("Could not print name badge : " + ex.ToString());
                return false;
            }
        }
    }
}
