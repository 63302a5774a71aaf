/*
 * Exposes strings from the Control resource set to XAML. ControlSettingExtension builds a one-way
 * Binding whose indexer path "[name]" resolves through the ControlSource singleton to
 * ResourceManager.GetString.
 */
using GarreNex.AppResources;
using System.Resources;
using System.Windows.Data;

namespace GarreNex
{
    public class ControlSource
    {
        private static readonly ControlSource instance = new ControlSource();

        public static ControlSource Instance => instance;

        private readonly ParentWindow _parentWindow = Switcher.pageSwitcher;
        private readonly ResourceManager resManager = Control.ResourceManager;
        /// <summary>
        /// An empty culture name gives the invariant culture, so lookups return the neutral
        /// resources whatever the UI culture is.
        /// </summary>
        System.Globalization.CultureInfo currentCulture = new System.Globalization.CultureInfo("");


        public string this[string key] => resManager.GetString(key, currentCulture);
    }

    public class ControlSettingExtension : Binding
    {
        public ControlSettingExtension(string name) : base("[" + name + "]")
        {
            this.Mode = BindingMode.OneWay;
            this.Source = ControlSource.Instance;
        }
    }
}
