/*
 * Shapes a Graph change-notification subscription for Newtonsoft.Json. The lower-case property
 * names are the JSON keys exactly as written, since no attributes rename them.
 * GraphChatSubscriptions wraps a list response, whose items arrive under the value key.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;

namespace GarreNex.Models.AzureApi
{
    public class GraphChatSubscriptionPayload
    {
        public string id { get; set; }

        public string changeType { get; set; }

        public string notificationUrl { get; set; }

        public string resource { get; set; }

        public bool includeResourceData { get; set; }

        public string encryptionCertificate { get; set; }

        public string encryptionCertificateId { get; set; }

        public DateTimeOffset expirationDateTime { get; set; }

        public string clientState { get; set; }
    }

    public class GraphChatSubscriptions
    {
        public List<GraphChatSubscriptionPayload> value { get; set; }
    }
}
