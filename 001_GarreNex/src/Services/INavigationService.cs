/*
 * Moves the app to a destination, either plainly or with an array of parameters for it.
 */
namespace GarreNex.Services
{
    public interface INavigationService
    {
        void Navigate();
        void Navigate(object[] parameter);
    }
}
