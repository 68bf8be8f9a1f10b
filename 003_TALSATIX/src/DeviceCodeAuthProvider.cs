/*
 * Puts a bearer token on each outgoing Graph request: MSAL's silent path first, its interactive
 * sign-in when that throws MsalUiRequiredException, and the account of each result is kept for the
 * next request.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.Identity.Client;
using Microsoft.Kiota.Abstractions;
using Microsoft.Kiota.Abstractions.Authentication;

namespace MacMBoxExport
{
    // Signs the Graph requests of the Office 365 user source with the token MSAL keeps for the signed-in
    // account: silently, and through the sign-in page when MSAL needs the user again.
    public class DeviceCodeAuthProvider : IAuthenticationProvider
    {
        private readonly IPublicClientApplication msalClient;
        private readonly string[] scopes;
        /// <summary>
        /// This field is not readonly because every token obtained replaces it, so later silent
        /// calls ask for that account.
        /// </summary>
        private IAccount userAccount;

        public DeviceCodeAuthProvider(IPublicClientApplication msalClient, string[] scopes, IAccount account)
        {
            this.msalClient = msalClient;
            this.scopes = scopes;
            userAccount = account;
        }

        public async Task AuthenticateRequestAsync(RequestInformation request, Dictionary<string, object> additionalAuthenticationContext = null, CancellationToken cancellationToken = default)
        {
            AuthenticationResult result;
            try
            {
                // With a null account on the first call, MSAL throws MsalUiRequiredException, so
                // that first request goes through the interactive branch.
                result = await msalClient.AcquireTokenSilent(scopes, userAccount).ExecuteAsync(cancellationToken);
            }
            catch (MsalUiRequiredException)
            {
                var interactive = msalClient.AcquireTokenInteractive(scopes);
                if (userAccount != null)
                {
                    // The known user name is prefilled on the sign-in page.
                    interactive = interactive.WithLoginHint(userAccount.Username);
                }
                result = await interactive.ExecuteAsync(cancellationToken);
            }
            userAccount = result.Account;
            // Removing the header first keeps a repeated call on the same request from adding a
            // second Authorization header.
            request.Headers.Remove("Authorization");
            request.Headers.Add("Authorization", "Bearer " + result.AccessToken);
        }
    }
}
