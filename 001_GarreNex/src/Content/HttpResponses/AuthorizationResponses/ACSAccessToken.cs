using Newtonsoft.Json;
using System;

namespace GarreNex.Content.HttpResponses.AuthorizationResponses
{
    // Token related
    public record ACSAccessToken(
        [property: JsonProperty("token")] string Token,
        [property: JsonProperty("expiresOn")] DateTimeOffset ExpiresOn);
}
