/*
 * Deserializes a JSON body holding one identity and two tokens; Newtonsoft fills each settable
 * property from its named key and leaves absent keys null.
 */
using Newtonsoft.Json;

namespace GarreNex.Content.HttpResponses.AuthorizationResponses
{
    public class ACSTokenApiResponse
    {
        [JsonProperty("adhocIdentityResponse")]
        public ACSIdentityResponse AdhocIdentityResponse { get; set; }

        [JsonProperty("adhocTokenResponse")]
        public ACSAccessToken AdhocTokenResponse { get; set; }

        [JsonProperty("teamsAccessToken")]
        public ACSAccessToken TeamsAccessToken { get; set; }
    }
}
