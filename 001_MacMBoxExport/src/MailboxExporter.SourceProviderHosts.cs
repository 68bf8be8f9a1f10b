/*
 * Maps a chosen mail source to the host and port to log in with, and can complete the account name
 * when it has no domain. Tab1LoginProcDll compares the selection with literal names and with
 * strings from EmbeddedStringReader, using one branch per source or group of sources. It writes
 * its results back through ref parameters. Most branches take host and port from ConstantsDll;
 * some build the host from the e-mail's domain, and some pass through the host and port the caller
 * typed. A selection that matches no branch leaves all three ref values unchanged.
 */
using System;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using Google.Apis.Auth.OAuth2;
using EmbeddedData;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        #region Tab1LoginProcDll Implementation
        /// <summary>
        /// Sets Tab1SourceHost and Tab1SourcePort, and in many branches Tab1SourceEmail, for
        /// selectedSource. Tab1Host and Tab1Port are read only by the branches that use the
        /// caller's own server. string.Equals is ordinal and case-sensitive, and the first matching
        /// branch wins. So if an embedded string equalled a later literal, that later branch would
        /// never run.
        /// </summary>
        public void Tab1LoginProcDll(String selectedSource, ref String Tab1SourceEmail, ref String  Tab1SourceHost,
         ref String Tab1SourcePort, String Tab1Host, String Tab1Port)
        {
            // A null selection skips everything and leaves every ref value as it came in. Any
            // branch that searches Tab1SourceEmail for '@' needs it non-null, or a
            // NullReferenceException reaches the caller.
            if (selectedSource != null)
            {
                // This comparison string is read from EmbeddedStringReader at call time, so which
                // selection lands here depends on that stored text rather than on a literal in the
                // code.
                if (selectedSource.Equals(EmbeddedStringReader.ReadString(17264)))
                {
                    // Host and port both come from ConstantsDll; the port is the shared IMAP_PORT
                    // used by nearly every fixed-host branch.
                    Tab1SourceHost = ConstantsDll.ONEAND1_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ONEAND1_ID;
                }
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(17366)))
                {
                    // Uses the ONE26 constants with the same fixed host, shared port and
                    // conditional suffix as the branch above.
                    Tab1SourceHost = ConstantsDll.ONE26_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // LastIndexOf returns -1 only when no '@' occurs anywhere, so an address with
                    // some other domain is never rewritten.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ONE26_ID;
                }
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(17373)))
                {
                    Tab1SourceHost = ConstantsDll.ONE63_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // An empty e-mail contains no '@', so it becomes ONE63_ID alone.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ONE63_ID;
                }
                else if (selectedSource.Equals("aim"))
                {
                    //Aim imap
                    Tab1SourceHost = ConstantsDll.AIM_HOST;
                    // The port stays the shared IMAP_PORT, while the host above comes from
                    // AIM_HOST.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes "user" with AIM_ID; a value that already holds '@' passes through
                    // unchanged.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.AIM_ID;

                } // if (selectedSource.Equals("aim"))
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(13908)))
                {
                    // This branch sets host and port only and never touches the e-mail, so a bare
                    // user name stays bare.
                    Tab1SourceHost = ConstantsDll.AMAZON_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                }
                else if (selectedSource.Equals("aol"))
                {
                    //Aol imap
                    Tab1SourceHost = ConstantsDll.AOL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // "aim" and "aol" are separate branches, each with its own host and suffix
                    // constants.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.AOL_ID;

                } // if (selectedSource.Equals("aol"))
                else if (selectedSource.Equals("arcor"))
                {
                    //Arcor imap
                    Tab1SourceHost = ConstantsDll.ARCOR_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Arcor follows the same steps: fixed host, shared port, and ARCOR_ID appended
                    // to a bare user name.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ARCOR_ID;

                } // if (selectedSource.Equals("arcor"))
                else if (selectedSource.Equals("aruba"))
                {
                    //Aruba imap
                    Tab1SourceHost = ConstantsDll.ARUBA_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ARUBA_ID;

                } // if (selectedSource.Equals("aruba"))
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(17441)))
                {
                    // Uses the ATNT constants; the selection text here is embedded rather than a
                    // literal.
                    Tab1SourceHost = ConstantsDll.ATNT_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ATNT_ID;
                }
                else if (selectedSource.Equals("bol"))
                {
                    //Bol imap
                    Tab1SourceHost = ConstantsDll.BOL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.BOL_ID;

                } // if (selectedSource.Equals("bol"))
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(17468)))
                {
                    Tab1SourceHost = ConstantsDll.BTMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Appends BTMAIL_ID, which differs from the suffix the "bt" branch below
                    // appends.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.BTMAIL_ID;
                }
                else if (selectedSource.Equals("bt"))
                {
                    //Bt imap
                    Tab1SourceHost = ConstantsDll.BTOPENWORLDMAIL_HOST;
                    // The literal "bt" maps to the BTOPENWORLDMAIL constants, not to BTMAIL.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.BTOPENWORLDMAIL_ID;

                } // if (selectedSource.Equals("bt"))
                else if (selectedSource.Equals("century"))
                {
                    //Century imap
                    Tab1SourceHost = ConstantsDll.CENTURY_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Matching is exact, so "Century" with a capital letter reaches no branch and
                    // nothing is set.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.CENTURY_ID;

                } // if (selectedSource.Equals("century"))
                else if (selectedSource.Equals("charter"))
                {
                    //Charter imap
                    Tab1SourceHost = ConstantsDll.CHARTER_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with CHARTER_ID; the host is CHARTER_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.CHARTER_ID;

                } // if (selectedSource.Equals("charter"))
                else if (selectedSource.Equals("comcast"))
                {
                    //Comcast imap
                    Tab1SourceHost = ConstantsDll.COMCAST_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with COMCAST_ID; the host is COMCAST_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.COMCAST_ID;

                } // if (selectedSource.Equals("comcast"))
                else if (selectedSource.Equals("cox"))
                {
                    //Cox imap
                    Tab1SourceHost = ConstantsDll.COX_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with COX_ID; the host is COX_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.COX_ID;

                } // if (selectedSource.Equals("cox"))
                else if (selectedSource.Equals("earthlink"))
                {
                    //Earthlink imap
                    Tab1SourceHost = ConstantsDll.EARTHLINK_HOST;
                    // Earthlink uses IMAP_PORT_EARTHLINK instead of the shared IMAP_PORT, and
                    // appends no suffix to the e-mail.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT_EARTHLINK;

                } // if (selectedSource.Equals("earthlink"))
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(14903))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(15130)))
                {
                    //imap host taken from the e-mail domain unless host g is enabled
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // When bEnableHostG is set, the host keeps whatever value the caller passed
                    // in; only the port changes.
                    if (!ConstantsDll.bEnableHostG)
                    {
                        // IndexOf finds the first '@', and everything after it is taken as the
                        // domain.
                        int atIndex = Tab1SourceEmail.IndexOf('@');
                        // Clearing the host first makes an e-mail without '@' end with an empty
                        // host rather than the value passed in.
                        Tab1SourceHost = "";
                        if (atIndex != -1)
                            Tab1SourceHost = EmbeddedStringReader.ReadString(14518) + Tab1SourceEmail.Substring(atIndex + 1);
                    }
                }
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(15064))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(14939))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(15143))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(15105))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(14962))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(14920))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(14448))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(15002))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(15166))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(15029))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(14981)))
                {
                    //imap host taken from the e-mail domain
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Builds the host the same way as the branch above, but with no bEnableHostG
                    // switch, so these eleven comparisons always rebuild it.
                    int atIndex = Tab1SourceEmail.IndexOf('@');
                    // An empty e-mail, or one without '@', leaves the host empty here.
                    Tab1SourceHost = "";
                    // On "user@" the substring is empty, so the host is the embedded prefix alone;
                    // the e-mail itself is never completed in this branch.
                    if (atIndex != -1)
                        Tab1SourceHost = EmbeddedStringReader.ReadString(14518) + Tab1SourceEmail.Substring(atIndex + 1);
                }
                else if (selectedSource.Equals("fastmail"))
                {
                    //Fastmail imap
                    Tab1SourceHost = ConstantsDll.FASTMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with FASTMAIL_ID; the host is FASTMAIL_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.FASTMAIL_ID;

                } // if (selectedSource.Equals("fastmail"))
                else if (selectedSource.Equals("faswebnet"))
                {
                    // fastwebnet.it imap
                    Tab1SourceHost = ConstantsDll.FAST_WEBNET_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Uses the FAST_WEBNET constants; the selection must equal "faswebnet" exactly
                    // as written.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.FAST_WEBNET_ID;

                } // if (selectedSource.Equals("faswebnet"))
                else if (selectedSource.Equals("ibm"))
                {
                    //ibmv imap
                    Tab1SourceHost = ConstantsDll.IBMV_HOST;
                    // No suffix is appended here, so a bare user name stays bare.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;

                } // if (selectedSource.Equals("ibm"))
                else if (selectedSource.Equals("icloud"))
                {
                    //icloud imap
                    Tab1SourceHost = ConstantsDll.ICLOUD_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with ICLOUD_ID; the host is ICLOUD_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.ICLOUD_ID;

                } // if (selectedSource.Equals("icloud"))
                else if (selectedSource.Equals(EmbeddedStringReader.ReadString(18217))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(18254))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(17598))
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(17855)))
                {
                    //user supplied imap host
                    Tab1SourceHost = Tab1Host;
                    // Copies the caller's own host and port through unchanged for these four
                    // embedded selections. The e-mail is not touched, and an empty Tab1Host or
                    // Tab1Port is passed on as empty.
                    Tab1SourcePort = Tab1Port;
                }
                else if (selectedSource.Equals("proton"))
                {
                    //proton imap
                    Tab1SourceHost = Tab1Host;
                    Tab1SourcePort = Tab1Port;
                    // Proton also takes the caller's host and port, but unlike the branch above it
                    // completes a bare user name with PROTON_ID.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.PROTON_ID;

                } // if (selectedSource.Equals("proton"))
                else if (selectedSource.Equals("gmail")
                    || selectedSource.Equals(EmbeddedStringReader.ReadString(11989)))
                {
                    //gmail imap
                    Tab1SourceHost = ConstantsDll.GMAIL_HOST;
                    // Two selections, the literal "gmail" and one embedded string, share the Gmail
                    // host and port.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // "user" becomes "user" followed by GMAIL_ID; an address that already has '@'
                    // is not changed.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.GMAIL_ID;

                } // if (selectedSource.Equals("gmail"))
                else if (selectedSource.Equals("gmx"))
                {
                    //gmx imap
                    Tab1SourceHost = ConstantsDll.GMX_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with GMX_ID; the host is GMX_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.GMX_ID;

                } // if (selectedSource.Equals("gmx"))
                else if (selectedSource.Equals("godaddy.com"))
                {
                    //godaddy.com imap
                    Tab1SourceHost = ConstantsDll.GODADDY_HOST;
                    // This branch appends no suffix, so the address keeps its own domain or none.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;

                } // if (selectedSource.Equals("godaddy.com"))
                else if (selectedSource.Equals("hotmail"))
                {
                    //hotmail imap
                    Tab1SourceHost = ConstantsDll.OUTLOOK_HOST;
                    // Hotmail shares OUTLOOK_HOST with the outlook branch.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Appends HOTMAIL_ID rather than OUTLOOK_ID, so hotmail and outlook differ
                    // only in how a bare name is completed.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.HOTMAIL_ID;

                } // if (selectedSource.Equals("hotmail"))
                else if (selectedSource.Equals("kpn"))
                {
                    //kpn imap
                    Tab1SourceHost = ConstantsDll.KPN_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with KPN_ID; the host is KPN_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.KPN_ID;

                } // if (selectedSource.Equals("kpn"))
                else if (selectedSource.Equals("libero"))
                {
                    //libero imap
                    Tab1SourceHost = ConstantsDll.LIBERO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with LIBERO_ID; the host is LIBERO_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.LIBERO_ID;

                } // if (selectedSource.Equals("libero"))
                else if (selectedSource.Equals("lycos"))
                {
                    //lycos imap
                    Tab1SourceHost = ConstantsDll.LYCOS_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with LYCOS_ID; the host is LYCOS_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.LYCOS_ID;

                } // if (selectedSource.Equals("lycos"))
                else if (selectedSource.Equals("mail.ru"))
                {
                    //mail.ru imap
                    Tab1SourceHost = ConstantsDll.MAILRU_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // The selection "mail.ru" contains a dot and must match in full, dot included.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.MAILRU_ID;

                } // if (selectedSource.Equals("mail.ru"))
                else if (selectedSource.Equals("mail2world"))
                {
                    //mail2world.com imap
                    Tab1SourceHost = ConstantsDll.MAIL2WORLD_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with MAIL2WORLD_ID; the host is MAIL2WORLD_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.MAIL2WORLD_ID;

                } // if (selectedSource.Equals("mail2world"))
                else if (selectedSource.Equals("mweb"))
                {
                    //mweb.co.za imap
                    Tab1SourceHost = ConstantsDll.MWEB_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with MWEB_ID; the host is MWEB_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.MWEB_ID;

                } // if (selectedSource.Equals("mweb"))
                else if (selectedSource.Equals("namecheap"))
                {
                    //namecheap imap
                    Tab1SourceHost = ConstantsDll.NAMECHEAP_HOST;
                    // This branch sets host and port only and leaves the e-mail as given.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;

                } // if (selectedSource.Equals("namecheap"))
                else if (selectedSource.Equals("naver"))
                {
                    //naver imap
                    Tab1SourceHost = ConstantsDll.NAVER_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with NAVER_ID; the host is NAVER_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.NAVER_ID;

                } // if (selectedSource.Equals("naver"))
                else if (selectedSource.Equals("o2.pl"))
                {
                    //o2.pl imap
                    Tab1SourceHost = ConstantsDll.O2PL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with O2PL_ID; the host is O2PL_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.O2PL_ID;

                } // if (selectedSource.Equals("o2.pl"))
                else if (selectedSource.Equals("outlook"))
                {
                    //outlook imap
                    Tab1SourceHost = ConstantsDll.OUTLOOK_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Uses the same host as hotmail, but completes a bare name with OUTLOOK_ID.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.OUTLOOK_ID;

                } // if (selectedSource.Equals("outlook"))
                else if (selectedSource.Equals("qq.com"))
                {
                    //qq.com imap
                    Tab1SourceHost = ConstantsDll.QQCOM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with QQCOM_ID; the host is QQCOM_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.QQCOM_ID;

                } // if (selectedSource.Equals("qq.com"))
                else if (selectedSource.Equals("rackspace"))
                {
                    //rackspace imap
                    Tab1SourceHost = ConstantsDll.RACKSPACE_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with RACKSPACE_ID; the host is RACKSPACE_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.RACKSPACE_ID;

                } // if (selectedSource.Equals("rackspace"))
                else if (selectedSource.Equals("rediff"))
                {
                    //rediff imap
                    Tab1SourceHost = ConstantsDll.REDIFF_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with REDIFF_ID; the host is REDIFF_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.REDIFF_ID;

                } // if (selectedSource.Equals("rediff"))
                else if (selectedSource.Equals("sapo"))
                {
                    //sapo imap
                    Tab1SourceHost = ConstantsDll.SAPO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with SAPO_ID; the host is SAPO_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.SAPO_ID;

                } // if (selectedSource.Equals("sapo"))
                else if (selectedSource.Equals("shaw"))
                {
                    //shaw imap
                    Tab1SourceHost = ConstantsDll.SHAW_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with SHAW_ID; the host is SHAW_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.SHAW_ID;

                } // if (selectedSource.Equals("shaw"))
                else if (selectedSource.Equals("sky"))
                {
                    //sky imap
                    Tab1SourceHost = ConstantsDll.SKY_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with SKY_ID; the host is SKY_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.SKY_ID;

                } // if (selectedSource.Equals("sky"))
                else if (selectedSource.Equals("stofa"))
                {
                    //stofa.dk imap
                    Tab1SourceHost = ConstantsDll.STOFA_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with STOFA_ID; the host is STOFA_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.STOFA_ID;

                } // if (selectedSource.Equals("stofa"))
                else if (selectedSource.Equals("swisscom"))
                {
                    //swisscom imap
                    Tab1SourceHost = ConstantsDll.SWISSCOM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with SWISSCOM_ID; the host is SWISSCOM_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.SWISSCOM_ID;

                } // if (selectedSource.Equals("swisscom"))
                else if (selectedSource.Equals("talk21"))
                {
                    //talk21 imap
                    Tab1SourceHost = ConstantsDll.TALK21_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with TALK21_ID; the host is TALK21_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.TALK21_ID;

                } // if (selectedSource.Equals("talk21"))
                else if (selectedSource.Equals("telenet"))
                {
                    //telenet imap
                    Tab1SourceHost = ConstantsDll.TELENET_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with TELENET_ID; the host is TELENET_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.TELENET_ID;

                } // if (selectedSource.Equals("telenet"))
                else if (selectedSource.Equals("telstra"))
                {
                    //telstra imap
                    Tab1SourceHost = ConstantsDll.TELSTRA_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with TELSTRA_ID; the host is TELSTRA_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.TELSTRA_ID;

                } // if (selectedSource.Equals("telstra"))
                else if (selectedSource.Equals("telus"))
                {
                    //telus imap
                    Tab1SourceHost = ConstantsDll.TELUS_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with TELUS_ID; the host is TELUS_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.TELUS_ID;

                } // if (selectedSource.Equals("telus"))
                else if (selectedSource.Equals("tiscali"))
                {
                    //tiscali imap
                    Tab1SourceHost = ConstantsDll.TISCALI_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with TISCALI_ID; the host is TISCALI_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.TISCALI_ID;

                } // if (selectedSource.Equals("tiscali"))
                else if (selectedSource.Equals("t-online"))
                {
                    //t-online imap
                    Tab1SourceHost = ConstantsDll.T_ONLINE_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // The hyphen in "t-online" is part of the exact match.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.T_ONLINE_ID;

                } // if (selectedSource.Equals("t-online"))
                else if (selectedSource.Equals("vaol"))
                {
                    //vaol imap
                    Tab1SourceHost = ConstantsDll.VAOL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // "vaol" uses its own VAOL constants, separate from the "aol" branch.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.VAOL_ID;

                } // if (selectedSource.Equals("vaol"))
                else if (selectedSource.Equals("vyahoo"))
                {
                    //vyahoo imap
                    Tab1SourceHost = ConstantsDll.VYAHOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // "vyahoo" uses its own VYAHOO constants, separate from the "yahoo" branch.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.VYAHOO_ID;

                } // if (selectedSource.Equals("vyahoo"))
                else if (selectedSource.Equals("videotron"))
                {
                    //videotron imap
                    Tab1SourceHost = ConstantsDll.VIDEOTRON_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with VIDEOTRON_ID; the host is VIDEOTRON_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.VIDEOTRON_ID;

                } // if (selectedSource.Equals("videotron"))
                else if (selectedSource.Equals("virgin"))
                {
                    //virgin imap
                    Tab1SourceHost = ConstantsDll.VIRGIN_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with VIRGIN_ID; the host is VIRGIN_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.VIRGIN_ID;

                } // if (selectedSource.Equals("virgin"))
                else if (selectedSource.Equals("wanadoo"))
                {
                    //wanadoo imap
                    Tab1SourceHost = ConstantsDll.WANADOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with WANADOO_ID; the host is WANADOO_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.WANADOO_ID;

                } // if (selectedSource.Equals("wanadoo"))
                else if (selectedSource.Equals("web.de"))
                {
                    //web.de imap
                    Tab1SourceHost = ConstantsDll.WEB_DE_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with WEB_DE_ID; the host is WEB_DE_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.WEB_DE_ID;

                } // if (selectedSource.Equals("web.de"))
                else if (selectedSource.Equals("windstream"))
                {
                    //windstream imap
                    Tab1SourceHost = ConstantsDll.WINDSTREAM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with WINDSTREAM_ID; the host is WINDSTREAM_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.WINDSTREAM_ID;

                } // if (selectedSource.Equals("windstream"))
                else if (selectedSource.Equals("yahoo"))
                {
                    //yahoo imap
                    Tab1SourceHost = ConstantsDll.YAHOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with YAHOO_ID; the host is YAHOO_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.YAHOO_ID;

                } // if (selectedSource.Equals("yahoo"))
                else if (selectedSource.Equals("yahoo(Plus/Japan)"))
                {
                    //yahoo imap
                    Tab1SourceHost = ConstantsDll.YAHOO_HOST;
                    // "yahoo(Plus/Japan)" sets the same host, port and suffix as the plain "yahoo"
                    // branch; only the selection text differs.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.YAHOO_ID;

                } // if (selectedSource.Equals("yahoo(Plus/Japan)"))
                else if (selectedSource.Equals("yandex"))
                {
                    //yandex imap
                    Tab1SourceHost = ConstantsDll.YANDEX_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with YANDEX_ID; the host is YANDEX_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.YANDEX_ID;

                } // if (selectedSource.Equals("yandex"))
                else if (selectedSource.Equals("yeah"))
                {
                    //yeah imap
                    Tab1SourceHost = ConstantsDll.YEAH_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    // Completes a bare name with YEAH_ID; the host is YEAH_HOST.
                    if (Tab1SourceEmail.LastIndexOf("@") == -1)
                        Tab1SourceEmail = Tab1SourceEmail + ConstantsDll.YEAH_ID;

                } // if (selectedSource.Equals("yeah"))
                else if (selectedSource.Equals("zoho"))
                {
                    //zoho imap
                    Tab1SourceHost = ConstantsDll.ZOHO_HOST;
                    // Sets host and port only. Like the amazon, earthlink, ibm, godaddy.com and
                    // namecheap branches, it leaves the e-mail as given.
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;

                } // if (selectedSource.Equals("zoho"))
            }
            // if (selectedSource != null)
        }
        #endregion Tab1LoginProcDll Implementation
    }
}
