/*
 * Attaches a command and its parameter to a home selection item. The typed form uses
 * RelayCommand<T>, and the untyped form uses RelayCommand with an object parameter.
 */
using CommunityToolkit.Mvvm.Input;

namespace GarreNex.Models
{
    public class MenuHomeSelectionItem<T> : HomeSelectionItem
    {
        public  RelayCommand<T> Command { get; set; }
        
        public T Parameter { get; set; }
        
    }
    
    public class MenuHomeSelectionItem : HomeSelectionItem
    {
        public  RelayCommand Command { get; set; }
        
        public object Parameter{ get; set; }
        
    }
}
