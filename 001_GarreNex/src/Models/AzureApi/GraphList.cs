/*
 * Holds a Graph response listing lists, with each list's id and name under value.
 */
using System.Collections.Generic;

namespace GarreNex.Models.AzureApi
{
    
    public class GraphList
    {
        public List<RootListValue> value { get; set; }
    }
    public class RootListValue
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
