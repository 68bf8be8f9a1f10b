/*
 * Adapts an MSAL confidential client application to Azure.Core's TokenCredential, so that a Graph
 * client can ask it for app-only tokens. AccessParameters holds the tenant, client id, client
 * secret and user id that such a sign-in is set up with.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Azure.Core;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    // The tenant and the application that an app-only (admin) Graph sign-in uses.
    public class AccessParameters
    {
        public string TenantId { get; set; }
        public string ClientId { get; set; }
        public string ClientSecret { get; set; }
        public string UserId { get; set; }
    }

    // Hands the Graph client the app-only token that MSAL's confidential client acquires.
    public class AppOnlyTokenCredential : TokenCredential
    {
        private readonly IConfidentialClientApplication app;
        private readonly string[] scopes;

        public AppOnlyTokenCredential(IConfidentialClientApplication app, string[] scopes)
        {
            this.app = app;
            this.scopes = scopes;
        }

        public override AccessToken GetToken(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            return GetTokenAsync(requestContext, cancellationToken).AsTask().GetAwaiter().GetResult();
        }

        public override async ValueTask<AccessToken> GetTokenAsync(TokenRequestContext requestContext, CancellationToken cancellationToken)
        {
            // Requests a token for the scopes fixed at construction, whatever requestContext asks
            // for. It passes MSAL's expiry time through so the caller knows when to ask again.
            AuthenticationResult result = await app.AcquireTokenForClient(scopes).ExecuteAsync(cancellationToken);
            return new AccessToken(result.AccessToken, result.ExpiresOn);
        }
    }
}
