/*
 * Holds one page of a Graph group list: each group's id and displayName, plus the @odata.nextLink
 * URL, which stays null on the last page.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarreNex.Models.AzureApi
{
    public class GraphGroup
    {
        public List<GraphGroupRootValue> value { get; set; }

        [JsonProperty("@odata.nextLink")] 
        public string nextLink { get; set; }
    }
    
    
    public class GraphGroupRootValue
    {
        public string id { get; set; }
        public string displayName { get; set; }
    }
}
