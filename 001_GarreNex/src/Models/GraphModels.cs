/*
 * Plain Newtonsoft.Json shapes for Microsoft Graph chats, chat members, chat messages and pages of
 * users, matched to JSON by property name.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace GarreNex.Models
{

    public class GraphChat
    {
        public string id { get; set; }

        // One of: oneOnOne, group, meeting
        public string chatType { get; set; }

        public GraphChatMember[] members { get; set; }

    }

    public class GraphChatMember
    {
        [JsonProperty("@odata.type")]
        public string odatatype { get; set; }
        public string[] roles { get; set; }

        [JsonProperty("user@odata.bind")]
        public string user { get; set; }
    }

    public class GraphChatMessage
    {
        public string id { get; set; }
        public GraphChatMessageBody body { get; set; }
    }

    public class GraphChatMessageBody
    {
        public string contentType { get; set; }
        public string content { get; set; }
    }

    public   class GraphUsers
    {
        public List<VideoContact> value { get; set; }

        /// <summary>
        /// Holds the URL of the next page of users; Graph omits it on the last page, which leaves
        /// it null.
        /// </summary>
        [JsonProperty("@odata.nextLink")]
        public string nextLink { get; set; }

    }
  
}
