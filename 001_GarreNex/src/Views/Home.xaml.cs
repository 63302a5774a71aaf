/*
 * Sizes a home screen's intro media and its menu buttons to fit the current space. On load, a
 * video intro subscribes to playback state changes. The first change reads the video's natural
 * size, falling back to configured values, then detaches the handler on the UI thread and fits the
 * video. An image intro records its pixel size when it opens and fits itself. Every resize of the
 * root grid picks a side-by-side or stacked layout, refits the media from the stored size, then
 * splits the menu panel width among the buttons.
 */
using System;
using Windows.Foundation;
using Windows.Media.Playback;
using Microsoft.UI;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.UI.Xaml.Input;
using Microsoft.UI.Xaml.Media;
using Microsoft.UI.Xaml.Navigation;
using WinRT.Interop;

using GarreNex.Utils;
using GarreNex.ViewModels;
using GarreNex.Services;
using Windows.Media.Core;
using Microsoft.UI.Dispatching;
using GarreNex.Store;
using GarreNex.Models;

namespace GarreNex.Views
{
    public sealed partial class Home : UserControl, IViewModelUserControl<HomeViewModel>
    {
        /// <summary>
        /// Last known media dimensions, shared between the media handlers and the resize handler;
        /// they stay zero until a size is read, giving a NaN ratio in calMediaSize, which then
        /// falls to its branch that fills the whole area.
        /// </summary>
        private double vidWidth;
        private double vidHeight;
        private double imgWidth;
        private double imgHeight;
        /// <summary>
        /// Captured in the constructor, which runs on the UI thread, so playback callbacks that
        /// arrive on another thread can queue UI work back onto it.
        /// </summary>
        private DispatcherQueue dispatcher;

        public Home()
        {
            this.InitializeComponent();
            grdRoot.SizeChanged += grdRoot_SizeChanged;
            this.Loaded += Home_Loaded;
            this.dispatcher = DispatcherQueue.GetForCurrentThread();
        }

        /// <summary>
        /// Starts from the configured resolution and overrides it with the session's natural size
        /// only when the height is nonzero, since zero means the size is not known yet.
        /// </summary>
        void MediaPlayerElement_CurrentStateChanged(MediaPlaybackSession sender, Object args)
        {
            vidWidth = ViewModel.SettingStore.InterfaceSettings.HomePageVideoIntroResolutionWidth;
            vidHeight = ViewModel.SettingStore.InterfaceSettings.HomePageVideoIntroResolutionHeight;
            if (sender is MediaPlaybackSession session && session.NaturalVideoHeight != 0)
            {
                vidWidth = session.NaturalVideoWidth;
                vidHeight = session.NaturalVideoHeight;
            }
            else
            {
                LoggingManager.log.Error("Could not fetch Main page Video resolution, fall back to values in interface.xml, Please update file to match video resolution for proper display");
            }

            // Detaching the handler and resizing both run in the queued callback so the element is
            // touched on the UI thread; once detached, later state changes such as each loop
            // restart no longer recompute the size.
            this.dispatcher.TryEnqueue(() =>
            {
                mediaIntroPlayer.MediaPlayer.PlaybackSession.PlaybackStateChanged -= MediaPlayerElement_CurrentStateChanged;
                calMediaSize(vidWidth, vidHeight);
            });
        }

        private void Home_Loaded(object sender, RoutedEventArgs e)
        {
            // Only a video intro needs the playback hook; an image gets its size from
            // imgIntro_ImageOpened instead.
            if (this.ViewModel.IsMediaIntroVideo)
            {
                this.mediaIntroPlayer.MediaPlayer.PlaybackSession.PlaybackStateChanged += MediaPlayerElement_CurrentStateChanged;
                this.mediaIntroPlayer.MediaPlayer.IsLoopingEnabled = true;

            }

        }

        private void grdRoot_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            // Width strictly greater than height counts as wide; a square grid takes the stacked
            // branch.
            if (this.grdRoot.ActualWidth > this.grdRoot.ActualHeight)
            {

                this.ViewModel.GrdMainLayoutRowDefCount = 1;
                this.ViewModel.GrdMainLayoutColDefCount = 2;
                this.ViewModel.GrdMainLayoutStarCols = "0-1,1-1";
                this.ViewModel.GrdMainLayoutStarRows = "0-1";
                this.ViewModel.GrdMainLayoutScrollSectionRowIndex = 0;
                this.ViewModel.GrdMainLayoutScrollSectionColIndex = 1;
                // In the wide layout the menu panel gets half the root width; in the stacked
                // layout below it gets the full width, and calButtonWidth divides that value.
                this.ViewModel.GrdPanelMenuWidth = this.grdRoot.ActualWidth / 2;
            }
            else
            {
                this.ViewModel.GrdMainLayoutRowDefCount = 2;
                this.ViewModel.GrdMainLayoutColDefCount = 1;
                this.ViewModel.GrdMainLayoutStarCols = "0-1";
                this.ViewModel.GrdMainLayoutStarRows = "0-1.3,1-1.5";
                this.ViewModel.GrdMainLayoutScrollSectionRowIndex = 1;
                this.ViewModel.GrdMainLayoutScrollSectionColIndex = 0;
                this.ViewModel.GrdPanelMenuWidth = this.grdRoot.ActualWidth;
            }

