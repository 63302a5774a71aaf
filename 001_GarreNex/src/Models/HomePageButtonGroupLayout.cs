/*
 * Groups the six home-page button layouts of one style, and the concrete default and calteno
 * groups fix the layout type T. Lookup and validation both use reflection over the group's public
 * properties rather than naming each button.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Xml.Serialization;
using GarreNex.Utils;

namespace GarreNex.Models;

public class HomePageButtonDefaultGroup : BaseHomePageButtonGroup<HomePageButtonDefaultLayout>
{
   
}

public class HomePageButtonCaltenoGroup : BaseHomePageButtonGroup<HomePageButtonCaltenoLayout>
{
   
}

public abstract class BaseHomePageButtonGroup<T> : IButtonLayoutService
    where T:HomePageButtonLayout
{
    [XmlElement] public T HomePageRegisterButton { get; set; }
    [XmlElement] public T HomePageCheckoutButton { get; set; }
    [XmlElement] public T HomePageInfoButton { get; set; }
    [XmlElement] public T HomePageLookupButton { get; set; }
    [XmlElement] public T HomePageReceptionButton { get; set; }
    [XmlElement] public T HomePagePreRegisterButton { get; set; }
    
    /// <summary>
    /// The name must match exactly, so "HomePageInfoButton" returns that layout and "Info" returns
    /// null; a property whose value is null also yields null.
    /// </summary>
    public HomePageButtonLayout getLayoutObject(string buttonPropertyName)
    {
        var prop = this.GetType().GetProperties().FirstOrDefault(p => p.Name == buttonPropertyName);

        return prop !=null ? prop.GetValue(this) as T : null;
    }

    public void isAnyElementHasNullOrEmpty()
    {
        // Null buttons are skipped; the method throws only when a button is present and
        // FnHelpers.IsAnyNullOrEmpty reports true for it.
        if(this.GetType().GetProperties()
            .Where(p => p.PropertyType == typeof(T))
            .Select(p => p.GetValue(this))
            .Any(value => value != null && FnHelpers.IsAnyNullOrEmpty(value)))
        {
            throw new GarreNexException($"{this.ToString()} in interface.xml is incorrect or missing some values.");
        }
    }
}
