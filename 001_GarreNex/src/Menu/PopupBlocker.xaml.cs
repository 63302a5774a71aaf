using MahApps.Metro.Controls.Dialogs;
using System;
using System.Configuration;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

namespace GarreNex.Menu
{
    /// <summary>
    /// This class is a dialog that  serves two purposes:
    /// 1) It is the overlay that is displayed when a video call ends.
    /// 2) It is also the overlay that is displayed to block the main menu from being interacted with when a video call is ongoing.
    /// </summary>
    public partial class PopupBlocker : BaseMetroDialog, System.ComponentModel.INotifyPropertyChanged
    {
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;
        public void OnPropertyChanged(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
            }
        }

        private ParentWindow thisParent;
        public ParentWindow ThisParent
        {
            get { return this.thisParent; }
        }

        private string _loadingGifPath;
        public string LoadingGifPath
        {
            get
            { return _loadingGifPath; }
            set
            {
                // The setter raises PropertyChanged so the bound image reloads when the path
                // changes.
                _loadingGifPath = value;
                OnPropertyChanged("LoadingGifPath");
            }
        }
        
        /// <summary>
        /// Field initializers run before the constructor, so the path is ready when LoadingGifPath
        /// is set below.
        /// </summary>
        private string _in_a_call_gif = AppDomain.CurrentDomain.BaseDirectory + System.Configuration.ConfigurationManager.AppSettings["InAcallGif"];



        public PopupBlocker()
        {
            InitializeComponent();
            // The XAML binds the image Source to LoadingGifPath, which resolves against this
            // dialog.
            this.DataContext = this;
            // Takes the pageSwitcher value at construction; a later change to it is not seen here.
            this.thisParent = Switcher.pageSwitcher;

            LoadingGifPath = _in_a_call_gif;
        }


    }
}
