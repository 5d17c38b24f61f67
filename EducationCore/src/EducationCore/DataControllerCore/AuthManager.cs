using Akavache;
using Education.Core.Resources;
using Education.Exceptions;
using EducationCore.DtoModelsCore;
using System;
using System.Collections.Generic;
using System.Reactive;
using System.Reactive.Threading.Tasks;
using System.Threading.Tasks;

namespace EducationCore.DataControllerCore
{
    /// <summary>
    /// manages the Authentication against esWebServices
    /// </summary>
    public class AuthManager
    {
        private const string AuthTokensCacheKey = "21B54921-20A4-4963-7777-BBCAFCF28846";

        private const string AuthUsernameCacheKey = "21B54921-20A4-4963-8888-BBCAFCF28846";

        private const string AuthServerCacheKey = "21B54921-20A4-4963-9999-BBCAFCF28846";

        private AuthTokens _authTokens;

        private AuthUser _authUser;

        private bool _isRefreshingAuthToken;

        private bool _freshUserRequested;


        /// <summary>
        /// Checks the user credentials and stores the allocated token locally
        /// to be used in all further communication with esWebServices
        /// </summary>
        /// <param name="authSettings">the entered credentials</param>
        /// <returns>empty string or error message</returns>
        public async Task<string> CheckAuthSettingsAsync(AuthSettings authSettings)
        {
            var dataManager = DataManagerCore.Instance;

            if (!DataManagerCore.IsConnected())
                return TextResources.PrüfungNichtMöglichInternetVerbindungPrüfen;

            // A failure in the web service call propagates to the caller. In that case nothing is
            // cached and the server URL is not saved.
            var dtoToken = await dataManager.EsWSManager.GetAuthTokenAsync(authSettings).ConfigureAwait(false);

            _authTokens = MapDtoToken2Lokal(dtoToken);

            // Tokens are saved before the server URL. If saving the URL fails, valid tokens are
            // already cached.
            await SaveAuthTokensAsync(_authTokens).ConfigureAwait(false);

            await dataManager.SaveServerUrlAsync(authSettings.ServerUrl).ConfigureAwait(false);

            return string.Empty;
        }


        public async Task<string> CheckActiveInternetConnectionAsync()
        {
            if (!DataManagerCore.IsConnected())
                return TextResources.PrüfungNichtMöglichInternetVerbindungPrüfen;

            return string.Empty;
        }

        public void FreshUserRequested(bool freshUserRequested)
        {
            _freshUserRequested = freshUserRequested;
        }


        public async Task<string> CheckServerUrlAsync(string user, string serverUrl)
        {
            var dataManager = DataManagerCore.Instance;

            if (!DataManagerCore.IsConnected())
                return TextResources.PrüfungNichtMöglichInternetVerbindungPrüfen;

            await dataManager.EsWSManager.CheckServerUrlAsync(user, serverUrl).ConfigureAwait(false);

            return string.Empty;
        }

        /// <summary>
        /// map the temporary Dto token to lokal class and calculate the expiring date / time 
        /// </summary>
        /// <param name="dtoToken">temporary dto token</param>
        /// <returns>lokal object, used in output</returns>
        private static AuthTokens MapDtoToken2Lokal(DtoAuthToken dtoToken)
        {
            // A RefreshTokenLifetime of zero selects the other formula, where
            // RefreshTokenExpiresIn is read as minutes, not seconds. Both formulas take 120 off.
            // For example, ExpiresIn 3600 gives an access token that is treated as valid for 3480
            // seconds from now.
            if (dtoToken.RefreshTokenLifetime == 0)
                return new AuthTokens
            {
                AccessToken = dtoToken.AccessToken,
                AccessTokenGueltigBis = DateTimeOffset.UtcNow.AddSeconds(dtoToken.ExpiresIn - 120),
                RefreshToken = dtoToken.RefreshToken,
                RefreshTokenGueltigBis = DateTimeOffset.UtcNow.AddMinutes(dtoToken.RefreshTokenExpiresIn - 120)
            };

            // else we calculate the expiring date / time for the refresh token seperatly
            return new AuthTokens
            {
                AccessToken = dtoToken.AccessToken,
                AccessTokenGueltigBis = DateTimeOffset.UtcNow.AddSeconds(dtoToken.ExpiresIn - 120),
                RefreshToken = dtoToken.RefreshToken,
                RefreshTokenGueltigBis = DateTimeOffset.UtcNow.AddSeconds(dtoToken.RefreshTokenLifetime - 120)
            };
        }

