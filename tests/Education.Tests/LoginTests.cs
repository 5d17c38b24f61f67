/*
 * Exercises login in-process, calling DataManagerComp's auth manager through
 * WebServiceFixture.LoginAsync against a classic and an ECS server that the shared fixture starts.
 * Each theory logs in first and then reads the token and user back from the singleton
 * DataManagerComp.Instance, so the results depend on the global state LoginAsync leaves behind.
 */
using System;
using System.Threading.Tasks;
using Education.DataController;
using Education.Exceptions;
using Education.Helpers;
using EducationCore.DataControllerCore;
using Xunit;

namespace Education.Tests
{
    /// <summary>
    /// Login through DataManagerComp and its auth manager, as LoginPage joins them.
    /// </summary>
    [Collection("App")]
    public class LoginTests
    {
        private readonly WebServiceFixture _fixture;

        public LoginTests(WebServiceFixture fixture)
        {
            _fixture = fixture;
        }

        [Theory]
        [InlineData("classic")]
        [InlineData("ecs")]
        public async Task LoginGivesTokensAndTheServersUser(string generation)
        {
            var server = _fixture.Server(generation);

            // LoginAsync yields an empty string on success; a refused login throws instead, as the
            // next test shows.
            Assert.Equal(string.Empty, await WebServiceFixture.LoginAsync(server, "ben.koch", "Start123!"));

            // UseECS is set from what GetUsedService detects at the server URL, so it must match
            // the requested generation.
            Assert.Equal(generation == "ecs", Settings.UseECS);
            var auth = DataManagerComp.Instance.EsAuthManager;
            // With false the stored token is returned as it is; the expiry test shows it is then
            // empty rather than renewed.
            Assert.NotEmpty(await auth.GetAuthTokenAsync(false));
            var user = await auth.GetAuthUserAsync();
            Assert.Equal("ben.koch", user.Username);
            Assert.Equal("0d3c8f2e-5b1a-4c7e-9f10-2a6b8e4d1c02", user.Eskey);
            Assert.Equal("7a1e4b90-3c2d-4e8f-a5b6-c7d8e9f00102", user.KontaktEskey);
            // The seeded ben.koch account is flagged for a password change, which is also why
            // StartTests sees ChangePasswordPage for him.
            Assert.True(user.PasswordChangeNeeded);
            Assert.NotNull(DataManagerComp.Instance.EsWsManager);
            Assert.Equal(202005, Settings.CurrentApiVersion);
        }

        [Theory]
        [InlineData("classic")]
        [InlineData("ecs")]
        public async Task WrongPasswordIsRefusedAsInvalidLoginData(string generation)
        {
            var server = _fixture.Server(generation);

            await Assert.ThrowsAsync<esNotValidLoginDataException>(() => WebServiceFixture.LoginAsync(server, "anna.berger", "wrong"));
            // LoginAsync logs out before checking, so no token from an earlier test survives the
            // refusal.
            Assert.Equal(string.Empty, await DataManagerComp.Instance.EsAuthManager.GetAuthTokenAsync());
        }

        [Theory]
        [InlineData("classic")]
        [InlineData("ecs")]
        public async Task ExpiredAccessTokenIsRenewedWithTheRefreshToken(string generation)
        {
            // A lifetime under the client's 120 s margin makes the token count as expired at once.
            var server = _fixture.Server(generation, tokenSeconds: 100);
            Assert.Equal(string.Empty, await WebServiceFixture.LoginAsync(server, "anna.berger", "Start123!"));
            var auth = DataManagerComp.Instance.EsAuthManager;
            Assert.Equal(string.Empty, await auth.GetAuthTokenAsync(false));

            // Without the argument an expired token is renewed with the refresh token.
            var renewed = await auth.GetAuthTokenAsync();

            Assert.NotEmpty(renewed);
            // At 100 s, below the 120 s margin, even the renewed token counts as expired, so the
            // next call renews again and returns a different token.
            Assert.NotEqual(renewed, await auth.GetAuthTokenAsync());
            Assert.Equal("anna.berger", (await auth.GetAuthUserAsync()).Username);
        }
    }
}