            // Reuses the stored dimensions so a resize refits the media without reading it again.
            if (ViewModel.IsMediaIntroVideo)
            {
                calMediaSize(this.vidWidth, this.vidHeight);
            }
            else
            {
                calMediaSize(this.imgWidth, this.imgHeight);

            }
            // Must follow the layout branch, because it reads the GrdPanelMenuWidth just set.
            calButtonWidth(this.ViewModel.GrdPanelMenuWidth);
        }


        void calCaltenoLayoutItem(double buttonWidth, HomeSelectionItem homeSelectionItem)
        {
            // The sizes below apply only to HomePageButtonCaltenoLayout buttons; the default
            // layout needs none.
            if (this.ViewModel.IsDefaultMenuLayout)
                return;

            // Example: with HomePageButtonHeight 130 and buttonWidth 200 the inner area is 100 by
            // 170, the tint is 75 by 127.5 placed at top 25 and left 42.5, and the border is 80 by
            // 130.
            HomePageButtonCaltenoLayout homePageButtonCaltenoLayout = homeSelectionItem.ButtonLayout as HomePageButtonCaltenoLayout;

            float homepagebuttonHeight = ViewModel.SettingStore.InterfaceSettings.HomePageButtonHeight - 30; // compute values after removing margins (15 top and bottom)
            double homepagebuttonWidth = buttonWidth - 30; // compute values after removing margins (15 on left and right)
            homePageButtonCaltenoLayout.BgTintWidth = homepagebuttonWidth * 3 / 4;
            homePageButtonCaltenoLayout.BgTintHeight = homepagebuttonHeight * 3 / 4;
            homePageButtonCaltenoLayout.BgTintCanvasTop = homepagebuttonHeight - homePageButtonCaltenoLayout.BgTintHeight;
            homePageButtonCaltenoLayout.BgTintCanvasLeft = homepagebuttonWidth - homePageButtonCaltenoLayout.BgTintWidth;
            homePageButtonCaltenoLayout.BorderHeight = homepagebuttonHeight - 20;
            homePageButtonCaltenoLayout.BorderWidth = homepagebuttonWidth - 40;
        }

