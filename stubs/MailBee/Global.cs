// Stand-in for MailBee.NET (MailBee: Global, OAuth2, authentication enums): own code over MailKit; not MailBee's code.
using System;
using System.Text;

namespace MailBee
{
    /// <summary>Licence holder of the product: the stand-in keeps the key it is given and needs none.</summary>
    public class Global
    {
        public static string LicenseKey { get; set; }
    }

    public enum AuthenticationMethods
    {
        Auto,
        SaslOAuth2
    }

    [Flags]
    public enum AuthenticationOptions
    {
        None = 0,
        PreferCramMd5 = 1
    }

    public static class OAuth2
    {
        /// <summary>The XOAUTH2 key: base64 of "user=U^Aauth=Bearer T^A^A".</summary>
        public static string GetXOAuthKeyStatic(string userEmail, string accessToken)
        {
            return Convert.ToBase64String(Encoding.UTF8.GetBytes("user=" + userEmail + "\u0001auth=Bearer " + accessToken + "\u0001\u0001"));
        }

        /// <summary>The access token inside an XOAUTH2 key (the key itself if it is a bare token).</summary>
        internal static string TokenFromXOAuthKey(string key)
        {
            string text;
            try
            {
                text = Encoding.UTF8.GetString(Convert.FromBase64String(key));
            }
            catch (FormatException)
            {
                return key;
            }
            int start = text.IndexOf("auth=Bearer ", StringComparison.Ordinal);
            if (start < 0)
            {
                return key;
            }
            start += "auth=Bearer ".Length;
            int end = text.IndexOf('\u0001', start);
            return end < 0 ? text.Substring(start) : text.Substring(start, end - start);
        }
    }
}
