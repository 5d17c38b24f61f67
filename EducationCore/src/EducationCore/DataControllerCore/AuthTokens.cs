/*
 * Holds an access token and a refresh token as strings, each paired with its own DateTimeOffset
 * property.
 */
using System;

namespace EducationCore.DataControllerCore
{

    public class AuthTokens
    {
        public AuthTokens()
        {
        }

        public string AccessToken { get; set; }

        public DateTimeOffset AccessTokenGueltigBis { get; set; }

        public string RefreshToken { get; set; }

        public DateTimeOffset RefreshTokenGueltigBis { get; set; }
    }
}