        /// <summary>
        /// Called with the panel width on every resize; every button width is derived from it.
        /// </summary>
        void calButtonWidth(double parentGridWidth)
        {

            double actualSettingPanelleftrightMargin = this.StyledGrid.Padding.Right + this.StyledGrid.Padding.Left;
            // Example: a 600 wide panel with 20 padding on each side leaves 560 for the buttons.
            double gridHomeSelectWidth = parentGridWidth - actualSettingPanelleftrightMargin;

            // Counts which of the three registration buttons exist, then gives the buttons shown
            // in one row half the width each and a button alone in its row the full width.
            if (ViewModel.SettingStore.AppSettings.ShowRegistration)
            {
                int iter = 0;
                if (ViewModel.registerItem != null)
                {
                    iter++;
                }
                if (ViewModel.checkoutItem != null)
                {
                    iter++;
                }
                if (ViewModel.preRegisterItem != null)
                {
                    iter++;
                }
                if (iter == 3)
                {
                    // With all three present, register and checkout share a row and pre-register
                    // takes a full row; with 560 available that is 280, 280 and 560.
                    ViewModel.registerItem.ReceptionButtonWidth = ViewModel.checkoutItem.ReceptionButtonWidth = gridHomeSelectWidth / 2;
                    ViewModel.preRegisterItem.ReceptionButtonWidth = gridHomeSelectWidth;

                    calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.registerItem);
                    calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.checkoutItem);
                    calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.preRegisterItem);
                }

                else if (iter == 2)
                {
                    if (ViewModel.registerItem == null)
                    {
                        ViewModel.checkoutItem.ReceptionButtonWidth = ViewModel.preRegisterItem.ReceptionButtonWidth = gridHomeSelectWidth / 2;
                        calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.checkoutItem);
                        calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.preRegisterItem);

                    }
                    else if (ViewModel.checkoutItem == null)
                    {
                        ViewModel.registerItem.ReceptionButtonWidth = ViewModel.preRegisterItem.ReceptionButtonWidth = gridHomeSelectWidth / 2;
                        calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.registerItem);
                        calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.preRegisterItem);


                    }
                    else if (ViewModel.preRegisterItem == null)
                    {
                        ViewModel.registerItem.ReceptionButtonWidth = ViewModel.checkoutItem.ReceptionButtonWidth = gridHomeSelectWidth / 2;
                        calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.registerItem);
                        calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.checkoutItem);

                    }
                }
                else if (iter == 1)
                {
                    if (ViewModel.registerItem != null)
                    {
                        ViewModel.registerItem.ReceptionButtonWidth = gridHomeSelectWidth;
                        calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.registerItem);

                    }

                    else if (ViewModel.checkoutItem != null)
                    {
                        ViewModel.checkoutItem.ReceptionButtonWidth = gridHomeSelectWidth;
                        calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.checkoutItem);
                    }
                    else if (ViewModel.preRegisterItem != null)
                    {
                        ViewModel.preRegisterItem.ReceptionButtonWidth = gridHomeSelectWidth;
                        calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.preRegisterItem);
                    }
                }
            }
            // Info and lookup form their own row, split in half when both exist or full width when
            // only one does; with neither, nothing is set.
            if (ViewModel.infoItem != null && ViewModel.lookupItem != null)
            {
                ViewModel.infoItem.ReceptionButtonWidth = ViewModel.lookupItem.ReceptionButtonWidth = gridHomeSelectWidth / 2;
                calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.infoItem);
                calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.lookupItem);
            }
            else if (ViewModel.infoItem != null && ViewModel.lookupItem == null)
            {
                ViewModel.infoItem.ReceptionButtonWidth = gridHomeSelectWidth;
                calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.infoItem);
            }
            else if (ViewModel.infoItem == null && ViewModel.lookupItem != null)
            {
                ViewModel.lookupItem.ReceptionButtonWidth = gridHomeSelectWidth;
                calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.lookupItem);
            }

            // The last SettingContacts.Count items of HomeSelectionItems are treated as contact
            // buttons; with no contacts the loop does not run.
            int remainingCount = ViewModel.HomeSelectionItems.Count - ViewModel.SettingStore.AppSettings.SettingContacts.Count;
            for (int index = remainingCount; index < ViewModel.HomeSelectionItems.Count; index++)
            {
                // A contact gets the full width only when it is the single one; otherwise each
                // gets half, so with three contacts all three get half.
                if (index == ViewModel.HomeSelectionItems.Count - 1 && index == remainingCount)
                {
                    ViewModel.HomeSelectionItems[index].ReceptionButtonWidth = gridHomeSelectWidth;
                    calCaltenoLayoutItem(gridHomeSelectWidth, ViewModel.HomeSelectionItems[index]);
                }
                else
                {
                    ViewModel.HomeSelectionItems[index].ReceptionButtonWidth = gridHomeSelectWidth / 2;
                    calCaltenoLayoutItem(gridHomeSelectWidth / 2, ViewModel.HomeSelectionItems[index]);
                }
            }
        }
        /// <summary>
        /// Fits the media inside the info section minus the header's height and vertical margins,
        /// keeping its aspect ratio. The media fills whichever dimension is limiting.
        /// </summary>
        private void calMediaSize(double oriMediaWidth, double oriMediaHeight)
        {
            var fixedW = this.grdSectionCompInfo.ActualWidth;
            var fixedH = this.grdSectionCompInfo.ActualHeight - this.tblHeader.ActualHeight - this.tblHeader.Margin.Top - this.tblHeader.Margin.Bottom;
            var videoRatio = oriMediaWidth / oriMediaHeight;
            var parentScreenRatio = fixedW / fixedH;

            double finalHeight;
            double finalWidth;
            if (videoRatio > parentScreenRatio)
            {
                finalWidth = fixedW;
                finalHeight = (finalWidth / oriMediaWidth) * oriMediaHeight;
            }
            else if (videoRatio < parentScreenRatio)
            {
                finalHeight = fixedH;
                // Example: an 800 by 400 area has ratio 2 and a 1920 by 1080 video about 1.78, so
                // the height is fixed at 400 and the width becomes 400 / 1080 * 1920, about 711.
                finalWidth = (finalHeight / oriMediaHeight) * oriMediaWidth;
            }
            else
            {
                finalHeight = fixedH;
                finalWidth = fixedW;
            }
            ViewModel.MediaIntroWidth = finalWidth;
            ViewModel.MediaIntroHeight = finalHeight;
        }
        /// <summary>
        /// Dereferenced without a null check by the load, resize and media handlers, so it has to
        /// be assigned before those events fire.
        /// </summary>
        public HomeViewModel ViewModel { get; set; }

        void imgIntro_ImageOpened(object sender, RoutedEventArgs e)
        {
            if (ViewModel.IsMediaIntroVideo)
                return;

            // Stores the bitmap's pixel size in the shared fields so that later resizes in
            // grdRoot_SizeChanged can refit the image.
            this.imgWidth = (this.imgIntro.ImageSource as Microsoft.UI.Xaml.Media.Imaging.BitmapImage).PixelWidth;
            this.imgHeight = (this.imgIntro.ImageSource as Microsoft.UI.Xaml.Media.Imaging.BitmapImage).PixelHeight;
            calMediaSize(imgWidth, imgHeight);
        }


    }
}
