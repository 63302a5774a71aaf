/*
 * Pairs a content view model with a header view model and fixes the backdrop colour and opacity
 * once, at construction, from the interface settings. An existing background image file gets a
 * black overlay at 0.55 opacity. Otherwise the configured colour, or a fixed hex fallback when
 * none is set, is used at full opacity.
 */
using System;
using System.IO;
using Microsoft.UI.Dispatching;

using CommunityToolkit.Mvvm.ComponentModel;

using GarreNex.Utils;

namespace GarreNex.ViewModels
{
    public partial class LayoutViewModel : BaseViewModel
    {
        public BaseViewModel ContentViewModel { get; }

        [ObservableProperty]
        private HeaderViewModel _headerViewModel;

        [ObservableProperty]
        private string _bgColor;

        [ObservableProperty]
        private double _bgColorOpacity;

        public LayoutViewModel(
            IServiceProvider serviceProvider,
            BaseViewModel contentViewModel,
            HeaderViewModel headerViewModel) : base(serviceProvider)
        {
            ContentViewModel = contentViewModel;
            HeaderViewModel = headerViewModel;
            setBackgroundColorLayout();
        }

        public override void Dispose()
        {
            // The children are disposed before base.Dispose, and the null-conditional calls
            // tolerate a null content or header passed to the constructor.
            ContentViewModel?.Dispose();
            HeaderViewModel?.Dispose();
            base.Dispose();
        }

        void setBackgroundColorLayout()
        {
            // get theme background image
            if (!String.IsNullOrEmpty(SettingStore.InterfaceSettings.BackgroundImage) && File.Exists(SettingStore.InterfaceSettings.BackgroundImage))
            {
                this.BgColor = "Black";
                this.BgColorOpacity = 0.55;
            }
            else
            {
                // get theme background color
                if (String.IsNullOrEmpty(SettingStore.InterfaceSettings.BackgroundColor))
                {
                    this.BgColor = "#e0e2e2";
                }
                else
                {
                    this.BgColor = SettingStore.InterfaceSettings.BackgroundColor;
                }

                this.BgColorOpacity = 1;
            }
        }
    }
}
