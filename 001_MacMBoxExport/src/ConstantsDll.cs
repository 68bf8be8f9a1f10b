/*
 * Gathers the constants and static state that the export library reads: product and file names,
 * path pieces, numbers, export type ids and edition records. It also holds IMAP host and domain
 * pairs, SQLite statements for FolderTable, HTML fragments for the HTML, PDF and DOC exports, log
 * texts, and the Microsoft, Google and Zoho sign-in settings. Const members are copied into every
 * caller at compile time, so a change needs the callers rebuilt. The static fields are created
 * once, when the class is first touched, and are then shared by every thread. The order between
 * field initializers in the two partial files is not fixed by C#, so no initializer here should
 * read a static field of the other file. Mutable fields such as tokens, clients, progress counters
 * and iAsyncThreadRet pass results between steps, and nothing here locks them.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

namespace MacMBoxExport
{
    // The part of ConstantsDll that the library (001_MacMBoxExport) uses: constants, texts and shared state.
    // The members that only the app uses are in ConstantsDll.App.cs.
    public static partial class ConstantsDll
    {
        // ---------------------------------------------------------------------------------------------------
        // Product names and files
        // ---------------------------------------------------------------------------------------------------
        public const string PRODUCTROOTDIR = "TalsaTix";
        /// <summary>
        /// PRODUCTNAMEDIR and PRODUCTNAMEFORIMAGE1 hold the same text, and it contains spaces, so a
        /// path built from it has to be quoted when it is passed to a shell command. The file names
        /// below have no folder part, and their directory depends on the code that joins them.
        /// </summary>
        public const string PRODUCTNAMEDIR = "TalsaTix Email Backup";
        public const string PRODUCTNAMEFORIMAGE1 = "TalsaTix Email Backup";
        public const string CONFIGFILE = "config.dat";
        public const string Info_File = "info.dat";
        public const string DBNAME = "backup.db";
        // MailBee licence key that MBLic sets (none in this build).
        public const string MBLICKEY = "";
        /// <summary>
        /// credentials.json and token.json are JSON files. DTokFile in the app part, by contrast,
        /// names a plain text file.
        /// </summary>
        public const string CredFile = "credentials.json";
        public const string TokFile = "token.json";

        // Path parts and separators
        public const string TEN = "/";
        /// <summary>
        /// All five string separators are '/', the separator of macOS paths and URL paths, so
        /// joining with any of them gives the same result. SLASH_CHAR is the char form that
        /// String.Split(char) and Trim(char) take.
        /// </summary>
        public const string BACKSLASH = "/";
        public const string PATHSEP = "/";
        public const string SLASH = "/";
        public const string WebPath = "/";
        public const char SLASH_CHAR = '/';
        /// <summary>
        /// NINE and UNDERSCORE are equal, and so are THIRTEEN and Dot, so either name compiles to
        /// the same text.
        /// </summary>
        public const string NINE = "_";
        public const string UNDERSCORE = "_";
        public const string THIRTEEN = ".";
        public const string Dot = ".";
        public const string SPACE = " ";
        /// <summary>
        /// CommaSeparator includes a space after the comma, so joining 'a' and 'b' with it gives
        /// 'a, b'. Splitting on it only works where that space is present.
        /// </summary>
        public const string CommaSeparator = ", ";
        public const string DoubleQuotes = "\"";
        public const string REMOVE = "";
        /// <summary>
        /// REPLACER is a char, the type String.Replace(char, char) takes. Replacing one character
        /// with it leaves the string length unchanged.
        /// </summary>
        public const char REPLACER = '_';
        /// <summary>
        /// FOUR is a lone LF, unlike the CRLF that vbCrLf and the calendar lines in the app part
        /// use.
        /// </summary>
        public const string FOUR = "\n";

        // File name endings
        public const string ELEVEN = ".pst";
        public const string CSV = ".csv";
        public const string TWOEIGHT = ".mbox";
        public const string FIVETHREE = ".eml";
        public const string SIXONEFIVESEVEN = ".doc";
        public const string FIVETWO = "_embedded.pdf";
        public const string ExtDat = ".dat";
        public const string FINAL_EXP = "_Attachments";
        /// <summary>
        /// listOfFiles has the same pattern as FOURSEVEN in the app part. In .NET directory
        /// enumeration it matches every file, with or without an extension.
        /// </summary>
        public const string listOfFiles = "*.*";
        public const string UnknownGV = "Unknown.dat";

        // IMAP folder prefixes: the INBOX namespace of servers with "." as delimiter, and Gmail's own folders
        public const string TWO = "INBOX.";
        public const string THIRTY = "[Gmail]/";
        public const string EIGHT = "inbox";
        public const string GFromProto = "Inbox";

        // ---------------------------------------------------------------------------------------------------
        // Numbers
        // ---------------------------------------------------------------------------------------------------
        public const int ZERO = 0;
        public const int zero = 0;
        public const int ONE = 1;
        public const int MINUS_ONE = -1;
        public const int ZEDL = 0;              // 0: also the "still pending" value of iAsyncThreadRet
        public const int ZERO_INT = 0;
        public const int ONE_INT = 1;
        public const int TWO_INT = 2;
        public const int THREE_INT = 3;
        public const int FOUR_INT = 4;
        public const int FIVE_INT = 5;
        public const int SIX_INT = 6;
        public const int SEVEN_INT = 7;         // length of FORMAT1
        public const int TEN_INT = 10;
        public const int HUNGTWOFIVESIX = 1;    // first number given to a second attachment of the same name
        public const int S10000 = 10000;        // IMAP time-out in milliseconds
        public const int CHUNK_SIZE = 100;
        public const int HOWMANYATONCE = 50;
        public const int ONE_HUNDRED = 100;
        public const int GRAPH_RETRY_MAX_ATTEMPTS = 3;
        /// <summary>
        /// These are HTTP status codes. 401 means the request carried no valid token, for example
        /// an expired one, so a fresh token can answer it. 403 means the token lacks the needed
        /// permission, which a new token of the same grant does not change. UNAUTHOR repeats 401,
        /// and BADREQU is 400, a malformed request.
        /// </summary>
        public const int HTTP_ERROR_UNAUTHORIZED = 401;
        public const int HTTP_ERROR_FORBIDDEN = 403;
        public const int UNAUTHOR = 401;
        public const int BADREQU = 400;
        /// <summary>
        /// Worked example: 5 × 1024.0 × 1024.0 = 5,242,880 bytes. Because the factor is a double,
        /// 0.5 MB gives 524,288 rather than being cut to 0 by integer arithmetic.
        /// </summary>
        public const double FIVENINEPOINTTWO = 1024.0;   // megabytes to bytes (1024 * 1024)
        /// <summary>
        /// THREETHREEZERO has the same value. Dividing a byte count by a double keeps the fraction:
        /// 1536 / 1024.0 = 1.5, where 1536 / 1024 gives 1.
        /// </summary>
        public const double THREETHREEZERO = 1024.0;

        // Export type ids (as GetSelectedExportType returns them)
        public const int CONVERT_IMAP = 13;
        public const int CONVERT_OLM = 9;
        public const int CONVERT_MBOX = 4;
        public const int CONVERT_CSV = 7;
        public const int CONVERT_THUNDERBIRD = 8;

        // PST folder classes and the names of their "_M<type>_" folders
        public const string IpfStickyNote = "IPF.StickyNote";
        public const string IpfDistributionList = "IPF.DistList";
        public const string Note = "Notes";
        public const string DL = "DistList";
        public const string appointment = "Appointment";

        // Attachment MIME tags skipped or renamed in the PDF export
        public const string ResultsdAJsonFile = "application/json";
        public const string application_ms_tnef = "application/ms-tnef";

        // ---------------------------------------------------------------------------------------------------
        // Edition and licence records (config file)
        // ---------------------------------------------------------------------------------------------------
        public const string TWOFIVE = "1";      // the Demo value of strProdTypeG ("1" Demo, "2" Standard, "3" Pro)
        public const string LT_DEMO = "1";
        /// <summary>
        /// FORMAT1 is seven characters long (SEVEN_INT), so the digit after it in EVALLIC or
        /// LIFELIC is at index 7: 'LicType2'.Substring(7) is '2'.
        /// </summary>
        public const string FORMAT1 = "LicType";
        public const string EVALLIC = FORMAT1 + "1";
        public const string ONEYEARLIC = FORMAT1 + "1";
        public const string LIFELIC = FORMAT1 + "2";
        /// <summary>
        /// These are whole key=value texts, so spacing and casing are part of what has to match;
        /// 'Activation = Online' is a different text.
        /// </summary>
        public const string NINE23 = "Activation=Online";
        public const string NINE24 = "Activation=Offline";
        /// <summary>
        /// NULL is a one-character string holding U+0000. It is neither null nor empty, and its
        /// Length is 1.
        /// </summary>
        public const string NULL = "\0";
        public const int newKeyChar = 7;                            // made-up
        public const string ENC_DEC_KEY = "example-config-key";     // made-up
        public const string SECURITY_KEY = ENC_DEC_KEY;             // the same file is read with both names

        // ---------------------------------------------------------------------------------------------------
        // IMAP providers: host, port and the mail domain added when the user typed no "@"
        // ---------------------------------------------------------------------------------------------------
        public const string IMAP_PORT = "993";
        public const string IMAP_PORT_EARTHLINK = "143";
        public const int DEFAULT_IMAPPORT = 993;

        /// <summary>
        /// Each provider has a HOST, its IMAP server, and an ID, the domain with its '@' that is
        /// added when the user typed no '@', so a bare name plus GMAIL_ID becomes a full address at
        /// that domain. Some providers have only one of the two here. HOST and ID need not share a
        /// domain, as TELSTRA_HOST and TELSTRA_ID show.
        /// </summary>
        public const string ONEAND1_HOST = "imap.1und1.de";
        public const string ONEAND1_ID = "@1und1.de";
        public const string ONE26_HOST = "imap.126.com";
        public const string ONE26_ID = "@126.com";
        public const string ONE63_HOST = "imap.163.com";
        public const string ONE63_ID = "@163.com";
        public const string AIM_HOST = "imap.aim.com";
        public const string AIM_ID = "@aim.com";
        public const string AMAZON_HOST = "imap.mail.us-east-1.awsapps.com";
        public const string AOL_HOST = "imap.aol.com";
        public const string AOL_ID = "@aol.com";
        public const string ARCOR_HOST = "imap.arcor.de";
        public const string ARCOR_ID = "@arcor.de";
        public const string ARUBA_HOST = "imaps.aruba.it";
        public const string ARUBA_ID = "@aruba.it";
        public const string ATNT_HOST = "imap.mail.att.net";
        public const string ATNT_ID = "@att.net";
        public const string BOL_HOST = "imap.bol.com.br";
        public const string BOL_ID = "@bol.com.br";
        public const string BTMAIL_HOST = "mail.btinternet.com";
        public const string BTMAIL_ID = "@btinternet.com";
        public const string BTOPENWORLDMAIL_HOST = "mail.btopenworld.com";
        public const string BTOPENWORLDMAIL_ID = "@btopenworld.com";
        public const string CENTURY_HOST = "mail.centurylink.net";
        public const string CENTURY_ID = "@centurylink.net";
        public const string CHARTER_HOST = "mobile.charter.net";
        public const string CHARTER_ID = "@charter.net";
        public const string COMCAST_HOST = "imap.comcast.net";
        public const string COMCAST_ID = "@comcast.net";
        public const string COX_HOST = "imap.cox.net";
        public const string COX_ID = "@cox.net";
        public const string EARTHLINK_HOST = "imap.earthlink.net";
        public const string FASTMAIL_HOST = "imap.fastmail.com";
        public const string FASTMAIL_ID = "@fastmail.com";
        public const string FAST_WEBNET_HOST = "imap.fastwebnet.it";
        public const string FAST_WEBNET_ID = "@fastwebnet.it";
        public const string GMAIL_HOST = "imap.gmail.com";
        public const string GMAIL_ID = "@gmail.com";
        public const string GMX_HOST = "imap.gmx.com";
        public const string GMX_ID = "@gmx.com";
        public const string GODADDY_HOST = "imap.secureserver.net";
        public const string HOTMAIL_ID = "@hotmail.com";
        public const string IBMV_HOST = "imap.notes.na.collabserv.com";
        public const string ICLOUD_HOST = "imap.mail.me.com";
        public const string ICLOUD_ID = "@icloud.com";
        public const string KPN_HOST = "imap.kpnmail.nl";
        public const string KPN_ID = "@kpnmail.nl";
        public const string LIBERO_HOST = "imapmail.libero.it";
        public const string LIBERO_ID = "@libero.it";
        public const string LYCOS_HOST = "imap.lycos.com";
        public const string LYCOS_ID = "@lycos.com";
        public const string MAILRU_HOST = "imap.mail.ru";
        public const string MAILRU_ID = "@mail.ru";
        public const string MAIL2WORLD_HOST = "mail.mail2world.com";
        public const string MAIL2WORLD_ID = "@mail2world.com";
        public const string MWEB_HOST = "imap.mweb.co.za";
        public const string MWEB_ID = "@mweb.co.za";
        public const string NAMECHEAP_HOST = "mail.privateemail.com";
        public const string NAVER_HOST = "imap.naver.com";
        public const string NAVER_ID = "@naver.com";
        public const string O2PL_HOST = "poczta.o2.pl";
        public const string O2PL_ID = "@o2.pl";
        public const string OUTLOOK_HOST = "outlook.office365.com";
        public const string OUTLOOK_ID = "@outlook.com";
        public const string PROTON_ID = "@proton.me";
        public const string QQCOM_HOST = "imap.qq.com";
        public const string QQCOM_ID = "@qq.com";
        public const string RACKSPACE_HOST = "secure.emailsrvr.com";
        public const string RACKSPACE_ID = "@emailsrvr.com";
        public const string REDIFF_HOST = "imap.rediffmail.com";
        public const string REDIFF_ID = "@rediffmail.com";
        public const string SAPO_HOST = "imap.sapo.pt";
        public const string SAPO_ID = "@sapo.pt";
        public const string SHAW_HOST = "imap.shaw.ca";
        public const string SHAW_ID = "@shaw.ca";
        public const string SKY_HOST = "imap.tools.sky.com";
        public const string SKY_ID = "@sky.com";
        public const string STOFA_HOST = "imap.stofanet.dk";
        public const string STOFA_ID = "@stofanet.dk";
        public const string SWISSCOM_HOST = "imaps.bluewin.ch";
        public const string SWISSCOM_ID = "@bluewin.ch";
        public const string TALK21_HOST = "mail.talk21.com";
        public const string TALK21_ID = "@talk21.com";
        public const string TELENET_HOST = "imap.telenet.be";
        public const string TELENET_ID = "@telenet.be";
        public const string TELSTRA_HOST = "imap.telstra.com";
        public const string TELSTRA_ID = "@bigpond.com";
        public const string TELUS_HOST = "imap.telus.net";
        public const string TELUS_ID = "@telus.net";
        public const string TISCALI_HOST = "imap.tiscali.it";
        public const string TISCALI_ID = "@tiscali.it";
        public const string T_ONLINE_HOST = "secureimap.t-online.de";
        public const string T_ONLINE_ID = "@t-online.de";
        /// <summary>
        /// VAOL and VYAHOO hold identical host and ID values, and their host is also AOL_HOST, so
        /// these rows cannot be told apart by value.
        /// </summary>
        public const string VAOL_HOST = "imap.aol.com";
        public const string VAOL_ID = "@verizon.net";
        public const string VYAHOO_HOST = "imap.aol.com";
        public const string VYAHOO_ID = "@verizon.net";
        public const string VIDEOTRON_HOST = "imap.videotron.ca";
        public const string VIDEOTRON_ID = "@videotron.ca";
        public const string VIRGIN_HOST = "imap4.virginmedia.com";
        public const string VIRGIN_ID = "@virginmedia.com";
        public const string WANADOO_HOST = "imap.orange.fr";
        public const string WANADOO_ID = "@wanadoo.fr";
        public const string WEB_DE_HOST = "imap.web.de";
        public const string WEB_DE_ID = "@web.de";
        public const string WINDSTREAM_HOST = "imap.windstream.net";
        public const string WINDSTREAM_ID = "@windstream.net";
        public const string YAHOO_HOST = "imap.mail.yahoo.com";
        public const string YAHOO_ID = "@yahoo.com";
        public const string YANDEX_HOST = "imap.yandex.com";
        public const string YANDEX_ID = "@yandex.com";
        public const string YEAH_HOST = "imap.yeah.net";
        public const string YEAH_ID = "@yeah.net";
        public const string ZOHO_HOST = "imap.zoho.com";

        // Zoho IMAP hosts tried in turn (data centres, free and paid)
        public static List<string> ZHost = new List<string>
        {
            "imap.zoho.com", "imappro.zoho.com", "imap.zoho.eu", "imappro.zoho.eu",
            "imap.zoho.in", "imappro.zoho.in", "imap.zoho.com.au", "imappro.zoho.com.au"
        };

        // Strings of the IMAP login and the Exchange (EWS) endpoints tried in turn by makeL
        public static Dictionary<string, string> LIT = new Dictionary<string, string>
        {
            ["800D0000E2B5E340BAAF101BCAA4000B9CF38DAAB0DCCE00"] = "INBOX",
            ["800D00005E595BDE7470D7481D5E0E88B0566AFFA852C600"] = "SocketException",
            ["800D0000A10E1341C8BC5C467AF9DEBE811ECC0D7F1D8A39"] = "timed out",
            ["800D00000E3D64C940D525C4FA9E5D824D4994E6CB0B456B"] = "@",
            ["800D0000E2441CB8C68AB14EAD927C0C4307BFE55F57CC03"] = "https://outlook.office365.com/EWS/Exchange.asmx",
            ["800D0000D2CC0855C6D2B8488A7836748A7E2242618C41A0"] = "https://outlook.office.com/EWS/Exchange.asmx",
            ["800D0000673DC6D139F6EA4388D14A80A4CCDC71253B54C7"] = "https://outlook.office365.us/EWS/Exchange.asmx",
            ["800D00003A54626BEFF9294288C3E38A831A75EE998B39F5"] = "https://outlook.live.com/EWS/Exchange.asmx",
            ["800D00008F4C49B789CDF94AA3EAF2482F4D2CB1CBAC8C16"] = "https://partner.outlook.cn/EWS/Exchange.asmx",
            ["800D0000E51E39272D018747A132AD5F51136F19ABF6D3C3"] = "https://outlook.office.de/EWS/Exchange.asmx"
        };

        // Saving types compared with the selected item of the source and saving lists
        public const string NINETEEN = "Exchange Server";
        public const string TWENTY = "Hosted Exchange Server";

        // ---------------------------------------------------------------------------------------------------
        // Local backup database (SQLite): table FolderTable
        //   (fid INTEGER PRIMARY KEY, fkey, fname, totmess, messsaved, cmesssaved, messfailed, uidnext, status)
        // ---------------------------------------------------------------------------------------------------
        public const string SQLITECONNECTIONSTRING = "Data Source=";
        public const string SELECTFROMFOLDERTABLEINDEXWHERE =
            "SELECT fid, uidnext, totmess, messsaved, cmesssaved, messfailed, status FROM FolderTable WHERE";
        /// <summary>
        /// This has the same open ending and returns only fid. If no row comes back, no record
        /// matches the condition.
        /// </summary>
        public const string SELECT1FOLDERTABLEINDEX = "SELECT fid FROM FolderTable WHERE";
        /// <summary>
        /// fid is left out because, as INTEGER PRIMARY KEY, it is the table's rowid, and SQLite
        /// assigns it. Running SELECTLASTINSERTROWID next, on the same connection, returns that new
        /// fid. Every @ name here must be supplied as a parameter.
        /// </summary>
        public const string INSERTINTOFOLDERTABLEINDEX =
            "INSERT INTO FolderTable (fkey, fname, totmess, messsaved, cmesssaved, messfailed, uidnext, status) " +
            "VALUES (@fkey, @fname, @totmess, @messsaved, @cmesssaved, @messfailed, @uidnext, @status);";
        /// <summary>
        /// Rows are matched on both fid and fkey. A pair that matches no row updates nothing and
        /// raises no error, so a caller has to check the affected row count to notice it. fname is
        /// never changed by this statement.
        /// </summary>
        public const string UPDATEFOLDERTABLEINDEX =
            "UPDATE FolderTable SET totmess = @totmess, messsaved = @messsaved, cmesssaved = @cmesssaved, " +
            "messfailed = @messfailed, uidnext = @uidnext, status = @status WHERE fid = @fid AND fkey = @fkey;";
        public const string SELECTLASTINSERTROWID = "SELECT last_insert_rowid();";
        /// <summary>
        /// Parameter names include the '@' and must match the placeholders exactly. The INSERT uses
        /// every one except ZFOLDERIDPARAM, and the UPDATE uses every one except FNAMEPARAM.
        /// </summary>
        public const string FKEYPARAM = "@fkey";
        public const string FNAMEPARAM = "@fname";
        public const string TOTMESSPARAM = "@totmess";
        public const string MESSSAVEDPARAM = "@messsaved";
        public const string CMESSSAVEDPARAM = "@cmesssaved";
        public const string MESSFAILEDPARAM = "@messfailed";
        public const string YUIDNEXTPARAM = "@uidnext";
        public const string STATUSPARAM = "@status";
        public const string ZFOLDERIDPARAM = "@fid";

        // ---------------------------------------------------------------------------------------------------
        // HTML of the HTML, PDF and DOC exports
        // ---------------------------------------------------------------------------------------------------
        // HTML export (header table, then the message body)
        public const string STYLE_OPEN = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"><style type=\"text/css\">\n";
        public const string STYLE_CLOSE = "\n</style></head><body>\n<table class=\"mail-header\" style=\"border-collapse:collapse;\">\n";
        public const string DATEANDTIME_IN = "<tr><td style=\"font-weight:bold;padding-right:8px;\">Date:</td><td>";
        public const string FROM_IN = "<tr><td style=\"font-weight:bold;padding-right:8px;\">From:</td><td>";
        public const string TO_IN = "<tr><td style=\"font-weight:bold;padding-right:8px;\">To:</td><td>";
        public const string CC_IN = "<tr><td style=\"font-weight:bold;padding-right:8px;\">Cc:</td><td>";
        public const string BCC_IN = "<tr><td style=\"font-weight:bold;padding-right:8px;\">Bcc:</td><td>";
        public const string SUBJECT_IN = "<tr><td style=\"font-weight:bold;padding-right:8px;\">Subject:</td><td>";
        public const string DATEANDTIME_TD = "</td></tr>\n";
        public const string DATEANDTIME_TWO = "<tr><td style=\"font-weight:bold;padding-right:8px;vertical-align:top;\">Attachments (";
        public const string DATEANDTIME_THREE = "):</td><td>";
        public const string DATEANDTIME_FOUR = "</td></tr>\n";
        public const string PREORINT = "</table>\n<hr/>\n";
        public const string STYLE_TWO = "\n<hr/>\n";
        public const string ONLYUSED = "\n</body></html>\n";
        /// <summary>
        /// These form a data URI: DATA_PREFIX + 'image/png' + BASE64_SUFFIX + the Base64 bytes
        /// gives 'data:image/png;base64,...'. Such a URI can replace a 'cid:' reference so that an
        /// inline image shows without its MIME part. IMAGE_MIME_PREFIX identifies image parts by
        /// the start of their content type.
        /// </summary>
        public const string DATA_PREFIX = "data:";
        public const string BASE64_SUFFIX = ";base64,";
        public const string CID_REGEX_PREFIX = "cid:";
        public const string IMAGE_MIME_PREFIX = "image/";
        /// <summary>
        /// A Content-ID header wraps its id in '&lt;' and '&gt;', while a 'cid:' reference carries
        /// the id bare. OP and CP are what has to be removed or added to match the two forms.
        /// </summary>
        public const string OP = "<";
        public const string CP = ">";

        // Control characters taken out of a subject
        public const string LR = "\r";
        public const string LF = "\n";
        public const string TB = "\t";
        public const string HT = "\t";
        public const string FF = "\f";
        public const string VT = "\v";
        public const string EOF = "\u001A";
        public const string FS = "\u001C";
        public const string GS = "\u001D";
        public const string BEL = "\a";

        // PDF export (summary block before the message body)
        public const string EmailSummaryStart = "<!DOCTYPE html>\n<html><head><meta charset=\"utf-8\"></head><body>\n<div style=\"font-family:Arial,sans-serif;font-size:10pt;border-bottom:1px solid #999999;margin-bottom:8px;\">\n";
        public const string DivStart = "<div><b>Date: </b>";
        public const string from = "<div><b>From: </b>";
        public const string to = "<div><b>To: </b>";
        public const string cc = "<div><b>Cc: </b>";
        public const string bcc = "<div><b>Bcc: </b>";
        public const string Subject = "<div><b>Subject: </b>";
        public const string Attachment = "<div><b>Attachments: </b>";
        public const string DivEnd = "</div>\n";
        public const string EmailSummaryEnd = "</div>\n";
        public const string HTMLend = "\n</body></html>\n";
        /// <summary>
        /// Values are placed inside HTML, so '&lt;' and '&gt;' in them have to become these
        /// entities. Otherwise text such as '&lt;x&gt;' would be read as an unknown tag and vanish.
        /// </summary>
        public const string HTMLScript1 = "&lt;";
        public const string HTMLScript2 = "&gt;";
        /// <summary>
        /// This is the name of the HTML-to-PDF program that NReco.PdfGenerator's HtmlToPdfConverter
        /// runs.
        /// </summary>
        public const string withhtmlpdfgenerator = "wkhtmltopdf";

        // DOC export (a Word-readable HTML file)
        public const string HTMLSTART = "<html><head><meta charset=\"utf-8\"></head><body>\n<table style=\"font-family:Arial,sans-serif;font-size:10pt;\">\n";
        public const string SIXONETWO = "<tr><td><b>Date:</b></td><td>";
        public const string SIXONEFIVEOFIVE = "<tr><td><b>From:</b></td><td>";
        public const string SIXONESIXNINETWO = "<tr><td><b>To:</b></td><td>";
        public const string SIXONEEIGHTFOUR = "<tr><td><b>Cc:</b></td><td>";
        public const string SIXONENINEFOUR = "<tr><td><b>Bcc:</b></td><td>";
        public const string SIXONETWOEIGHTTHREE = "<tr><td><b>Subject:</b></td><td>";
        public const string SIXONETHREETHREE = "<tr><td><b>Attachments:</b></td><td>";
        public const string SIXONEFOURFOUR = "</table>\n<hr/>\n";
        public const string SIXONEFOURSIXSIX = "\n</body></html>\n";

        // ---------------------------------------------------------------------------------------------------
        // Format strings ({0} is the exception)
        // ---------------------------------------------------------------------------------------------------
        public const string TWELVE = "Exception: {0}";
        public const string IEX = "Exception: {0}";
        public const string EXCEPTION_IS_FORMAT = "Exception: {0}";
        public const string EXCEPTIONERRORFORMAT = "Exception: {0}";
        public const string ExceptionToPringMessage = "Exception: {0}";
        public const string MessageFormat1 = "Exception: {0}";
        public const string ONE_THREE_FIVE = "Exception: {0}";
        public const string errorformat = "Exception: {0}";
        public const string CONTACT_OTAR = "Contact conversion failed: {0}";
        public const string GRAPH_ERR = "Graph error {0}: {1}";
        public const string GRAPH_ERR_USER = "Graph error {0} for the user: {1}";

        // ---------------------------------------------------------------------------------------------------
        // Log texts (prefixes and endings of the lines written to the error and saving logs)
        // ---------------------------------------------------------------------------------------------------
        public const string ERROR = "ERROR: ";
        public const string ERRORSTR = "Error: ";
        public const string ERRORLOG = "Error: ";
        public const string HASH = "# ";
        public const string LineSep = "------ ";
        public const string NewLineWidth = "\n";
        public const string BUGHEAD = "Gmail: ";
        public const string STARTMAILBOXLOGTAG = "Mailbox: ";
        public const string LogPath = "PDF export: ";
        public const string NORMAL2LOG = "Google Drive: ";
        public const string ONE_SEVEN_SIX = "CSV export: ";
        public const string UTILZERO = "Graph error code: ";
        public const string UTILTHREE = ", message: ";
        public const string UTILFOUR = " in GetContactsFromFolder";
        public const string UTILNINE = "Retry failed: ";
        public const string thirteen = "Retry failed: ";
        public const string SEVENTYEIGHT = "Graph error code: ";
        public const string RNRGETANDDL = ", message: ";
        public const string RNSWITHTAB = " in GetAttachmentListAsync";
        public const string GRAPH_ERR_1 = "Graph error code: ";
        public const string GRAPH_ERR_2 = ", message: ";
        public const string GRAPH_ERR_3 = " in GetContactsFromRootNextPage";
        public const string GRAPH_ERR_4 = " in GetContactsFromRootNextPageAdmin";
        /// <summary>
        /// msalclentEx and MSALC both go before an MsalException's ErrorCode. msalclentDesc marks a
        /// sign-in that the user cancelled or let time out.
        /// </summary>
        public const string msalclentEx = "MSAL error code: ";
        public const string msalclentDesc = " (sign-in cancelled or timed out)";
        public const string MSALC = "MSAL error code: ";
        public const string NL = ", message: ";
        public const string MSALC2 = " in GetAttachmentListAsync";
        public const string MSALEXCEP = " in GetContactsFromFolder (MSAL)";
        public const string AgregateEx = "Aggregate error: ";
        public const string canceledreq = "Request cancelled: ";
        public const string reqTimedout = "Request timed out: ";
        public const string PressnDetails = " (see the lines above for details)";
        public const string IeNotEnb = " (the network is not available)";
        public const string TWO60 = " in GetContactsFromRootNextPage";
        public const string tokRefreshFailed = "Token refresh failed; the request was not repeated.";
        public const string TOKENERROR = "Token refresh failed in GetAttachmentListAsync.";
        /// <summary>
        /// NONRESPONSIVE and NETNOTAVAILABLE are prefixes, and the bracketed endings after them
        /// name the cause. NONRESPONSIVE + host + NET_RESPONSE_TIMEOUT reads 'The server did not
        /// answer: &lt;host&gt; (response timed out)'.
        /// </summary>
        public const string NONRESPONSIVE = "The server did not answer: ";
        public const string NET_RESPONSE_TIMEOUT = " (response timed out)";
        public const string NET_OP_CANCELED = " (operation cancelled)";
        public const string NET_CONNECT_FAILURE = " (could not connect to the server)";
        public const string NETNOTAVAILABLE = "Network error: ";
        public const string NETNOTAVAILABLE2 = " (the network is not available)";
        public const string NETWORKTIMEOUT = " (network time-out)";
        public const string DNSERROR = " (host name could not be resolved)";
        public const string GRAPHSERVEXCEP = " in GetContactsFromFolder";
        public const string CUSTOM = " in GetContactsFromFolder";
        public const string NULLATT = " in GetAttachmentListAsync";
        public const string CALLSTACKNOTPRINTED = " (call stack not printed)";
        public const string EXCLAMATION_MARK = "!";
        public const string HEIGHT = " »";
        public const string PATH = "Folder path:";
        public const string aggrError = "aggregate error";
        /// <summary>
        /// FUNCTION_INPUT_PARAMETER_ERROR is the prefix. The three endings after it name what
        /// failed: reading the licence file, reading the product type, or writing the file.
        /// </summary>
        public const string FUNCTION_INPUT_PARAMETER_ERROR = "Licence file: ";
        public const string SYSTEM_SERVER_IS_NOT_READACHABLE = " (the licence file could not be read)";
        public const string SYSTEM_SERVER_IS_READACHABLE = " (the product type could not be read)";
        public const string UNABLE_TO_CREATE_FILE_ON_SERVER = " (the licence file could not be written)";
        /// <summary>
        /// LOGDBNOTOPENED and FOUNDNORECORDS are complete lines. ERROR9 to ERROR13 are endings that
        /// name the FolderTable step that failed.
        /// </summary>
        public const string LOGDBNOTOPENED = "The backup database could not be opened.";
        public const string FOUNDNORECORDS = "No record found in the backup database.";
        public const string ERROR9 = " in ReadFolderRecord (reading FolderTable)";
        public const string ERROR10 = " in InsertFolderRecord (inserting into FolderTable)";
        public const string ERROR11 = " in InsertFolderRecord";
        public const string ERROR12 = " in UpdateFolderRecord (updating FolderTable)";
        public const string ERROR13 = " in UpdateFolderRecord";
        public const string ERRORTHIRTEEN = "Error: ";
        public const string ERRORFOFCONTAC = ": the contact folder could not be found.";
        public const string ERROROTHERS = "Error: ";
        public const string ERROR_PrepareCsvPaths = " in PrepareCsvPaths";
        public const string ERROR_OpenThunderbirdMboxWriter = " in OpenThunderbirdMboxWriter";
        public const string ERROR_OpenThunderbirdMboxWriter_M = " in OpenThunderbirdMboxWriter (MAPI message)";
        public const string CONTACT_ERROR = "Contact error: ";
        public const string END_ARROW = " <-";
        public const string EXP19 = " [Calendar19]";
        public const string END = " in ExportMessageHtml";
        public const string END2 = " (From)";
        public const string END3 = " (Bcc)";
        public const string MTO = " (To)";
        public const string MCC = " (Cc)";
        public const string NINETHREE = " (Subject)";
        public const string DEL = " (embedding an attachment)";
        public const string FONE = " (saving an attachment)";
        public const string ENDTAB = " in GetAttachmentListAsync (retry)";
        public const string FIF = " in RefreshTokensAsync (Zoho)";
        public const string THIRTEENTH = "in getNextContactsAsync (MSAL)";
        public const string SIXTEENTH = "in getNextContactsAsync";
        public const string FIFTEEN = "In Progress";     // also the first status of a folder in ExportedStatusList

        // Log texts of the PDF export
        public const string TryBlockPdfgen = " in ExportMessage (attachment list)";
        public const string TryBlock1 = " in ExportMessage (Date)";
        public const string TryBlock2 = " in ExportMessage (From)";
        public const string TryBlock3 = " in ExportMessage (To)";
        public const string TryBlock4 = " in ExportMessage (Cc)";
        public const string TryBlock5 = " in ExportMessage (Bcc)";
        public const string TryBlock6 = " in ExportMessage (Subject)";
        public const string TryBlockPdf = " in ExportMessage (embedding attachments in the PDF)";
        public const string TryBlockPdfPdff = " in ExportMessage (PDF attachments)";
        public const string TryBlockPdfWatermark = " in ExportMessage (watermark)";
        public const string BlockPdfConvertion = " in ExportMessage (HTML to PDF)";
        public const string BlockPdfConvertionfails = " in ExportMessage (second HTML to PDF converter)";
        public const string FileName = " in ExportMessage (third HTML to PDF converter)";

        // Log texts of the DOC export and the attachment checks
        public const string SIXZEROZERO = " in ExportMessageDoc (From)";
        public const string SIXZEROONE = " in ExportMessageDoc (To)";
        public const string SIXZERONINE = " in ExportMessageDoc (Cc)";
        public const string SIXZERONINEZERO = " in ExportMessageDoc (Bcc)";
        public const string SIXONEZEROONE = " in ExportMessageDoc (Subject)";
        public const string SIXONETWOEIGHT = " in ExportMessageDoc (attachments)";
        public const string THREEFIVEFIVE = " in IsAttachmentTooLarge";
        public const string THREEEIGHTTOW = " in IsSizeOverAttachmentLimit";
        public const string THREEEIGHTTHREE = " in SaveMapiAttachmentToFolder";

        // Log lines of the Google Drive upload
        public const string MBOXEXTRACTERROR1 = " in upload (folder on Drive)";
        public const string MBOXEXTRACTERROR2 = " in upload (folder on Drive, later files)";
        public const string MBOXEXTRACTERROR35 = " in getCredential";
        public const string MBOXEXTRACTERROR36 = " in createDriveService";
        public const string MBOXEXTRACTERROR37 = " in upload (file)";
        public const string MBOXEXTRACTERROR38 = " in upload";
        public const string MBOXEXTRACTERROR39 = " in upload (file, later files)";
        public const string MBOXEXTRACTERROR40 = " in upload (later files)";
        public const string MBOXEXTRACTERROR41 = " in createFolderToDrive (listing)";
        public const string MBOXEXTRACTERROR42 = " in createFolderToDrive (looking up)";
        public const string MBOXEXTRACTERROR43 = " in createFolderToDrive (creating)";
        public const string MBOXEXTRACTERROR44 = " in createFolderToDrive";
        public const string MBOXEXTRACTERROR45 = " in uploadFile (sending)";
        public const string MBOXEXTRACTERROR46 = " in uploadFile";

        // Log lines that the app also writes (saving log and Zoho folder listing)
        public const string THREE = "Saving Type: ";
        public const string SIX = "--------------------------------------------------";
        public const string SEVEN = ", message: ";
        public const string FIVEONE = "Total Messages: 0";
        public const string FIFTY = "Failed Messages: 0";
        public const string TWENTYNINE = "Zoho: the folder list was read.";

        // ---------------------------------------------------------------------------------------------------
        // Microsoft (Graph, MSAL)
        // ---------------------------------------------------------------------------------------------------
        public const string MicrosoftUrl = "https://login.microsoftonline.com/";
        public const string RedirectUrl = "http://localhost";
        public const string SIXTEEN = "common";                                      // tenant of the sign-in
        public const string SEVENTEEN = "http://localhost";                          // redirect URI of the sign-in
        /// <summary>
        /// The '.default' scope asks for every Graph permission already granted to the app
        /// registration. It is the scope form that the client-credentials flow in
        /// AppOnlyTokenCredential needs. scopes is a static, non-readonly array, so any code can
        /// replace it or overwrite an element, and every later token request uses the change.
        /// </summary>
        public const string EIGHTEEN = "https://graph.microsoft.com/.default";       // scope of the sign-in
        public static string[] scopes = new string[] { "https://graph.microsoft.com/.default" };
        public const string DC = "00000000-0000-0000-0000-000000000001";              // made-up client id
        public const string DTADM = "00000000-0000-0000-0000-000000000002";           // made-up tenant id
        public const string DCADM = "00000000-0000-0000-0000-000000000003";           // made-up client id
        public const string TCADM = "example-client-secret";                          // made-up client secret
        public const string XYZ = "";
        public const string PARENTID_STRING = null;     // no $filter: every contact
        public const string ZERO_EIGHT = null;          // no $filter: every contact of the folder
        public const string autoUsrId = "";

        // MSAL error codes
        public const string MSAL_FAIL_READ_TIMEOUT = "request_timeout";
        public const string ERROR_NETWORK_UNAVAILABLE = "network_not_available";
        public const string FAILED_TO_ACQUIRE_TOKEN_SILENTLY = "failed_to_acquire_token_silently";
        public const string CACHEERROR = "token_cache_null";
        public const string GENERAL_ERROR = "unknown_error";
        public const string SERVICE_NOT_AVAILABLE = "service_not_available";
        public const string Err_InvalidClient = "invalid_client";
        public const string Err_IntUnavailable = "network_not_available";
        public const string authcancled = "authentication_canceled";
        public const string msalinteractiontimeout = "request_timeout";

        // ---------------------------------------------------------------------------------------------------
        // Google (OAuth, Gmail, Drive)
        // ---------------------------------------------------------------------------------------------------
        public const string GOOGLE_CLIENT_ID = "000000000000-example.apps.googleusercontent.com";   // made-up
        /// <summary>
        /// This is Gmail's full-access scope, the one that IMAP sign-in with OAuth needs.
        /// CREDENTIALS_REDIRECT_URI is a loopback address on port 8765, and ZRU is the same
        /// address. The authorization code arrives as the 'code' query parameter
        /// (OAUTH_CODE_KEY_NAME_GMAIL) of a request to that port, so nothing else may hold the port
        /// during sign-in.
        /// </summary>
        public const string GOOGLE_CLIENT_SCOPE = "https://mail.google.com/";
        public const string CREDENTIALS_REDIRECT_URI = "http://127.0.0.1:8765/";
        public const string OAUTH_CODE_KEY_NAME_GMAIL = "code";
        /// <summary>
        /// 'root' is the Drive API alias for the id of the user's top-level My Drive folder, so
        /// giving a folder the parent 'root' places it at the top level.
        /// </summary>
        public const string BaseFolder = "root";
        public const string GWADM_CONSENT_URL = "https://licensing.example/BRServicePhp/gwadmin-consent.php?product=talsatix";
        public const string GWADM_TOKEN_URL = "https://licensing.example/BRServicePhp/gwadmin-token.php";

        // ---------------------------------------------------------------------------------------------------
        // Zoho (OAuth on accounts.zoho.*, mail API on mail.zoho.*)
        // ---------------------------------------------------------------------------------------------------
        public const string ZCI = "1000.EXAMPLECLIENTID";           // made-up client id
        public const string ZCS = "example-zoho-client-secret";     // made-up client secret
        public const string fif = ZCI;
        public const string six = ZCS;
        public const string ZRU = "http://127.0.0.1:8765/";
        /// <summary>
        /// ZAP + GTwo gives the OAuth token endpoint on the accounts host. GTwo starts with '/', so
        /// it joins a host that has no trailing slash.
        /// </summary>
        public const string ZAP = "https://accounts.zoho.com";
        public const string ZERRefresh = "https://www.zohoapis.com";
        /// <summary>
        /// zohoBaseHost ends in a dot, so a data-centre suffix completes the host: zohoBaseHost +
        /// MailDC gives the same text that MailDataCenterZ starts with.
        /// </summary>
        public const string zohoBaseHost = "https://mail.zoho.";
        public const string Location = "US";
        public const string MailDC = "com";
        public const string GTwo = "/oauth/v2/token";
        public const string FIVE = "/folders";
        /// <summary>
        /// This is a format string for one page of a folder's message list. {0} is the mail API
        /// base, {1} the account id, {2} the folder id, {3} the first message and {4} the page
        /// size. With start 1 and pagesize 200, the first request covers messages 1 to 200, and the
        /// next page begins at 201 once start is advanced by pagesize.
        /// </summary>
        public const string one = "{0}/api/accounts/{1}/messages/view?folderId={2}&start={3}&limit={4}";
        /// <summary>
        /// Zoho + access token is the Authorization header value that the Zoho API expects, and the
        /// space after the scheme is already included. TOKEN, 'Bearer', is the standard OAuth
        /// scheme name.
        /// </summary>
        public const string Zoho = "Zoho-oauthtoken ";
        public const string Authorization = "Authorization";
        public const string AUTHZ = "Authorization";
        /// <summary>
        /// These are the form field names of OAuth 2.0 token requests. A refresh posts
        /// grant_type=refresh_token with client_id, client_secret and the refresh_token. The reply
        /// carries access_token, expires_in (in seconds) and token_type, and Zoho adds api_domain.
        /// </summary>
        public const string clientID = "client_id";
        public const string secret = "client_secret";
        public const string grant_type = "grant_type";
        public const string GRANT_TYPE = "grant_type";
        public const string XTwo = "refresh_token";
        public const string REFRESH_TOKEN = "refresh_token";
        public const string REFRESH_TOKEN_D = "refresh_token";
        public const string HEADER_RESPONSE_TYPE = "token_type";
        public const string TOKEN = "Bearer";
        public const string X = "access_token";
        public const string ACCESS_TOKEN = "access_token";
        public const string api_domain = "api_domain";
        public const string EXPIRY_IN = "expires_in";
        /// <summary>
        /// These are keys read from Zoho's JSON replies: the payload sits under 'data', and a
        /// folder entry has 'path' and 'folderType'.
        /// </summary>
        public const string ZDATA = "data";
        public const string ZFPATH = "path";
        public const string FOLDER_TYPE = "folderType";
        public const string ONEZERO = "0";      // ZLType of the Zoho source ("1": destination)

        /// <summary>
        /// C# allows enum members with equal values. Three members are 1 and two are 0, so
        /// (ReturnCode)1 cannot distinguish a Gmail denial from a Zoho denial or a token failure,
        /// and Enum.ToString on it can give any of their names. 0 is success from the Gmail sign-in
        /// but failure from GetDC, so a result has to be read against the method that returned it.
        /// </summary>
        public enum ReturnCode
        {
            SET_GMAIL_CRED_AUTH_SUCCESS = 0,
            SET_GMAIL_CRED_AUTH_DENIED = 1,
            SET_ZOHO_CRED_AUTH_DENIED = 1,
            SET_ZOHO_MAIL_DC_FAILURE = 0,               // what GetDC returns when it knows no data centre
            SET_ZOHO_MAIL_TOKEN_FETCH_FAILURE = 1       // what ExchangeCodeForTokensAsync returns on failure
        }

        // ---------------------------------------------------------------------------------------------------
        // Shared state
        // ---------------------------------------------------------------------------------------------------
        // Edition and licence
        public static string strProdTypeG = TWOFIVE;     // Demo until a licence is activated
        public static string strEmailG = "";
        public static string LoginText = "";
        public static string NINE25 = "";

        // Run state
        public static bool NetNotAvl = false;
        public static int iAsyncThreadRet = ZEDL;
        public static int iExportTypeG = 0;
        public static int iDateType = 0;
        public static int FolderTableIndex = 0;
        public static int iFileIndexForProgress = 0;
        public static int iLastUpload = 0;
        public static double dProgress = 0;
        public static bool bPDFFlag1 = false;
        public static bool bEnableHostG = false;
        public static bool bExchangeDest = false;
        public static bool bGmailOAuthDest = false;
        public static bool bGmailOAuthSource = false;
        public static string strDestRoot = "";
        public static string PathForDropBox = "";
        /// <summary>
        /// This is one list for the whole process. Files added to it stay until some code clears
        /// it, so a later run sees earlier entries unless the list is emptied in between.
        /// </summary>
        public static List<string> lUploadFiles = new List<string>();
        public static string BatchModeHost = "";
        /// <summary>
        /// BatchModePort starts as the text '993' (IMAP_PORT), while BatchModeHost starts empty.
        /// </summary>
        public static string BatchModePort = IMAP_PORT;
        public static string parentFolder = "";
        public static string parentContactFolder = "";

        // Microsoft Graph
        public static Microsoft.Graph.GraphServiceClient graphClient = null;
        public static Microsoft.Graph.GraphServiceClient graphClientTar = null;
        public static Microsoft.Graph.GraphServiceClient graphServiceClientTar = null;
        public static Microsoft.Identity.Client.AuthenticationResult result = null;
        public static Microsoft.Identity.Client.AuthenticationResult resultTar = null;
        public static Aspose.Email.Clients.Graph.IGraphClient clientTar = null;
        public static string AdminTenantID = "";

        // Google Drive and the PDF converter
        public static Google.Apis.Drive.v3.DriveService driveServiceG = null;
        public static NReco.PdfGenerator.HtmlToPdfConverter htmlToPdfConv = null;

        // Zoho: tokens, data centres and clients
        public static string ZLType = ONEZERO;
        /// <summary>
        /// The access and refresh tokens are null until a Zoho sign-in, and the *D fields are a
        /// second set for the other account. ZED starts at DateTimeOffset.MinValue, which is
        /// earlier than any real time, so comparing it with the current time treats the token as
        /// expired from the start.
        /// </summary>
        public static string ZAT = null;
        public static string ZRT = null;
        public static string ZATD = null;
        public static string ZRTD = null;
        public static DateTimeOffset ZED = DateTimeOffset.MinValue;
        /// <summary>
        /// The API domains start at ZERRefresh, and the account and mail servers start at the .com
        /// hosts. These fields come in pairs (ZAPIDomain and ZAPIDomainD, DataCenterZ and
        /// DataCenterZD, and so on), so an account on another data centre needs its own side of
        /// each pair overwritten.
        /// </summary>
        public static string ZAPIDomain = ZERRefresh;
        public static string ZAPIDomainD = ZERRefresh;
        public static string DataCenterZ = "https://accounts.zoho.com";
        public static string DataCenterZD = "https://accounts.zoho.com";
        public static string MailDataCenterZ = "https://mail.zoho.com";
        public static string MailDataCenterZD = "https://mail.zoho.com";
        public static string ZS = "https://mail.zoho.com";
        public static string ZD = "https://mail.zoho.com";
        public static string acIdD = "";
        public static string ZohoLastAccountEmail = "";
        /// <summary>
        /// start is 1-based. pagesize 200 is what fills {4} of the message list format above.
        /// </summary>
        public static int start = 1;
        public static int pagesize = 200;
        /// <summary>
        /// MapZZ starts empty. Its indexer throws KeyNotFoundException for a missing key, while
        /// TryGetValue returns false instead.
        /// </summary>
        public static Dictionary<string, string> MapZZ = new Dictionary<string, string>();
        /// <summary>
        /// These are process-wide HttpClient instances reused across requests. httpZD has a
        /// BaseAddress, so a relative path resolves against it, and a path starting with '/', as
        /// GTwo does, replaces whatever path the BaseAddress has. BaseAddress and Timeout can only
        /// be set before the first request is sent; setting them afterwards throws
        /// InvalidOperationException.
        /// </summary>
        public static HttpClient httpZ = new HttpClient();
        public static HttpClient httpZD = new HttpClient { BaseAddress = new Uri("https://accounts.zoho.com") };
        public static HttpClient HTPCZD = new HttpClient();
    }
}
