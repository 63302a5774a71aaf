/*
 * Holds the id and name read from a Graph site response.
 */
namespace GarreNex.Models.AzureApi
{
    public class GraphSite
    {
        public string id { get; set; }
        public string name { get; set; }
    }
}