        /// <summary>
        /// delete user credentials and note in local secured CacheDb
        /// </summary>
        public async Task LogoutAsync()
        {
            // first invalidate the Token Sent
            await BlobCache.UserAccount.InsertObject("token_sent", false).ToTask().ConfigureAwait(false);

            // delete the local stored tokens
            await SaveAuthTokensAsync(null).ConfigureAwait(false); 

            // delete the local cached username
            await SaveAuthUsernameAsync(null).ConfigureAwait(false);

            // The in-memory copies are cleared after the cache. Without this, GetAuthTokenAsync
            // would keep serving tokens from memory after logout.
            _authTokens = null;

            _authUser = null;

            _freshUserRequested = false;

            // This clears a refresh flag that may have been left set, so the next login can start
            // a refresh.
            _isRefreshingAuthToken = false;
        }

        /// <summary>
        /// Save the username to local BlobCache (Akavache)
        /// this will stay forever there until overwritten
        /// </summary>
        /// <param name="authUsername">lowercase username to store</param>
        public async Task<Unit> SaveAuthUsernameAsync(string authUsername)
        {
            // The entry expires 20 years from now in local time, which in practice keeps it until
            // it is overwritten.
            return await BlobCache.UserAccount.InsertObject(AuthUsernameCacheKey
                                          , authUsername
                                          , DateTime.Now.AddYears(20)).ToTask().ConfigureAwait(false);
        }

        /// <summary>
        /// Save the server to local BlobCache (Akavache)
        /// this will stay forever there until overwritten
        /// </summary>
        /// <param name="authServer">lowercase server to store</param>
        public async Task<Unit> SaveAuthServerAsync(string authServer)
        {
            return await BlobCache.UserAccount.InsertObject(AuthServerCacheKey
                                          , authServer
                                          , DateTime.Now.AddYears(20)).ToTask().ConfigureAwait(false);
        }

        /// <summary>
        /// stores the access token alongwith the refresh token just can be stored together in the local CacheDb
        /// </summary>
        /// <param name="authTokens">containing the AccessToken and RefreshToken including their expiring dates</param>
        /// <returns>Unit to fullfill Akavache requirements</returns>
        private static async Task<Unit> SaveAuthTokensAsync(AuthTokens authTokens)
        {
            //erase the locally cached tokens if no tokens submitted
            if (authTokens == null)
            {
                // Invalidating a key that is absent may raise KeyNotFoundException. That case
                // counts as already erased.
                try
                {
                    return await BlobCache.UserAccount.Invalidate(AuthTokensCacheKey).ToTask().ConfigureAwait(false);
                }
                catch (KeyNotFoundException)
                {
                    return new Unit();
                }
            }

            // calculate longer expires date
            return await BlobCache.UserAccount.InsertObject(AuthTokensCacheKey
                                          , authTokens
                                          , authTokens.AccessTokenGueltigBis > authTokens.RefreshTokenGueltigBis ? authTokens.AccessTokenGueltigBis : authTokens.RefreshTokenGueltigBis)
                                          .ToTask().ConfigureAwait(false);
        }


        /// <summary>
        /// get the locally cached auth tokens (AccessToken and RefreshToken)
        /// from the local CacheDb
        /// </summary>
        /// <returns>AuthTokenCache data object</returns>
        private static async Task<AuthTokens> GetAuthTokensAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<AuthTokens>(AuthTokensCacheKey).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// get the locally stored username on successfull login
        /// </summary>
        /// <returns>lowercase username as stored locally</returns>
        public async Task<string> GetAuthUsernameAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<string>(AuthUsernameCacheKey).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// get the locally stored server on successfull login
        /// </summary>
        /// <returns>lowercase server as stored locally</returns>
        public async Task<string> GetAuthServerAsync()
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<string>(AuthServerCacheKey).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// get the casched user info for username
        /// </summary>
        /// <param name="userName">the username</param>
        /// <returns>the corresponding cache key</returns>
        private static string GetCacheKeyAuthUserInfo(string userName)
        {
            // Keys are built from the lower-cased name, so the same user with different casing
            // maps to one cache entry. A null userName throws NullReferenceException here.
            return string.Format("cache_usr_info_{0}", userName.ToLower());
        }

        /// <summary>
        /// gets the user info from cache for a specific username
        /// </summary>
        /// <param name="userName">the username (ToLower will be stored in BlobCache)</param>
        /// <returns>cached user info for userName</returns>
        internal async Task<AuthUser> GetAuthUserInfoFromCacheAsync(string userName)
        {
            try
            {
                return await BlobCache.UserAccount.GetObject<AuthUser>(GetCacheKeyAuthUserInfo(userName)).ToTask().ConfigureAwait(false);
            }
            catch (KeyNotFoundException)
            {
                return null;
            }
        }

