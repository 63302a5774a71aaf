// Stand-in for the DYMO label printer and its SDK (a device; the SDK is not served).
// Only the members that 002_GarreNexPrinter/src/LabelPrinter.cs calls. A layout is read from its
// file (every <Name> element is an object), the values and images set on the objects are kept,
// and PrintLabel writes the filled label as a text file into DYMO_OUTPUT_DIR.
// The printers are a setting: DYMO_PRINTERS lists them (comma-separated), DYMO_CONNECTED lists
// the connected ones; with neither set there is no printer.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Xml.Linq;
using DymoSDK.Interfaces;

namespace DymoSDK
{
    public static class App
    {
        /// <summary>
        /// Does nothing in this stub, unlike the SDK, which sets itself up on this call.
        /// </summary>
        public static void Init() { }
    }
}

namespace DymoSDK.Interfaces
{
    public interface ILabelObject
    {
        string Name { get; }
    }

    public interface IPrinter
    {
        string Name { get; }
        bool IsConnected { get; }
    }

    public interface IDymoLabel
    {
        void LoadLabelFromFilePath(string filePath);
        IEnumerable<ILabelObject> GetLabelObjects();
        void UpdateLabelObject(ILabelObject labelObject, string value);
        void SetImageFromFilePath(string objectName, string imageFilePath);
    }
}

namespace DymoSDK.Implementations
{
    public class DymoLabel : IDymoLabel
    {
        public static DymoLabel Instance { get; } = new DymoLabel();

        private class LabelObject : ILabelObject
        {
            public string Name { get; set; }
            public string Value { get; set; }
        }

        private List<LabelObject> _objects = new List<LabelObject>();
        internal string FilePath { get; private set; }

        public void LoadLabelFromFilePath(string filePath)
        {
            if (!File.Exists(filePath))
                throw new FileNotFoundException("Label file not found: " + filePath, filePath);
            _objects = XDocument.Load(filePath).Descendants("Name")
                .Select(n => new LabelObject { Name = n.Value.Trim(), Value = "" }).ToList();
            FilePath = filePath;
        }

        public IEnumerable<ILabelObject> GetLabelObjects() => _objects;

        public void UpdateLabelObject(ILabelObject labelObject, string value)
        {
            ((LabelObject)labelObject).Value = value;
        }

        public void SetImageFromFilePath(string objectName, string imageFilePath)
        {
            var labelObject = _objects.FirstOrDefault(o => o.Name == objectName)
                ?? throw new ArgumentException("No object named " + objectName);
            // The image path is only stored as the object's text; no image is loaded.
            labelObject.Value = imageFilePath;
        }

        internal string Render()
        {
            var text = new StringBuilder();
            text.AppendLine("Layout: " + FilePath);
            foreach (var o in _objects)
                text.AppendLine(o.Name + ": " + o.Value);
            return text.ToString();
        }
    }

    public class DymoPrinter
    {
        public static DymoPrinter Instance { get; } = new DymoPrinter();

        private class Printer : IPrinter
        {
            public string Name { get; set; }
            public bool IsConnected { get; set; }
        }

        private static string[] Setting(string name) =>
            (Environment.GetEnvironmentVariable(name) ?? "")
                .Split(',', StringSplitOptions.RemoveEmptyEntries | StringSplitOptions.TrimEntries);

        public IEnumerable<IPrinter> GetPrinters()
        {
            var connected = Setting("DYMO_CONNECTED");
            return Setting("DYMO_PRINTERS").Select(n => new Printer { Name = n, IsConnected = connected.Contains(n) }).ToList();
        }

        /// <summary>
        /// collate, mirror, rollSelected, chainMarks and barcodeGraphsQuality are ignored. Nothing
        /// is printed: the label is written as a text file, and true is always returned once the
        /// printer is found.
        /// </summary>
        public bool PrintLabel(IDymoLabel label, string printerName, int copies, bool collate, bool mirror,
            int rollSelected, bool chainMarks, bool barcodeGraphsQuality)
        {
            if (!GetPrinters().Any(p => p.Name == printerName && p.IsConnected))
                throw new InvalidOperationException("Printer not found or not connected: " + printerName);
            string folder = Environment.GetEnvironmentVariable("DYMO_OUTPUT_DIR")
                ?? Path.Combine(Path.GetTempPath(), "DymoPrints");
            Directory.CreateDirectory(folder);
            string content = "Printer: " + printerName + Environment.NewLine
                + ((DymoLabel)label).Render() + "Copies: " + copies + Environment.NewLine;
            File.WriteAllText(Path.Combine(folder, DateTime.Now.ToString("yyyyMMdd_HHmmss_fff") + "_" + Guid.NewGuid().ToString("N") + ".txt"), content);
            return true;
        }
    }
}
