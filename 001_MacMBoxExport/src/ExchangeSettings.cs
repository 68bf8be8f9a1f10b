/*
 * Holds process-wide static settings for exporting to an Exchange server, from endpoint and
 * credentials to per-item size, timeout and retry limits, which other code reads and writes
 * directly. IsConfigured judges readiness from Url plus the credential that AuthMode needs.
 * NormalizeUrl fills in a missing scheme and EWS endpoint path, and ValidateUrl returns a
 * user-facing message for unusable input, or null when the input is acceptable.
 */
using System;

namespace MacMBoxExport
{
    public static class ExchangeSettings
    {
        /// <summary>
        /// IsExchangeExportType compares against the literals 22 and 26, not these constants, so
        /// both places must be changed together.
        /// </summary>
        public const int ExportTypeId = 22;
        public const int HostedExportTypeId = 26;
        public const string DisplayName = "Exchange Server";
        public const string HostedDisplayName = "Hosted Exchange Server";

        public static string Url;
        public static string User;
        public static string Password;
        public static string Domain;
        public static string OAuthToken;
        public static string TargetMailbox;
        public static ExchangeAuthMode AuthMode = ExchangeAuthMode.Password;
        public static bool IsAdminMode;
        public static bool IgnoreCertificateErrors;
        /// <summary>
        /// This is 150 MiB: 150 × 1024 × 1024 = 157286400 bytes.
        /// </summary>
        public static long MaxItemSizeBytes = 157286400;
        public static int TimeoutMilliseconds = 90000;
        public static int MaxAttemptsPerItem = 3;
        public static int MaxBackOffMilliseconds = 30000;
        public static int InitialBackOffMilliseconds = 1000;
        public static double BackOffGrowth = 2.0;
        public static int MaxFolderNameLength = 255;
        public static string FallbackFolderName = "Migration_Fallback";
        public static string FailedItemsFolderName = "Migration_Failed_Items";

        public static bool IsExchangeExportType(int exportType)
        {
            return exportType == 22 || exportType == 26;
        }

        public static bool IsConfigured
        {
            get
            {
                // Domain is never required; OAuth mode checks only the token, and any other mode
                // needs both user and password to be non-blank.
                if (String.IsNullOrWhiteSpace(Url))
                    return false;

                if (AuthMode == ExchangeAuthMode.OAuth)
                    return !String.IsNullOrWhiteSpace(OAuthToken);

                return !String.IsNullOrWhiteSpace(User) && !String.IsNullOrWhiteSpace(Password);
            }
        }

        public static string Host
        {
            get
            {
                try
                {
                    Uri uri;
                    // A null or relative Url makes TryCreate return false, which gives an empty
                    // string rather than an exception.
                    return Uri.TryCreate(Url, UriKind.Absolute, out uri) ? uri.Host : String.Empty;
                }
                catch
                {
                    return String.Empty;
                }
            }
        }

        public static string NormalizeUrl(string candidate)
        {
            if (String.IsNullOrWhiteSpace(candidate))
                return String.Empty;

            string url = candidate.Trim();
            if (url.IndexOf("://", StringComparison.Ordinal) < 0)
                url = "https://" + url;

            Uri uri;
            if (Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.AbsolutePath == "/" || uri.AbsolutePath.Length == 0))
                url = url.TrimEnd('/') + "/EWS/Exchange.asmx";
            return url;
        }

        public static string ValidateUrl(string candidate)
        {
            if (String.IsNullOrWhiteSpace(candidate))
                return "Enter the Exchange server URL.";

            Uri uri;
            // No scheme is added here, so "mail.example.com" fails as incomplete unless
            // NormalizeUrl ran first.
            if (!Uri.TryCreate(candidate.Trim(), UriKind.Absolute, out uri))
                return "Enter a complete server URL.";

            if (uri.Scheme != Uri.UriSchemeHttps)
                return "Enter the server URL as https://server-address, not http://.";

            if (IsExchangeOnlineHost(uri.Host))
                return "This address belongs to Exchange Online. Choose the Microsoft 365 option instead.";

            return null;
        }

        private static bool IsExchangeOnlineHost(string host)
        {
            if (String.IsNullOrWhiteSpace(host))
                return false;

            // A trailing dot is dropped so that "outlook.com." still matches; the suffixes start
            // with a dot so that "myoutlook.com" does not match.
            string normalized = host.Trim().TrimEnd('.');

            return normalized.Equals("outlook.com", StringComparison.OrdinalIgnoreCase)
                || normalized.EndsWith(".outlook.com", StringComparison.OrdinalIgnoreCase)
                || normalized.Equals("outlook.office365.com", StringComparison.OrdinalIgnoreCase)
                || normalized.EndsWith(".outlook.office365.com", StringComparison.OrdinalIgnoreCase);
        }

        public static void Clear()
        {
            // Url, User, Domain, AuthMode, the certificate flag and all limits are left as they
            // are.
            Password = null;
            OAuthToken = null;
            TargetMailbox = null;
            IsAdminMode = false;
        }
    }
}
