/*
 * Maps Graph list items whose fields carry a check-in and check-out record, plus a paged wrapper
 * with @odata.nextLink. Properties marked NullValueHandling.Ignore are left out when they are null
 * during serialization, and left untouched when a JSON null is read. Unmarked properties such as
 * FirstName are written as null.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarreNex.Models.AzureApi
{
    public class GraphItem
    {
        public Fields fields { get; set; }
    }

    public class Fields
    {
        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string id { get; set; }

        public string Title { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Email { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string Company { get; set; }

        /// <summary>
        /// This property is not nullable, so it is always written, as DateTime.MinValue when it was
        /// never set.
        /// </summary>
        public DateTime CheckInDateTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string TitleCompany { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? CheckOutDateTime { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string PersonToInformAboutVisit { get; set; }

        [JsonProperty(NullValueHandling = NullValueHandling.Ignore)]
        public string AppointmentDateTime { get; set; }
    }
    
    
    public class GraphItems
    {
        public List<GraphItem> value { get; set; }

        [JsonProperty("@odata.nextLink")]
        public string nextLink { get; set; }
    }
}
