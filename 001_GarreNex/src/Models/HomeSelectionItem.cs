using CommunityToolkit.Mvvm.ComponentModel;

namespace GarreNex.Models
{
    public abstract partial class HomeSelectionItem : ObservableObject
    {
        /// <summary>
        /// This object is set and used in Home view.
        /// </summary>
        public HomePageButtonLayout ButtonLayout { get; set; }

        /// <summary>
        /// The generator turns this field into a notifying ReceptionButtonWidth property, so the
        /// class must stay partial.
        /// </summary>
        [ObservableProperty]
        double receptionButtonWidth;

        [ObservableProperty]
        string textButton;

    }

}
