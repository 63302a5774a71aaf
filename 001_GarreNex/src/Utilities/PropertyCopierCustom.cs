/*
 * Copies only hidden state between objects: each parent property whose value is a Visibility other
 * than Visible sets the same-named child property to false. Visible values and values of any other
 * type are ignored.
 */
using System.Reflection;
using System.Windows;

namespace GarreNex.Utilities
{
    public class PropertyCopierCustom<TParent, TChild> where TParent : class 
        where TChild : class
    {
        public static void Copy(TParent parent, TChild child)
        {
            // GetType reads the runtime types, so properties declared on derived classes are
            // included.
            var parentProperties = parent.GetType().GetProperties();
            var childProperties = child.GetType().GetProperties();

            foreach (var parentProperty in parentProperties)
            {
                foreach (var childProperty in childProperties)
                {
                    if (parentProperty.Name == childProperty.Name)
                    {
                        var parentValue = parentProperty.GetValue(parent);

                        if(parentValue is Visibility)
                        {
                            Visibility visibility = (Visibility) parentValue;
                            if(visibility != Visibility.Visible)
                            {
                                childProperty.SetValue(child, false);
                            }
                        }
                        


                        // Names are unique among public properties, so the inner search stops at
                        // the first match.
                        break;
                    }
                }
            }
        }
    }
}