        /// <summary>
        /// saves the  the user info in cache for a specific username
        /// </summary>
        /// <param name="authUser">authUser</param>
        /// <returns>cached user info for userName</returns>
        internal async Task<Unit> SaveAuthUserInfoInCacheAsync(AuthUser authUser)
        {
                // authUser.Username must not be null, because the cache key is derived from it.
                return await BlobCache.UserAccount.InsertObject(GetCacheKeyAuthUserInfo(authUser.Username)
                                              , authUser
                                              , DateTime.Now.AddYears(20)).ToTask().ConfigureAwait(false);
        }

        /// <summary>
        /// gets the locally stored RefreshToken if it is still valid
        /// </summary>
        /// <returns>empty string or RefreshToken</returns>
        internal async Task<string> GetRefreshTokenAsync()
        {
            // Memory is checked first and the cache is read only when memory is empty. After a
            // refresh, _authTokens is the value used.
            if (_authTokens == null)
            {
                _authTokens = await GetAuthTokensAsync().ConfigureAwait(false);
            }

            if (_authTokens == null)
                return string.Empty;

            // Both conditions must hold. A missing token or one whose time has passed yields an
            // empty string, never null.
            if (!string.IsNullOrEmpty(_authTokens.RefreshToken)
                    && _authTokens.RefreshTokenGueltigBis >= DateTimeOffset.UtcNow)
                return _authTokens.RefreshToken;

            return string.Empty;
        }

        /// <summary>
        /// allows to get the most uptodate AccessToken from locally stored data
        /// while it is also able to get an updated AccessToken from esWebServices based on the
        /// Refresh Token
        /// </summary>
        /// <param name="useRefreshTokenIfRequired">indicates if to try the refresh token method</param>
        /// <returns>empty string or AccessToken as requested</returns>
        public async Task<string> GetAuthTokenAsync(bool useRefreshTokenIfRequired = true)
        {
            if (_authTokens == null)
            {
                _authTokens = await GetAuthTokensAsync().ConfigureAwait(false);
            }

            if (_authTokens == null)
                return string.Empty;

            // AccessTokenGueltigBis already includes the 120-second margin, so the token is
            // replaced before the server would reject it.
            if (!string.IsNullOrEmpty(_authTokens.AccessToken)
                    && _authTokens.AccessTokenGueltigBis >= DateTimeOffset.UtcNow)
                return _authTokens.AccessToken;

            // get a new Token with the RefreshToken if allowed
            if (!useRefreshTokenIfRequired)
                return string.Empty;

            //exit if no RefreshToken is aviable 
            var refreshToken = await GetRefreshTokenAsync().ConfigureAwait(false);

            if (string.IsNullOrEmpty(refreshToken))
                return string.Empty;

            var isRefreshing = false;
            try
            {
                // The flag is set and cleared without a lock, so two callers that both read it as
                // false before either sets it will both send a refresh request. Only the call that
                // set it clears it in the finally block; the waiting branch leaves it alone.
                if (!_isRefreshingAuthToken)
                {
                    _isRefreshingAuthToken = isRefreshing = true;
                    var dtoToken = await DataManagerCore.Instance.EsWSManager
                        .RefreshAuthTokenAsync(refreshToken).ConfigureAwait(false);

                    if (dtoToken != null)
                    {
                        _authTokens = MapDtoToken2Lokal(dtoToken);

                        await SaveAuthTokensAsync(_authTokens).ConfigureAwait(false);

                        return _authTokens.AccessToken;
                    }
                }
                else
                {
                    //wait while another thread refreshes the token
                    await Task.Delay(5000).ConfigureAwait(false);

                    //read CachDb, maybe its already refreshed
                    _authTokens = await GetAuthTokensAsync().ConfigureAwait(false);

                    // Still expired when the other refresh has not finished or has failed.
                    return _authTokens == null || _authTokens.AccessTokenGueltigBis < DateTimeOffset.UtcNow ? string.Empty : _authTokens.AccessToken;
                }
            }
            finally
            {
                if (isRefreshing)
                    _isRefreshingAuthToken = false;
            }

            // This is reached when the web service returns a null token. The old, expired tokens
            // stay in _authTokens and in the cache.
            return string.Empty;
        }

