/*
 * Maps a JSON object's communicationUserId field into a one-property immutable record.
 */
using Newtonsoft.Json;

namespace GarreNex.Content.HttpResponses.AuthorizationResponses
{
    public record ACSIdentityResponse(
        [property: JsonProperty("communicationUserId")] string CommunicationUserId);
}
