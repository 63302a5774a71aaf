/*
 * Fills named fields of a label template with badge text, today's date and a logo, then prints it
 * through the label SDK. One shared instance keeps the loaded template, its objects and the chosen
 * printer between calls. init must run first, and a printer check must have found a printer,
 * because PrintBadge uses whichever printer that check last selected.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using DymoSDK;
using DymoSDK.Implementations;
using DymoSDK.Interfaces;
namespace GarreNex.Printer
{
    public sealed class LabelPrinter
    {

        /// <summary>
        /// Lazy defers SDK setup until Instance is first read, and its default mode runs the
        /// constructor only once even if threads race.
        /// </summary>
        private static readonly Lazy<LabelPrinter> _instance = new Lazy<LabelPrinter>(() => new LabelPrinter());
        public static LabelPrinter Instance { get { return _instance.Value; } }

        private LabelPrinter() {
            App.Init();
            _label = DymoLabel.Instance;
        }

        private readonly IDymoLabel _label;

        private List<ILabelObject> _labelObjects;
        private IPrinter _selectedPrinter;
        private string labelType;

        public bool HasPrinterConnected() {
            return FindConnectedPrinter();
        }
        public void init(string labelType) {
            this.labelType = labelType;
            LoadLabel();
            LoadLabelObjects();
        }


        private bool FindConnectedPrinter()
        {
            // Cleared first so a printer from an earlier call is not kept once none is connected;
            // the first connected printer in the list wins.
            _selectedPrinter = null;
            foreach (var printer in DymoPrinter.Instance.GetPrinters())
            {
                if (printer.IsConnected)
                {
                    _selectedPrinter = printer;
                    return true;
                }
            }
            return false;
        }

        private void LoadLabel()
        {
            string labelFile;

            // Matching ignores case, and a null or unknown type falls to the default, so "small"
            // and any unrecognised value load the same file.
            switch (labelType?.ToLower()) {
                case "shipping":
                    labelFile = "shipping.label";
                    break;
                case "shipping_logo":
                    labelFile = "shipping_logo.label";
                    break;
                case "small":
                    labelFile = "LargeHL.label";
                    break;
                case "hidden":
                    labelFile = "HL.label";
                    break;
                default:
                    labelFile = "LargeHL.label";
                    break;
            }
            // Templates come from a DymoLabels folder beside the running program, not from the
            // working directory.
            string path = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "DymoLabels", labelFile);
            _label.LoadLabelFromFilePath(path);
        }

        private void LoadLabelObjects()
        {
            // Snapshot taken per init, so PrintBadge walks the template loaded by the latest init.
            _labelObjects = _label.GetLabelObjects().ToList();
        }

        public bool PrintBadge(string firstName, string lastName, string companyName, string logoFilePath)
        {
            try
            {
                // Any failure, such as a call before init or with no printer selected, is caught
                // below and reported as false.
                foreach (ILabelObject labelObject in _labelObjects)
                {
                    // Objects with other names keep their template content; the logo is set by
                    // object name from a file path.
                    switch (labelObject.Name)
                    {
                        case "lblFirstName":
                            {
                                _label.UpdateLabelObject(labelObject, firstName);
                                break;
                            }
                        case "lblLastName":
                            {
                                _label.UpdateLabelObject(labelObject, lastName);
                                break;
                            }
                        case "lblHeader":
                            {
                                _label.UpdateLabelObject(labelObject, companyName);
                                break;
                            }
                        case "lblDateTime":
                            {
                                _label.UpdateLabelObject(labelObject, DateTime.Now.ToString("dd MMMM yyyy"));
                                break;
                            }
                        case "LOGO":
                            {
                                _label.SetImageFromFilePath(labelObject.Name, logoFilePath);
                                break;
                            }
                    }
                }
                // Prints one copy on the printer picked by the last printer check.
                DymoPrinter.Instance.PrintLabel(_label, _selectedPrinter.Name, 1, false, false, 0, false, false);

                return true;
            }
            catch (Exception e)
            {
                LoggingManager.log.Error($"Could not print: {e}");
                return false;
            }
        }
    }
}