        /// <summary>
        /// gets the complete info about the user corresponding related to the credentials
        /// (synchronized method)
        /// gets the info collected through login
        /// Warning: Recall may result in expired Token
        /// </summary>
        /// <returns>expanded user info</returns>
        public AuthUser GetAuthUserSync()
        {
            try
            {
                // Task.Run moves the async work off the caller's context before .Result blocks, so
                // a UI synchronization context is not needed to finish it. Faults arrive wrapped
                // in an AggregateException, and only its first inner exception is rethrown.
                return Task.Run(async () =>
                {
                    return await GetAuthUserAsync().ConfigureAwait(false);
                }).Result;
            }
            catch (AggregateException ex)
            {
                // Rethrowing InnerException this way resets its stack trace to this line.
                throw ex.InnerException;
            }
        }

        /// <summary>
        /// reads the cached user info
        /// </summary>
        /// <param name="userName">cached UserName</param>
        /// <returns>authUser</returns>
        private async Task<AuthUser> ReadAuthUserFromCacheAsync(string userName)
        {
            _authUser = await GetAuthUserInfoFromCacheAsync(userName).ConfigureAwait(false);

            if (_authUser == null)
                throw new esUnauthorizedAccessException(
                    string.Format(TextResources.MeldungEsUserAusCache, userName));

            // The profile is validated before it is cached and returned.
            _authUser.SetShortValidationBreak();

            return _authUser;
        }

        /// <summary>
        /// gets the complete info about the user corresponding related to the credentials
        /// gets the info collected through login
        /// Warning: Recall may result in expired Token
        /// </summary>
        /// <returns>expanded user info</returns>
        public async Task<AuthUser> GetAuthUserAsync()
        {
            try
            {
                var dataManager = DataManagerCore.Instance;

                var serverUrl = await dataManager.GetServerUrlAsync().ConfigureAwait(false);

                if (string.IsNullOrEmpty(serverUrl))
                    throw new esConfigException(TextResources.MeldungGetAuthUserAsyncEsConfigException);

                var authUserName = await GetAuthUsernameAsync().ConfigureAwait(false);

                if (string.IsNullOrEmpty(authUserName))
                    throw new esUnauthorizedAccessException(TextResources.MeldungGetAuthUserAsyncEsUnauthorizedAccessException);

                var refreshToken = await GetRefreshTokenAsync().ConfigureAwait(false);

                if (string.IsNullOrEmpty(refreshToken))
                    throw new esUnauthorizedAccessException(
                        TextResources.MeldungGetAuthUserAsyncGetRefreshToken);

                //gets it from cache if no internet
                if (!DataManagerCore.IsConnected())
                {
                    _authUser = await GetAuthUserInfoFromCacheAsync(authUserName).ConfigureAwait(false);

                    if (_authUser == null)
                        return null;

                    return _authUser;
                }

                try
                {
                    // get it from cache
                    if (_freshUserRequested)
                    {
                        _authUser = await GetAuthUserInfoFromCacheAsync(authUserName).ConfigureAwait(false);

                        return _authUser;
                    }

                    var authToken = await GetAuthTokenAsync().ConfigureAwait(false);

                    //get it from the WebService
                    var dtoUser = await dataManager.EsWSManager
                        .GetUserAsync(serverUrl, authToken, authUserName).ConfigureAwait(false);

                    // A null result from GetUserAsync clears the flag, so the next call asks the
                    // web service again.
                    if (dtoUser != null)
                    {
                        _authUser = new AuthUser
                        {
                            Username = dtoUser.Username,

                            Eskey = dtoUser.ESKEY,

                            KontaktEskey = dtoUser.KontaktESKEY,

                            ContactId = dtoUser.ContactId,

                            ActiveDirectory = dtoUser.ActiveDirectory,

                            EMail_Verifizierung = dtoUser.EMail_Verifizierung,

                            ContactAdressExistent = dtoUser.ContactAdressExistent,

                            ContactAdress = dtoUser.ContactAdress,

                            PasswordChangeNeeded = dtoUser.PasswordChangeNeeded
                        };

                        // save it in cache
                        await SaveAuthUserInfoInCacheAsync(_authUser).ConfigureAwait(false);

                        // next
                        _freshUserRequested = true;

                        // finish
                        return _authUser;
                    }

                    _freshUserRequested = false;

                    // finish
                    return null;

                }
                catch (esServerNotFoundException)
                {
                    // get it from cache
                    _authUser = await GetAuthUserInfoFromCacheAsync(authUserName).ConfigureAwait(false);

                    if (_authUser == null)
                        return null;

                    // finish
                    return _authUser;
                }

            }
            catch (Exception)
            {
            }

            return _authUser;
        }
    }
}
