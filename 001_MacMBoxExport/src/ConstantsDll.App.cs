/*
 * Declares the app-side constants and static state of ConstantsDll: product and About texts, web
 * page addresses, saving-type titles with their image names and aliases, and export type numbers.
 * It also holds help, alert, report and log texts, file, calendar and folder names, provider error
 * fragments, sign-in objects and batch-mode lists. Being a static partial class, it merges with
 * the members in ConstantsDll.cs into one type, with one set of static fields for the whole
 * process. Const members are copied into every caller at compile time, so a change needs the
 * callers rebuilt. The static fields are initialized once, on first use, and are then written and
 * read by whichever code runs, with no locking here.
 */
using System;
using System.Collections.Generic;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
    // The part of ConstantsDll that only the app (003_TALSATIX) uses: texts, names and shared state.
    public static partial class ConstantsDll
    {
        // Product, edition and About texts
        public const string PRODUCTNAMEDEMO = "TalsaTix Email Backup (Demo)";
        /// <summary>
        /// Edition titles next to PRODUCTNAMEDEMO. They line up with the three edition values of
        /// strProdTypeG: '1' Demo, '2' Standard and '3' Pro. PRODUCTNAMELIC is the name with no
        /// edition word.
        /// </summary>
        public const string STANDARD_PRODUCTNAME = "TalsaTix Email Backup Standard";
        public const string PRO_PRODUCTNAME = "TalsaTix Email Backup Pro";
        public const string PRODUCTNAMELIC = "TalsaTix Email Backup";
        public const string ABOUTUS_COPYRIGHT = "Copyright © TalsaTix. All rights reserved.";
        /// <summary>
        /// WEBSITEABT, SUPPORTURLABT and BUYURLABT are display texts, not addresses. The matching
        /// page addresses are the separate constants WEBSITE, SUPPORTURL and BUYURL below, so a
        /// text and its address have to be changed together.
        /// </summary>
        public const string WEBSITEABT = "docs.example";
        public const string SUPPORTURLABT = "Support";
        public const string BUYURLABT = "Buy Now";

        // Web pages (placeholders on the documentation and licensing hosts)
        public const string WEBSITE = "https://docs.example/";
        /// <summary>
        /// Every help address here is absolute, with scheme and host, so it can be handed straight
        /// to a browser. None is built by joining a path to WEBSITE.
        /// </summary>
        public const string HELPURL = "https://docs.example/help/";
        public const string SUPPORTURL = "https://docs.example/support.html";
        public const string BUYURL = "https://licensing.example/buy.html";
        public const string IMAPHELPURL = "https://docs.example/help/imap.html";
        public const string IMAPHELPURL_NEW = "https://docs.example/help/imap-app-password.html";
        public const string ADMIN_HELP = "https://docs.example/help/admin-backup.html";
        public const string ADMIN_CSV_HELP = "https://docs.example/help/admin-csv.html";
        public const string AOL_HELP_LINK = "https://docs.example/help/aol-app-password.html";
        public const string GMAIL_HELP_LINK = "https://docs.example/help/gmail-app-password.html";
        public const string GMX_HELP_LINK = "https://docs.example/help/gmx-imap.html";
        public const string PROTON_HELP_LINK = "https://docs.example/help/proton-bridge.html";
        public const string YAHOO_HELP_LINK = "https://docs.example/help/yahoo-app-password.html";
        public const string YANDEX_HELP_LINK = "https://docs.example/help/yandex-app-password.html";
        public const string ZOHO_HELP_LINK = "https://docs.example/help/zoho-app-password.html";
        /// <summary>
        /// TENFOURFIVE is the batch-mode CSV help page, and TENFOURSIX holds the same page as
        /// IMAPHELPURL. The two IMAP help constants therefore have to be changed together to stay
        /// in step.
        /// </summary>
        public const string TENFOURFIVE = "https://docs.example/help/batchmode-csv.html";
        public const string TENFOURSIX = "https://docs.example/help/imap.html";
        /// <summary>
        /// Success and error pages on the licensing host. They share the GWADM prefix with
        /// GWADM_CONSENT_URL and GWADM_TOKEN_URL in ConstantsDll.cs.
        /// </summary>
        public const string GWADM_SUCCESS_URL = "https://licensing.example/BRServicePhp/gwadmin-success.php";
        public const string GWADM_ERROR_URL = "https://licensing.example/BRServicePhp/gwadmin-error.php";
        /// <summary>
        /// This is the OpenID Connect discovery document of the multi-tenant 'common' Microsoft
        /// sign-in endpoint. A GET on it returns JSON that names the authorization and token
        /// endpoints.
        /// </summary>
        public const string MSNURL = "https://login.microsoftonline.com/common/v2.0/.well-known/openid-configuration";

        // Saving types: titles of the Tab2Combo items (TANodd) and their image names (TANeven), 0 to 28
        public const string TAN01 = "PST";
        /// <summary>
        /// Titles and image names alternate: each odd TAN is a title and the next even TAN is its
        /// lower-case image name. Item n of the list, counted from 0, is TAN(2n+1) with TAN(2n+2).
        /// For example, TAN47 'Office 365' and TAN48 'office365' are item 23, and TAN57 with TAN58
        /// closes the list as item 28.
        /// </summary>
        public const string TAN02 = "pst";
        public const string TAN03 = "EML";
        public const string TAN04 = "eml";
        public const string TAN05 = "EMLX";
        public const string TAN06 = "emlx";
        public const string TAN07 = "MSG";
        public const string TAN08 = "msg";
        public const string TAN09 = "MBOX";
        public const string TAN10 = "mbox";
        public const string TAN11 = "HTML";
        public const string TAN12 = "html";
        public const string TAN13 = "MHTML";
        public const string TAN14 = "mhtml";
        public const string TAN15 = "CSV";
        public const string TAN16 = "csv";
        public const string TAN17 = "Thunderbird";
        public const string TAN18 = "thunderbird";
        public const string TAN19 = "OLM";
        public const string TAN20 = "olm";
        public const string TAN21 = "TXT";
        public const string TAN22 = "txt";
        public const string TAN23 = "DOC";
        public const string TAN24 = "doc";
        public const string TAN25 = "Gmail";
        public const string TAN26 = "gmail";
        public const string TAN27 = "Outlook";
        public const string TAN28 = "outlook";
        public const string TAN29 = "Hotmail";
        public const string TAN30 = "hotmail";
        public const string TAN31 = "Rediffmail";
        public const string TAN32 = "rediffmail";
        public const string TAN33 = "Yahoo";
        public const string TAN34 = "yahoo";
        public const string TAN35 = "Delete Email Attachments";
        public const string TAN36 = "deleteattachments";
        public const string TAN37 = "Extract Email Attachments";
        public const string TAN38 = "extractattachments";
        public const string TAN39 = "Extract Email Addresses";
        public const string TAN40 = "extractaddresses";
        public const string TAN41 = "PDF";
        public const string TAN42 = "pdf";
        public const string TAN43 = "IMAP Server";
        public const string TAN44 = "imap";
        public const string TAN45 = "G Suite";
        public const string TAN46 = "gsuite";
        public const string TAN47 = "Office 365";
        public const string TAN48 = "office365";
        public const string TAN49 = "Exchange Server";
        public const string TAN50 = "exchange";
        public const string TAN51 = "Hosted Exchange Server";
        public const string TAN52 = "hostedexchange";
        public const string TAN53 = "Dropbox";
        public const string TAN54 = "dropbox";
        public const string TAN55 = "Google Drive";
        public const string TAN56 = "googledrive";
        public const string TAN57 = "Zoho Mail";
        public const string TAN58 = "zoho";
        /// <summary>
        /// NINE19 is the image file extension without its dot, so joining TAN02, DOT and NINE19
        /// gives 'pst.png'. NINE20 is the text for saving types that only the Pro edition has.
        /// </summary>
        public const string NINE19 = "png";
        public const string NINE20 = "Available in the Pro edition";

        // The same titles where the code tests the selected saving type
        public const string SP = TAN01;
        /// <summary>
        /// Each alias is a compile-time copy of a TAN title, so testing the selected title against
        /// SP is testing it against 'PST'. Retitling a TAN item also changes every comparison made
        /// through its alias.
        /// </summary>
        public const string BM = TAN09;
        public const string SC = TAN15;
        public const string BT = TAN17;
        public const string MLO = TAN19;
        public const string TENTWOTHREE = TAN23;
        public const string TENTWOTWO = TAN41;
        public const string MI = TAN43;
        public const string MG = TAN25;
        public const string SG = TAN45;
        public const string FOS = TAN47;
        public const string UO = TAN27;
        public const string MH = TAN29;
        public const string ER = TAN31;
        public const string AY = TAN33;
        public const string TENEIGHTEEN = TAN53;
        public const string TENSEVENTEEN = TAN55;
        public const string TENTWOFOUR = TAN35;
        public const string TENTWOFIVE = TAN39;
        public const string ONEONEONE = TAN37;
        public const string ONEONEFIVE = TAN37;

        // Source name of Office 365 in the source list
        public const string FO = "Office 365";

        // Saving types of the Zoho-source worker, as what each of its branches does with GetSelectedExportType's number
        public const int IEXPORTTYPE_MSG = 0;
        /// <summary>
        /// The numbers do not form a run: 16, 17, 22, 23 and 26 have no name, and the last three
        /// jump to 101 through 103. They therefore work as switch labels, not as array indices.
        /// Several equal the CONVERT_* ids in ConstantsDll.cs: MBOX 4, CSV 7, MBOXTB 8
        /// (CONVERT_THUNDERBIRD), OLM 9 and IMAP 13.
        /// </summary>
        public const int IEXPORTTYPE_RTF = 1;
        public const int IEXPORTTYPE_HTML = 2;
        public const int IEXPORTTYPE_TXT = 3;
        public const int IEXPORTTYPE_MBOX = 4;
        public const int IEXPORTTYPE_EMLAPPLE = 5;
        public const int IEXPORTTYPE_EMLOUTLOOK = 6;
        public const int IEXPORTTYPE_CSV = 7;
        public const int IEXPORTTYPE_MBOXTB = 8;
        public const int IEXPORTTYPE_OLM = 9;
        public const int IEXPORTTYPE_EML = 10;
        public const int IEXPORTTYPE_GOOGLE_WORKSPACE = 11;
        public const int IEXPORTTYPE_MHTML = 12;
        public const int IEXPORTTYPE_G = 12;
        public const int IEXPORTTYPE_IMAP = 13;
        public const int IEXPORTTYPE_IMAP_GOOGLEWORKSPACE = 14;
        public const int IEXPORTTYPE_IMAP_OFFICE365 = 15;
        public const int IEXPORTTYPE_IMAP_OUTLOOKCOM = 18;
        public const int IEXPORTTYPE_IMAP_YAHOOEMAIL = 19;
        public const int IEXPORTTYPE_DROPBOX = 20;
        public const int IEXPORTTYPE_G_DRIVEBACKUP = 21;
        public const int IEXPORTTYPE_ATTACHMENT = 24;
        public const int IEXPORTTYPE_OFFICE365_ATTACH = 25;
        public const int IEXPORTTYPE_G_ATTACH = 27;
        public const int IEXPORTTYPE_IMAP_ICLOUDMAIL = 28;
        public const int IEXPORTTYPE_IMAP_ARUBAEMAIL = 101;
        public const int IEXPORTTYPE_IMAP_EARTHLINKEMAIL = 102;
        public const int IEXPORTTYPE_MONGODB = 103;

        // Help texts (tool tips and alerts)
        public const string From_HELP = "Only messages whose From address contains the text you type are saved.";
        /// <summary>
        /// The filter tool tips state each rule. From, To, Cc, Bcc and Subject are 'contains' tests
        /// on the typed text, Body looks for the text inside an address found in the body, and Size
        /// keeps messages up to the entered size. If a filter's behaviour changes, its text keeps
        /// stating the old rule until it is edited too.
        /// </summary>
        public const string To_HELP = "Only messages whose To addresses contain the text you type are saved.";
        public const string Cc_HELP = "Only messages whose Cc addresses contain the text you type are saved.";
        public const string Bcc_HELP = "Only messages whose Bcc addresses contain the text you type are saved.";
        public const string Sub_HELP = "Only messages whose subject contains the text you type are saved.";
        public const string Body_HELP = "Only messages whose body holds an e-mail address that contains the text you type are saved.";
        public const string Size_HELP = "Only messages up to the size you enter are saved.";
        /// <summary>
        /// The expected input is a comma-separated list of extensions, each with its leading dot.
        /// Splitting '.txt,.zip' on ',' (TWOFOUR below) gives '.txt' and '.zip'.
        /// </summary>
        public const string Att_HELP = "Type the file extensions to use, separated by commas, for example: .txt,.zip";
        public const string TAB2_AUTH_HELP_TEXT = "Click Authenticate and sign in to your account in the browser. The app then saves the backup there.";
        public const string TAB3_TB_HELP_TEXT = "The backup is saved into your Thunderbird profile folder. Close Thunderbird before you start.";

        // Alert texts
        public const string SEVENTY = "Attachment Settings";
        /// <summary>
        /// Alert titles and message bodies sit side by side. SEVENTY, SEVENONE, SEVENNINE,
        /// TENSIXTEEN and TENTWENTY are short titles, while the full sentences are the messages
        /// shown under them.
        /// </summary>
        public const string SEVENONE = "Invalid Attachment Size";
        public const string SIXEIGHT = "Please select at least one attachment type.";
        public const string SIXNINE = "Please enter the attachment size in KB.";
        public const string SEVENNINE = "Error";
        public const string TENFOURTEEN = "Authentication failed. Please try again.";
        public const string TENFIFTEEN = "Please select a profile to use.";
        public const string TENSIXTEEN = "No Profile Selected";
        public const string TENTWENTY = "Authenticate";
        public const string TENFOURONE = "Please select a CSV file with the email addresses and passwords.";
        public const string TENFOURTWO = "Please enter the IMAP host.";
        public const string TENFOURTHREE = "Please enter the IMAP port.";
        /// <summary>
        /// Activation outcomes: one success text with its title, then one message for each refusal
        /// or failure. These are a key not valid for the address, no connection, too many
        /// computers, a blocked key, and a key not found for the product.
        /// </summary>
        public const string TENTHREESIX = "Your product has been activated successfully.";
        public const string TENTHREESEVEN = "Activation Successful";
        public const string TENTHREEEIGHT = "The licence key is not valid for this email address.";
        public const string TENTHREEEIGHTONE = "The licence could not be activated. Please check the internet connection or contact support.";
        public const string TENTHREEEIGHTTWO = "This licence key is already activated on the largest number of computers it allows.";
        public const string TENTHREEEIGHTTHREE = "This licence key has been blocked. Please contact support.";
        public const string TENTHREEEIGHTFIVE = "This licence key was not found for this product.";

        // Saving report and log texts
        public const string FOUREIGHT = "Folder Name: ";
        /// <summary>
        /// FOURNINE and ONEONETHREE are complete starting lines with the count already 0. EIGHTONE
        /// and EIGHTTWO are the same labels ending in a space so a count can be appended, e.g.
        /// EIGHTONE + 12 reads 'Processed Messages: 12'.
        /// </summary>
        public const string FOURNINE = "Converted Messages: 0";
        public const string ONEONETHREE = "Processed Messages: 0";
        public const string EIGHTONE = "Processed Messages: ";
        public const string EIGHTTWO = "Converted Messages: ";
        public const string EIGHTTHREE = "Failed Messages: ";
        /// <summary>
        /// EIGHTFOUR also ends in a space. Joined to message numbers with SFOURZERO (', '), it
        /// reads 'Failed Message Numbers: 3, 7'.
        /// </summary>
        public const string EIGHTFOUR = "Failed Message Numbers: ";
        public const string EIGHTFIVE = "Total Messages: ";
        public const string EIGHTSIX = "Attachments Removed: ";
        public const string EIGHTSEVEN = "Email Addresses Extracted: ";
        public const string ONEONETWO = "Attachments Extracted: ";
        public const string TENNINTEEN = "Attachments Extracted: ";
        public const string EIGHTNINE = "Failed Messages: 0";
        public const string NINETY = "Status: Error";
        public const string TENFOURSEVEN = "Failed Messages:";
        public const string FIRSTFAIL = "Failed Messages:";
        /// <summary>
        /// SECSTRFAIL and THIRSTRFAIL label the subject and the date of one failed message.
        /// FTHSTRFAIL is a row of dashes that can separate one failed message's lines from the
        /// next.
        /// </summary>
        public const string SECSTRFAIL = "Message Subject: ";
        public const string THIRSTRFAIL = "Message Date: ";
        public const string FTHSTRFAIL = "--------------------";
        public const string HSTRFAIL = "";
        public const string SFOURZERO = ", ";
        public const string SEVENTHREE = "Message Count: ";
        public const string SEVENFOUR = " Message No: ";
        public const string LEFTPARAOWP = " (";
        /// <summary>
        /// FOURFIVE ends with a space and FOURSIX starts with one. So FOURFIVE + 5 + FOURSIX +
        /// 'Inbox' reads 'Message 5 could not be read in folder Inbox'.
        /// </summary>
        public const string FOURFIVE = "Message ";
        public const string FOURSIX = " could not be read in folder ";
        /// <summary>
        /// FIFTEEN in ConstantsDll.cs holds the same 'In Progress' text, so a status written with
        /// either constant compares equal to the other.
        /// </summary>
        public const string FOURTWO = "In Progress";
        public const string SEVENFIVE = "Completed";
        public const string SEVENEIGHT = "Aborted";

        // Report table and folder tree texts
        public const string TWOSIX = "Converted Counts";
        public const string TWOSEVEN = "Failed Counts";
        public const string THREETWO = "Processed Counts";
        public const string THREETHREE = "Att Removed";
        public const string FOURONE = "Email Id Extracted";
        public const string ONEONEFOUR = "Att Extracted";
        /// <summary>
        /// TENTWONINE and TENTWOEIGHT wrap a number after a name: 'Inbox' + ' (' + 42 + ')' gives
        /// 'Inbox (42)'.
        /// </summary>
        public const string TENTWONINE = " (";
        public const string TENTWOEIGHT = ")";
        /// <summary>
        /// TENTWOSIX and TENTWOSEVEN are exact folder names, with case and spaces counting in an
        /// ordinal comparison. NINEEIGHT is TENTWOSIX followed by '/', the start of a path below
        /// the archive such as 'Online Archive/Inbox'.
        /// </summary>
        public const string TENTWOSIX = "Online Archive";
        public const string TENTWOSEVEN = "Top of Information Store";
        public const string NINEEIGHT = "Online Archive/";
        public const string TENTWOONE = "User Name";
        public const string TENTHREETHREE = "KB";
        public const string TENTHREEFOUR = "MB";
        public const string TENTHREEFIVE = "GB";
        public const string TENNINETEEN = "Feb";
        public const string NINEONE = "English";
        public const string STRINGOperationEmptyStr = "";
        public const string EMPTY = "";

        // File names, extensions and patterns
        public const string DOT = ".";
        public const string TWOFOUR = ",";
        public const string TWOTHREE = "";
        /// <summary>
        /// TWONINE has the same text as INBOXONEDOT below and TWO in ConstantsDll.cs. On a server
        /// whose hierarchy delimiter is '.', a folder under the inbox is named like 'INBOX.Sent',
        /// and removing this prefix leaves 'Sent'.
        /// </summary>
        public const string TWONINE = "INBOX.";
        public const string THREEONE = "/Local/";
        /// <summary>
        /// In the Thunderbird mail folder layout, the subfolders of a mail folder file such as
        /// 'Inbox' live in a directory named 'Inbox.sbd'. Walking or building that layout needs
        /// this ending.
        /// </summary>
        public const string FOURTEEN = ".sbd";
        /// <summary>
        /// Search patterns in the Directory.GetFiles style. In .NET, '*.*' matches every file, with
        /// or without an extension, while '*.upload' matches only names ending in '.upload'.
        /// </summary>
        public const string FOURSEVEN = "*.*";
        public const string SEVENSEVEN = "*.upload";
        public const string SEVENSIX = "temp_message.eml";
        public const string FIVENINE = "Message_";
        public const string SIXTY = ".xml";
        /// <summary>
        /// SIXONE is the MIME type of a complete e-mail carried inside another message. SIXTWO,
        /// '.eml', is the extension such a part can be saved under.
        /// </summary>
        public const string SIXONE = "message/rfc822";
        public const string SIXTWO = ".eml";
        public const string SIXTHREE = ".doc";
        public const string SIXFOUR = ".docx";
        public const string SIXFIVE = ".xls";
        public const string SIXSIX = ".xlsx";
        public const string SIXSEVEN = ".pdf";
        /// <summary>
        /// There is one CSV file per address field, and they are the same five fields that
        /// From_HELP to Body_HELP describe.
        /// </summary>
        public const string FROMCSV = "From.csv";
        public const string TOCSV = "To.csv";
        public const string CCCSV = "Cc.csv";
        public const string BCCCSV = "Bcc.csv";
        public const string BODYCSV = "Body.csv";
        public const string FFNC = "";
        public const string DTokFile = "DropboxToken.txt";

        // Calendar (.ics) files merged for a folder
        public const string TEN0ONE = "TalsaTixTempAppointment";
        public const string TEN0TWO = ".ics";
        public const string TEN0THREE = "Appointment_";
        public const string TEN0FOUR = "Calendar";
        /// <summary>
        /// TEN0SEVEN equals 50 × 1024 × 1024.
        /// </summary>
        public const int TEN0SEVEN = 52428800;
        /// <summary>
        /// Each calendar line ends in CRLF, as iCalendar requires. A valid file opens with
        /// TEN0FIVE, holds VERSION (HUNDREDTEN) and PRODID (TENELEVEN) before any event, and closes
        /// with TEN0SIX or TENTHIRTEEN, which hold the same text.
        /// </summary>
        public const string TEN0FIVE = "BEGIN:VCALENDAR\r\n";
        public const string TEN0SIX = "END:VCALENDAR\r\n";
        public const string HUNDREDTEN = "VERSION:2.0\r\n";
        public const string TENELEVEN = "PRODID:-//TalsaTix//Email Backup//EN\r\n";
        public const string TENTWELVE = "METHOD:PUBLISH\r\n";
        public const string TEN0EIGHT = "CALSCALE:GREGORIAN\r\n";
        public const string TEN0NINE = "X-WR-CALNAME:Calendar\r\n";
        public const string TENTHIRTEEN = "END:VCALENDAR\r\n";

        // Folder names (source folder name parts and destination folders)
        public const string DF = "draft";
        /// <summary>
        /// These name parts are lower case, so a folder name must be lower-cased first or compared
        /// ignoring case. For example, 'Sent Items'.ToLowerInvariant().Contains(FIFTYSIXONE) is
        /// true. DF 'draft' is also a substring of DFS 'drafts', so a contains test with DF matches
        /// both.
        /// </summary>
        public const string DFS = "drafts";
        public const string FIFTYSIXONE = "sent";
        public const string FIFTYFIVETWO = "trash";
        public const string FIFTYSIX = "deleted";
        public const string STSPAM = "spam";
        public const string ZNINEJUNK = "junk";
        public const string STFOURZNINEBULK = "bulk";
        public const string HUGENINETWOTHREE = "archive";
        /// <summary>
        /// BACKL is '/', the separator inside the GMAIL* folder names below and at the end of
        /// NINEEIGHT.
        /// </summary>
        public const string BACKL = "/";
        /// <summary>
        /// These are three casings of the inbox name. IMAP treats INBOX case-insensitively, while
        /// an ordinary C# string comparison is case-sensitive, so exact matching needs the casing
        /// that the source reports.
        /// </summary>
        public const string INBOX = "Inbox";
        public const string INBOXSMALL = "inbox";
        public const string INBOXONEDOT = "INBOX.";
        public const string INF = "NotFound";
        public const string IMPORTANT1 = "Important";
        /// <summary>
        /// Gmail's IMAP names: INBOX plus the system folders under the '[Gmail]/' prefix, which
        /// ConstantsDll.cs also holds as THIRTY. Removing that prefix from '[Gmail]/Sent Mail'
        /// leaves 'Sent Mail'.
        /// </summary>
        public const string GMAILINBOX = "INBOX";
        public const string GMAILSENT = "[Gmail]/Sent Mail";
        public const string GMAILDRAFTS = "[Gmail]/Drafts";
        public const string GMAILTRASH = "[Gmail]/Trash";
        public const string GMAILSPAM = "[Gmail]/Spam";
        public const string GMAILIMPORTANT = "[Gmail]/Important";

        // Zoho message fields, IMAP flag and error texts the code looks for
        public const string ONEMESSAGEID = "messageId";
        /// <summary>
        /// Field names read from Zoho mail API JSON. A case-sensitive lookup of 'MessageId' would
        /// not find 'messageId'.
        /// </summary>
        public const string STATUS = "status";
        /// <summary>
        /// 'Seen' is the IMAP read flag, \Seen, without its backslash.
        /// </summary>
        public const string FOURTHREE = "Seen";
        /// <summary>
        /// These are fragments, not whole messages, so they can only match through a substring test
        /// on exception or server text. If a library words its message differently, the fragment no
        /// longer matches.
        /// </summary>
        public const string AUTHFAILED = "Authentication failed";
        public const string FIVEFOUR = "unexpectedly disconnected";
        public const string FIVEFIVE = "Unable to read data from the transport connection";
        public const string FIVESIX = "Connection reset";
        public const string FIVESEVEN = "timed out";
        public const string FIVEEIGHT = "does not exist";
        public const string FIVEEIGHTONE = "NONEXISTENT";
        public const string EIGHTEIGHT = "CreateFolder";
        public const string FIVETWOTWO = "The PST folder could not be created.";
        public const string FIVETHREETHREE = "The MBOX file could not be created.";
        public const int SENTDATE = 2;

        // Numbers
        public const int ATTACHMENTCOUNT25 = 25;
        public const int ATTACHMENTCOUNT20 = 20;
        public const int NINETEUPLOAD = 10;
        public const int ONHUDL = 100;
        public const int FIHUDL = 500;
        public const int ONTHDL = 1000;
        public const int FODL = 4;
        public const int TWEIDL = 28;
        public const int TWNIDL = 29;
        public const long NINETYNINE = 99;
        public const int DOTNETMAILBEE = 1;
        public const int DOTNETMAILKIT = 2;
        public const int ContinueOnError = 1;
        public static int RootTableIndex = 0;
        public const int er3 = 3;
        /// <summary>
        /// Holds the upper-case letters A to Z, then punctuation including a double quote and a
        /// backslash (escaped in the literal), and ends with a space; lower-case letters and digits
        /// are absent. readonly fixes only the reference, so code can still overwrite single
        /// elements, and every reader sees the change.
        /// </summary>
        public static readonly char[] chArrDll = "ABCDEFGHIJKLMNOPQRSTUVWXYZ!@#$%^&*()_+=-[]{};:'\"\\|,<>/?`~ ".ToCharArray();

        // Licence: made-up hash codes; the licence server is the msapp helper beside the app
        public const int HASHCODE1 = 1357;
        public const int HASHCODE2 = 2468;
        public const string MSAPPLICDETAILSFUNC = "8";
        /// <summary>
        /// Computed once, when the class's static fields are initialized. Path.Combine inserts the
        /// '/' between the base directory and 'msapp'.
        /// </summary>
        public static readonly string efl = System.IO.Path.Combine(AppContext.BaseDirectory, "msapp");
        public const string apn = "2";
        public const string grp = "grp";
        public static string strLicG = "";

        // Microsoft and Google sign-in (placeholder app registrations)
        public const string FOSTR = "00000000-0000-0000-0000-000000000000";
        public const string DT = "common";
        public const string TC = "placeholder-client-secret";
        public const string GCID = "000000000000-talsatix.apps.googleusercontent.com";
        public const string GCS = "placeholder-client-secret";
        /// <summary>
        /// Built in the type initializer, so an exception from Build would surface as a
        /// TypeInitializationException on the first use of any ConstantsDll member, in either part
        /// of the class. Because there is one static public client, there is one in-memory token
        /// cache for the process, and accounts signed in through it stay available to silent
        /// requests until the app exits. The redirect URI has to match one registered for the
        /// client id.
        /// </summary>
        public static IPublicClientApplication clientApp = PublicClientApplicationBuilder.Create(FOSTR).WithRedirectUri("http://localhost").Build();
        /// <summary>
        /// Null until assigned. firstAccount holds a single IAccount, the form that MSAL's
        /// AcquireTokenSilent takes, while accounts holds the whole list.
        /// </summary>
        public static IEnumerable<IAccount> accounts;
        public static IAccount firstAccount;
        public static Microsoft.Kiota.Abstractions.Authentication.IAuthenticationProvider authProvider;
        public static Aspose.Email.Clients.Graph.IGraphClient client;
        public static Aspose.Email.Clients.ITokenProvider tokenProvider;
        public static Aspose.Email.Clients.ITokenProvider tokenProviderTar;
        public static bool bisAlreadySignedIn = false;
        public static string AdminSignedInEmail = "";
        public static string EML = "";
        public static string EMLTAR = "";

        // Office 365 admin consent in Safari (open -a Safari, AppleScript reads the tab URLs)
        public const string brp = "open";
        /// <summary>
        /// brp and brw split the macOS command 'open -a Safari', which opens an address given as a
        /// further argument in Safari. osascript then runs appsct, which returns the URL of each
        /// tab in each window. url1 to url4 have no scheme, so they suit a substring test on each
        /// returned URL, which tells the sign-in page, the consent page and its success or error
        /// page apart.
        /// </summary>
        public const string brw = "-a Safari";
        public const string adu = "https://licensing.example/BRServicePhp/adminconsent.php";
        public const string url1 = "login.microsoftonline.com";
        public const string url2 = "licensing.example/BRServicePhp/adminconsent.php";
        public const string url3 = "licensing.example/BRServicePhp/consentsuccess.php";
        public const string url4 = "licensing.example/BRServicePhp/consenterror.php";
        public const string appsctnm = "osascript";
        public const string appsct = "tell application \"Safari\" to get URL of every tab of every window";

        // Hosts and ports of the sources
        public const string PROTON_HOST = "127.0.0.1";
        /// <summary>
        /// PROTON_HOST is a loopback address, so the IMAP connection for this source goes to a
        /// program on the same machine, on port 1143 rather than 993. The port is text, as
        /// IMAP_PORT is in ConstantsDll.cs.
        /// </summary>
        public const string IMAP_PORT_PROTON = "1143";

        // The names Tab1LoginProcDll knows these source list rows by (the other rows by their titles). Bell, Cogeco, Rogers
        // and Sympatico have no entry there: like the hosted mail rows (Roundcube Webmail, ...) they hide the host box, and
        // so take the host from the e-mail address's domain as those rows do.
        public static Dictionary<string, string> LOGINPROC_SOURCE = new Dictionary<string, string>
        {
            { "AOL", "aol" }, { "Comcast", "comcast" }, { "EarthLink", "earthlink" }, { "FastMail", "fastmail" }, { "GMX", "gmx" },
            { "iCloud", "icloud" }, { "Proton Mail", "proton" }, { "Rediffmail", "rediff" }, { "Shaw", "shaw" }, { "Telus", "telus" },
            { "Verizon", "vaol" }, { "Videotron", "videotron" }, { "Yahoo Mail", "yahoo" }, { "Yahoo Small Business Mail", "yahoo" },
            { "Yandex", "yandex" }, { "Yeah", "yeah" }, { "Bell", "Roundcube Webmail" }, { "Cogeco", "Roundcube Webmail" },
            { "Rogers", "Roundcube Webmail" }, { "Sympatico", "Roundcube Webmail" }
        };

        // Batch mode (CSV of accounts)
        public static List<string> BatchModeEmailList = new List<string>();
        /// <summary>
        /// Each side keeps three lists for the CSV accounts: addresses, passwords and flags.
        /// Nothing in the type ties them together, so entry i of each has to describe the same
        /// account, and the lists have to be filled and cleared together. Otherwise a read at one
        /// index goes out of range or pairs a password with the wrong address.
        /// </summary>
        public static List<string> BatchModePassList = new List<string>();
        public static List<bool> BatchModeFlagList = new List<bool>();
        public static List<string> BatchModeEmailListDest = new List<string>();
        public static List<string> BatchModePassListDest = new List<string>();
        public static List<bool> BatchModeFlagListDest = new List<bool>();
        /// <summary>
        /// BatchModeHostDest and BatchModePortDest start empty. BatchModePort in ConstantsDll.cs,
        /// by contrast, starts as the IMAP_PORT text.
        /// </summary>
        public static string BatchModeHostDest = "";
        public static string BatchModePortDest = "";
        public static bool bBatchModeFlag = false;
        public static bool bBatchModeFlagDest = false;
        public static bool bBatModeIMAPFlag = false;
        public static bool bBatModeIMAPFlagDest = false;
        public static int batch_mode = 0;

        // Shared state of the app
        public static int EXIT_STATUS = 0;
        /// <summary>
        /// iBKModeG starts at 1, not 0. DAccessCode starts as the text 'none', so it is never null
        /// before a Dropbox code is stored.
        /// </summary>
        public static int iBKModeG = 1;
        public static string RootPathForDropBox = "";
        public static string DAccessCode = "none";
        public static string strSelectedGDProfile = "";
        public static string acId = "";
        public static string ZohoSourceEmail = "";
        public static string ZohoDestEmail = "";
        public static int iTotCountG = 0;

        // State of the unused folder-migration code (movedrop*)
        public static long countdisplay = 0;
        public static string destinationFolder = "";
        public static bool flag_all_is_done = false;
        public static string errorsFound = "";
        public static string operation1 = "";
        public static string imapNoMigrateFolders = "";
        public static int toMigrateDeletedItems = 0;
        public static int iCloudWhenMemoryFull = 0;
        public static string source = "";
        public static string target = "";
        public static string user1 = "";
        public static string srcEmail = "";
    }
}
