namespace MacMBoxExport
{
    // Standard mailbox folders that mbox folder names and Gmail labels map to (MboxFolderMapping).
    public enum DefaultMailFolder
    {
        /// <summary>
        /// First member, so an unset field of this type reads as None.
        /// </summary>
        None,
        Inbox,
        Sent,
        Drafts,
        Trash,
        Junk,
        Archive,
        Outbox
    }

    // How ExchangeSrv signs in to the Exchange Web Services endpoint.
    public enum ExchangeAuthMode
    {
        /// <summary>
        /// IsConfigured treats Basic and Password alike; only OAuth is checked for a token instead
        /// of a user and password.
        /// </summary>
        Basic,
        Password,
        OAuth
    }

    // Results of the MailBee source login (Tab1NextThread_LoginForLib1): the app reads 1 as "not logged in".
    public static class MessageLog
    {
        public const int TaskSucceeded = 0;
        public const int ProcessCompleted = 1;
        /// <summary>
        /// Same value as ProcessCompleted, so the two cannot be told apart by value.
        /// </summary>
        public const int ProcessNotRunning = 1;
    }

    // Source names, as the source list shows them, that Tab1NextThread_LoginForLib2 compares selectedSource with.
    public static class EmailServiceType
    {
        /// <summary>
        /// Matching is on these exact texts, so editing one changes which source entry it matches.
        /// </summary>
        public const string EMAIL_SERVICE_GMAIL = "Gmail";
        public const string EMAIL_SERVICE_AOL = "AOL";
        public const string EMAIL_SERVICE_YAHOO = "Yahoo Mail";
        public const string EMAIL_SERVICE_OUTLOOK = "Outlook";
        public const string EMAIL_SERVICE_HOTMAIL = "Hotmail";
        public const string EMAIL_SERVICE_ICLOUD = "iCloud";
        public const string EMAIL_SERVICE_COMCAST = "Comcast";
        public const string EMAIL_SERVICE_ATT = "AT&T";
        public const string EMAIL_SERVICE_GMX = "GMX";
        public const string EMAIL_SERVICE_VERIZON = "Verizon";
        public const string EMAIL_SERVICE_ROGERS = "Rogers";
        public const string EMAIL_SERVICE_BELL = "Bell";
        public const string EMAIL_SERVICE_TELUS = "Telus";
        public const string EMAIL_SERVICE_SHAW = "Shaw";
        public const string EMAIL_SERVICE_VIDEOTRON = "Videotron";
        public const string EMAIL_SERVICE_COGECO = "Cogeco";
        public const string EMAIL_SERVICE_SYMPATICO = "Sympatico";
    }

    public class EnumDll
    {
        // Result of one message conversion (ConvertMessageToTxt): the callers test for 0.
        public enum enumMbox
        {
            /// <summary>
            /// Keep 0 as success: partial conversion is non-zero, so a test for 0 counts it as not
            /// succeeded.
            /// </summary>
            eSUCCESS = 0,
            ePARTIALCONV = 1,
            eCONVFAILURE = 2
        }
    }
}
