using Newtonsoft.Json;

namespace EducationCore.DtoModelsCore
{
    /// <summary>
    /// Reply of the token endpoint. RefreshTokenLifetime is in seconds, RefreshTokenExpiresIn in
    /// minutes; a server sends one of the two.
    /// </summary>
    public class DtoAuthToken
    {
        [JsonProperty("access_token")]
        public string AccessToken { get; set; }

        [JsonProperty("expires_in")]
        public int ExpiresIn { get; set; }

        [JsonProperty("refresh_token")]
        public string RefreshToken { get; set; }

        [JsonProperty("refresh_token_lifetime")]
        public int RefreshTokenLifetime { get; set; }

        [JsonProperty("refresh_token_expires_in")]
        public int RefreshTokenExpiresIn { get; set; }
    }
}
