// Stand-in for Aspose.Email (Aspose.Email.Clients: credentials, security options, paging, token provider): own code; not Aspose's code.
using System;
using System.Net;

namespace Aspose.Email.Clients
{
    // How a mail client secures its connection.
    public enum SecurityOptions
    {
        // SSL on connect for the implicit-SSL ports (993), STARTTLS where the server offers it elsewhere.
        Auto,
        // STARTTLS, required.
        SSLExplicit
    }

    // A live, signed-in connection of a mail client.
    public interface IConnection
    {
    }

    // A credential that signs in with an OAuth 2.0 access token instead of a password.
    public class OAuthNetworkCredential : NetworkCredential
    {
        public OAuthNetworkCredential(string accessToken)
        {
            AccessToken = accessToken;
        }

        public string AccessToken { get; }
    }

    // An access token.
    public class OAuthToken
    {
        public OAuthToken(string token)
        {
            Token = token;
        }

        public string Token { get; }
    }

    // Supplies the access tokens a client signs in with (implemented by the caller).
    public interface ITokenProvider : IDisposable
    {
        OAuthToken GetAccessToken();
        OAuthToken GetAccessToken(bool ignoreExistingToken);
    }

    // One page of a listing: its size and zero-based index. A listing fills in TotalCount,
    // LastPage and NextPage (null on the last page); the caller may move NextPage.PageOffset.
    public class PageInfo
    {
        public PageInfo(int itemsPerPage, int pageOffset)
        {
            if (itemsPerPage < 1)
                throw new ArgumentOutOfRangeException(nameof(itemsPerPage), "A page holds at least one item.");
            ItemsPerPage = itemsPerPage;
            PageOffset = pageOffset;
        }

        public int ItemsPerPage { get; set; }
        public int PageOffset { get; set; }
        public int TotalCount { get; private set; }
        public bool LastPage { get; private set; }
        public PageInfo NextPage { get; private set; }

        internal void SetTotal(int totalCount)
        {
            TotalCount = totalCount;
            LastPage = (long)(PageOffset + 1) * ItemsPerPage >= totalCount;
            NextPage = LastPage ? null : new PageInfo(ItemsPerPage, PageOffset + 1);
        }
    }
}
