using System;
using Aspose.Email.Clients;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    // App-only Graph tokens for Aspose's GraphClient: MSAL's confidential client of the tenant and
    // application that AccessParameters name (client credentials, scope ".default").
    public class GraphTokenProvider : ITokenProvider
    {
        private readonly IConfidentialClientApplication app;

        public GraphTokenProvider(AccessParameters accessParameters)
        {
            app = ConfidentialClientApplicationBuilder.Create(accessParameters.ClientId)
                .WithAuthority(new Uri(ConstantsDll.MicrosoftUrl + accessParameters.TenantId), true)
                .WithClientSecret(accessParameters.ClientSecret)
                .Build();
        }

        public OAuthToken GetAccessToken()
        {
            return GetAccessToken(false);
        }

        // MSAL hands back its cached token until it expires; ignoreExistingToken asks for a new one.
        public OAuthToken GetAccessToken(bool ignoreExistingToken)
        {
            AuthenticationResult result = app.AcquireTokenForClient(ConstantsDll.scopes)
                .WithForceRefresh(ignoreExistingToken)
                .ExecuteAsync().GetAwaiter().GetResult();
            return new OAuthToken(result.AccessToken);
        }

        public void Dispose()
        {
        }
    }

    // The destination account's provider (ConstantsDll.tokenProviderTar): the same app-only sign-in.
    public class GraphTokenProviderTar : GraphTokenProvider
    {
        public GraphTokenProviderTar(AccessParameters accessParameters) : base(accessParameters)
        {
        }
    }
}
