/*
 * Signs a user into Gmail through an installed-app OAuth flow, keeps the credential and resolved
 * mailbox address in static state, and turns that credential into an XOAUTH key for MailBee.
 * LoginAsync must succeed before GetXOAuthKey is called. Sign-ins are serialized by a one-slot
 * semaphore, and tokens are kept in a file-backed store under a user key. The mailbox address
 * comes from the ID token first, then from the Gmail profile. LogoutAsync revokes the refresh
 * token when one exists, deletes the stored token and resets the state.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Auth.OAuth2.Flows;
using Google.Apis.Auth.OAuth2.Responses;
using Google.Apis.Gmail.v1;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using MailBee;

namespace MacMBoxExport
{
    public static class GmailOAuthSource
    {
        private const string MailScope = "https://mail.google.com/";
        private const string DefaultTokenKey = "gmail-source";

        /// <summary>
        /// Shared by all callers; null means not signed in, which both IsSignedIn and GetXOAuthKey
        /// test.
        /// </summary>
        private static UserCredential _credential;
        private static FileDataStore _tokenStore;
        private static string _tokenStoragePath;
        private static string _tokenUserKey;
        /// <summary>
        /// Allows one LoginAsync at a time, so a second call waits, or is cancelled, instead of
        /// replacing the credential mid-flow.
        /// </summary>
        private static readonly SemaphoreSlim LoginLock = new SemaphoreSlim(1, 1);

        public static bool IsSignedIn => _credential != null;
        internal static UserCredential Credential => _credential;
        public static string SignedInEmailAddress { get; private set; }
        public static string LastSignInError { get; private set; }

        /// <summary>
        /// The returned address can be null when both lookups fail, even though the credential is
        /// set. A blank tokenUserKey falls back to the default key.
        /// </summary>
        public static async Task<string> LoginAsync(
            string clientId,
            string clientSecret,
            string tokenStoragePath,
            string tokenUserKey = DefaultTokenKey,
            CancellationToken cancellationToken = default,
            bool forceInteractiveLogin = true)
        {
            if (string.IsNullOrWhiteSpace(clientId))
                throw new ArgumentException("Gmail OAuth client ID is missing.", nameof(clientId));
            if (string.IsNullOrWhiteSpace(clientSecret))
                throw new ArgumentException("Gmail OAuth client secret is missing.", nameof(clientSecret));
            if (string.IsNullOrWhiteSpace(tokenStoragePath))
                throw new ArgumentException("Gmail token storage path is missing.", nameof(tokenStoragePath));

            // Taken only after the argument checks, so bad arguments throw without touching the
            // lock; the finally block always releases it.
            await LoginLock.WaitAsync(cancellationToken);
            try
            {
                LastSignInError = null;
                // Drops any earlier credential before trying, so a failed attempt never leaves a
                // previous account signed in.
                Reset();

                var directory = System.IO.Directory.CreateDirectory(tokenStoragePath);
                _tokenStoragePath = tokenStoragePath.Trim();
                _tokenUserKey = string.IsNullOrWhiteSpace(tokenUserKey) ? DefaultTokenKey : tokenUserKey.Trim();
                _tokenStore = new FileDataStore(_tokenStoragePath, true);

                // Wiping stored tokens stops AuthorizeAsync from reusing a cached token. This must
                // come after _tokenStore and _tokenUserKey are set, because ClearStoredTokenAsync
                // reads both.
                if (forceInteractiveLogin)
                    await ClearStoredTokenAsync();

                var initializer = new GoogleAuthorizationCodeFlow.Initializer
                {
                    ClientSecrets = new ClientSecrets
                    {
                        ClientId = clientId.Trim(),
                        ClientSecret = clientSecret.Trim()
                    },
                    Scopes = new[]
                    {
                        GmailService.Scope.GmailReadonly,
                        GmailService.Scope.GmailLabels,
                        GmailService.Scope.GmailInsert
                    },
                    DataStore = _tokenStore
                };
                if (forceInteractiveLogin)
                    initializer.Prompt = "";
                var flow = new GoogleAuthorizationCodeFlow(initializer);

                var codeReceiver = new LocalServerCodeReceiver();
                var app = new AuthorizationCodeInstalledApp(flow, codeReceiver);
                // Returns a token already stored for the key if one exists; otherwise it runs the
                // browser consent through the local receiver and saves the result in _tokenStore.
                _credential = await app.AuthorizeAsync(_tokenUserKey, cancellationToken);
                SignedInEmailAddress = await ResolveEmailAddressAsync(cancellationToken);

                return SignedInEmailAddress;
            }
            catch (Exception ex)
            {
                // GetBaseException unwraps nested exceptions, so the recorded text is the
                // innermost cause; the original exception is still rethrown.
                LastSignInError = ex.GetBaseException().Message;
                Reset();
                throw;
            }
            finally
            {
                LoginLock.Release();
            }
        }

        /// <summary>
        /// Each lookup's failure is logged and swallowed, so this method returns null instead of
        /// throwing.
        /// </summary>
        private static async Task<string> ResolveEmailAddressAsync(CancellationToken cancellationToken)
        {
            try
            {
                var token = _credential.Token;
                if (token != null && !string.IsNullOrWhiteSpace(token.IdToken))
                {
                    var payload = await Google.Apis.Auth.GoogleJsonWebSignature.ValidateAsync(token.IdToken);
                    if (payload != null && !string.IsNullOrWhiteSpace(payload.Email))
                        return payload.Email;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog("Gmail OAuth: ID token email resolve failed: " + ex.Message);
            }

            try
            {
                using (var service = new GmailService(new BaseClientService.Initializer
                {
                    HttpClientInitializer = _credential,
                    ApplicationName = ConstantsDll.PRODUCTNAMEFORIMAGE1
                }))
                {
                    // "me" makes the Gmail API use the account the credential belongs to.
                    var profile = await service.Users.GetProfile("me").ExecuteAsync(cancellationToken);
                    if (profile != null && !string.IsNullOrWhiteSpace(profile.EmailAddress))
                        return profile.EmailAddress;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog("Gmail OAuth: mailbox profile email resolve failed: " + ex.Message);
            }

            return null;
        }

        /// <summary>
        /// Blocks on the token fetch, which can refresh an expired access token first. The argument
        /// is only a fallback: if sign-in resolved "a@x", that address is used whatever is passed.
        /// </summary>
        public static string GetXOAuthKey(string emailAddress)
        {
            if (_credential == null)
                throw new InvalidOperationException("Gmail OAuth login is required.");

            var accessToken = _credential.GetAccessTokenForRequestAsync(cancellationToken: CancellationToken.None)
                .GetAwaiter()
                .GetResult();
            if (string.IsNullOrWhiteSpace(accessToken))
                throw new InvalidOperationException("Gmail OAuth access token was not available.");

            return MailBee.OAuth2.GetXOAuthKeyStatic(
                !string.IsNullOrWhiteSpace(SignedInEmailAddress) ? SignedInEmailAddress : emailAddress,
                accessToken);
        }

        /// <summary>
        /// Failures are only logged, so clearing never aborts a login. After deleting the key it
        /// clears the whole store, which also removes tokens saved under other keys in the same
        /// folder.
        /// </summary>
        private static async Task ClearStoredTokenAsync()
        {
            if (_tokenStore == null)
                return;

            try
            {
                if (!string.IsNullOrWhiteSpace(_tokenUserKey))
                    await _tokenStore.DeleteAsync<TokenResponse>(_tokenUserKey);
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog("Gmail OAuth clear token key failed: " + ex);
            }

            try
            {
                await _tokenStore.ClearAsync();
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog("Gmail OAuth clear token store failed: " + ex);
            }
        }

        public static void Reset()
        {
            _credential = null;
            SignedInEmailAddress = null;
        }

        public static async Task LogoutAsync()
        {
            try
            {
                // Revocation needs a refresh token; any error is ignored so the local delete still
                // runs.
                if (_credential != null && _credential.Token != null && !string.IsNullOrWhiteSpace(_credential.Token.RefreshToken))
                    await _credential.RevokeTokenAsync(CancellationToken.None);
            }
            catch { }

            try
            {
                if (_tokenStore != null && !string.IsNullOrWhiteSpace(_tokenUserKey))
                    await _tokenStore.DeleteAsync<TokenResponse>(_tokenUserKey);
            }
            finally
            {
                // Runs even if the delete throws, so the credential is cleared while the exception
                // propagates; the store and key are kept.
                Reset();
            }
        }
    }
}
