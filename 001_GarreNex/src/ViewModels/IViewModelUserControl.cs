namespace GarreNex.ViewModels
{
    /// <summary>A view that shows one view model, set by ViewModelToView.</summary>
    public interface IViewModelUserControl<T> where T : BaseViewModel
    {
        T ViewModel { get; set; }
    }
}
