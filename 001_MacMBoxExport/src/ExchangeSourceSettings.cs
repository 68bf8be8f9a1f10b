/*
 * Holds static settings for an Exchange server used as the source, kept apart from
 * ExchangeSettings though shaped alike. The source is recognised by matching its display-name
 * text. URL normalising and validation are delegated to ExchangeSettings, so both sides apply the
 * same https and EWS rules. ExchangeSourceAdminMailbox carries one mailbox entry and formats it
 * for display.
 */
using System;

namespace MacMBoxExport
{
    public static class ExchangeSourceSettings
    {
        public const string DisplayName = "Exchange Server";
        public const string HostedDisplayName = "Hosted Exchange Server";

        public static string Url;
        public static string User;
        public static string Password;
        public static string Domain;
        public static string TargetMailbox;
        public static bool IsAdminMode;
        public static bool IgnoreCertificateErrors;
        /// <summary>
        /// This is five minutes, against 90 seconds in ExchangeSettings.
        /// </summary>
        public static int TimeoutMilliseconds = 300000;
        public static int MaxAttemptsPerItem = 3;
        public static int MaxBackOffMilliseconds = 30000;

        public static bool IsExchangeSource(string selectedSource)
        {
            // The match is exact and case-sensitive against either label, so a null or differently
            // cased selection returns false.
            return string.Equals(selectedSource, DisplayName, StringComparison.Ordinal)
                || string.Equals(selectedSource, HostedDisplayName, StringComparison.Ordinal);
        }

        public static bool IsConfigured
        {
            get
            {
                // Unlike ExchangeSettings.IsConfigured, no password is checked here.
                return !string.IsNullOrWhiteSpace(Url)
                    && !string.IsNullOrWhiteSpace(User);
            }
        }

        public static string Host
        {
            get
            {
                if (string.IsNullOrWhiteSpace(Url))
                {
                    return string.Empty;
                }

                try
                {
                    // The Uri constructor throws on a relative or malformed Url; the catch turns
                    // that into an empty string.
                    return new Uri(Url).Host;
                }
                catch
                {
                    return string.Empty;
                }
            }
        }

        public static string NormalizeUrl(string candidate)
        {
            return ExchangeSettings.NormalizeUrl(candidate);
        }

        public static string ValidateUrl(string candidate)
        {
            return ExchangeSettings.ValidateUrl(candidate);
        }

        public static void Clear()
        {
            // This resets the connection fields and the certificate flag as well, unlike
            // ExchangeSettings.Clear; the timeout and retry values are kept.
            Url = null;
            User = null;
            Password = null;
            Domain = null;
            TargetMailbox = null;
            IsAdminMode = false;
            IgnoreCertificateErrors = false;
        }
    }

    public sealed class ExchangeSourceAdminMailbox
    {
        public string DisplayName
        {
            get;
            set;
        }

        public string PrimarySmtpAddress
        {
            get;
            set;
        }

        public string Guid
        {
            get;
            set;
        }

        public string ReferenceId
        {
            get;
            set;
        }

        public bool IsExternalMailbox
        {
            get;
            set;
        }

        public bool IsMembershipGroup
        {
            get;
            set;
        }

        public string DisplayText
        {
            get
            {
                string displayName = (DisplayName ?? String.Empty).Trim();
                string primarySmtpAddress = (PrimarySmtpAddress ?? String.Empty).Trim();

                if (displayName.Length == 0)
                {
                    return primarySmtpAddress;
                }

                if (
                    primarySmtpAddress.Length == 0
                    || String.Equals(displayName, primarySmtpAddress, StringComparison.OrdinalIgnoreCase)
                )
                {
                    return displayName;
                }

                return String.Concat(displayName, " (", primarySmtpAddress, ")");
            }
        }
    }
}
