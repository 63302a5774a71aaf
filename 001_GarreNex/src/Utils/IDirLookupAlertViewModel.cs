using CommunityToolkit.Mvvm.Input;
using GarreNex.Models;

namespace GarreNex.Utils
{
    /// <summary>A view model that opens the directory lookup and takes the contact picked in it.</summary>
    public interface IDirLookupAlertViewModel
    {
        RelayCommand<VideoContact> SelectContactCommand { get; }
        RelayCommand<string> OnSearchTypingCommand { get; }
    }
}
