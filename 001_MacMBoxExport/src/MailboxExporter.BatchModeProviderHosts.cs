/*
 * Resolves a mailbox source label from batch mode into an IMAP host and port, writing both back
 * through the caller's ref arguments. A single string switch picks the branch. Most labels copy a
 * fixed host constant from ConstantsDll and pair it with the shared IMAP_PORT constant. A few
 * labels take the host and port from elsewhere: one derives the host from the email address, one
 * reads the batch-mode settings, and one copies the host and port arguments. The method keeps no
 * state of its own, so it can be called once per account before a connection is attempted.
 */
using System;
using System.Net.Mail;
using System.Net.NetworkInformation;
using System.CodeDom.Compiler;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Only Tab1SourceHost and Tab1SourcePort are outputs; the other four arguments are read
        /// and never changed. Tab1SourceEmail is used only by the address-derived branch, and
        /// Tab1Host and Tab1Port only by the branch that copies them. Because both outputs are ref
        /// parameters, the caller must assign them before the call. Those starting values are what
        /// the caller gets back when the label matches no case.
        /// </summary>
        public void Tab1LoginProcBatchModeDll(string selectedSource, ref string Tab1SourceHost, ref string Tab1SourcePort, string Tab1SourceEmail, string Tab1Host, string Tab1Port)
        {
            // Matching uses C#'s exact, case-sensitive string comparison, so a label that differs
            // only in letter case or spacing falls through. There is no default branch. An unknown
            // label, or a null selectedSource (which matches no case and throws nothing), returns
            // with both ref outputs unchanged.
            switch (selectedSource)
            {
                // This label and the next three are spellings of one provider. All four assign the
                // same host and port, so any of them yields identical outputs.
                case "1&1":
                    Tab1SourceHost = ConstantsDll.ONEAND1_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "1&1 Mail":
                    Tab1SourceHost = ConstantsDll.ONEAND1_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "1und1":
                    Tab1SourceHost = ConstantsDll.ONEAND1_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "1und1 Mail":
                    Tab1SourceHost = ConstantsDll.ONEAND1_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "126":
                    Tab1SourceHost = ConstantsDll.ONE26_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "163":
                    Tab1SourceHost = ConstantsDll.ONE63_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "AIM":
                    Tab1SourceHost = ConstantsDll.AIM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Amazon":
                    Tab1SourceHost = ConstantsDll.AMAZON_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "AOL":
                    Tab1SourceHost = ConstantsDll.AOL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Arcor":
                    Tab1SourceHost = ConstantsDll.ARCOR_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Aruba":
                    Tab1SourceHost = ConstantsDll.ARUBA_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "ATNT":
                    Tab1SourceHost = ConstantsDll.ATNT_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "BOL":
                    Tab1SourceHost = ConstantsDll.BOL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "BTMail":
                    Tab1SourceHost = ConstantsDll.BTMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "BT OpenWorld Mail":
                    Tab1SourceHost = ConstantsDll.BTOPENWORLDMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Century Link":
                    Tab1SourceHost = ConstantsDll.CENTURY_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Charter":
                    Tab1SourceHost = ConstantsDll.CHARTER_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Comcast":
                    Tab1SourceHost = ConstantsDll.COMCAST_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Cox":
                    Tab1SourceHost = ConstantsDll.COX_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                // This branch uses its own port constant, IMAP_PORT_EARTHLINK, where nearly every
                // other fixed-host branch uses IMAP_PORT. Changing the shared constant does not
                // affect it. In this branch the port is assigned before the host, but the two
                // assignments are independent, so the order has no effect.
                case "Earthlink":
                    Tab1SourcePort = ConstantsDll.IMAP_PORT_EARTHLINK;
                    Tab1SourceHost = ConstantsDll.EARTHLINK_HOST;
                    break;
                // This branch has no fixed host; it builds one from the domain part of the source
                // address. The port is set here and again after the host is built, to the same
                // constant, so the final value is IMAP_PORT either way.
                case "Email":                   
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    int index = Tab1SourceEmail.IndexOf('@');
                    string atPart = "";
                    // The host is cleared first so that an address without '@' yields an empty
                    // host rather than keeping the caller's earlier value. Callers can test for
                    // the empty string to detect that case.
                    Tab1SourceHost = "";
                    if (index != -1)
                    {
                        // Continuing the example, the host becomes "imap.example.com". An address
                        // ending in '@' yields the bare prefix "imap." with nothing after the dot,
                        // since Substring at the string's length returns an empty string. Nothing
                        // here checks that the derived name exists.
                        atPart = Tab1SourceEmail.Substring(index + 1);
                        Tab1SourceHost = "imap." + atPart;
                    }
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Fastmail":
                    Tab1SourceHost = ConstantsDll.FASTMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Fast Webnet":
                    Tab1SourceHost = ConstantsDll.FAST_WEBNET_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "IBM Verse":
                    Tab1SourceHost = ConstantsDll.IBMV_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "iCloud":
                    Tab1SourceHost = ConstantsDll.ICLOUD_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;

                // The host and port come from ConstantsDll's batch-mode members instead of a
                // per-provider constant. The result is whatever those members hold when this line
                // runs, so they must be set before the call for this label.
                case "IMAP Server":
                    Tab1SourceHost = ConstantsDll.BatchModeHost;
                    Tab1SourcePort = ConstantsDll.BatchModePort;
                    break;
                // This branch copies the two plain arguments straight into the outputs without any
                // checks. It is the only path by which Tab1Host and Tab1Port affect the result.
                // Empty or malformed values pass through unchanged.
                case "Import Email Account":
                    Tab1SourceHost = Tab1Host;
                    Tab1SourcePort = Tab1Port;
                    break;
                // This label reuses GMAIL_HOST, the same constant as the "Gmail" case further
                // down. Both labels therefore resolve to one server and port.
                case "G Suite":
                    Tab1SourceHost = ConstantsDll.GMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "GMX":
                    Tab1SourceHost = ConstantsDll.GMX_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "GoDaddy":
                    Tab1SourceHost = ConstantsDll.GODADDY_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Gmail":
                    Tab1SourceHost = ConstantsDll.GMAIL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "KPN":
                    Tab1SourceHost = ConstantsDll.KPN_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Libero":
                    Tab1SourceHost = ConstantsDll.LIBERO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Lycos":
                    Tab1SourceHost = ConstantsDll.LYCOS_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Mail.ru":
                    Tab1SourceHost = ConstantsDll.MAILRU_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Mail2World":
                    Tab1SourceHost = ConstantsDll.MAIL2WORLD_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Mweb":
                    Tab1SourceHost = ConstantsDll.MWEB_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Namecheap":
                    Tab1SourceHost = ConstantsDll.NAMECHEAP_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Naver":
                    Tab1SourceHost = ConstantsDll.NAVER_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "O2pl":
                    Tab1SourceHost = ConstantsDll.O2PL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "QQ.COM":
                    Tab1SourceHost = ConstantsDll.QQCOM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Rackspace":
                    Tab1SourceHost = ConstantsDll.RACKSPACE_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Rediff":
                    Tab1SourceHost = ConstantsDll.REDIFF_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Sapo":
                    Tab1SourceHost = ConstantsDll.SAPO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Shaw":
                    Tab1SourceHost = ConstantsDll.SHAW_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Sky":
                    Tab1SourceHost = ConstantsDll.SKY_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Stofa":
                    Tab1SourceHost = ConstantsDll.STOFA_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Swisscom":
                    Tab1SourceHost = ConstantsDll.SWISSCOM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Talk21":
                    Tab1SourceHost = ConstantsDll.TALK21_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Telenet":
                    Tab1SourceHost = ConstantsDll.TELENET_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Telstra":
                    Tab1SourceHost = ConstantsDll.TELSTRA_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Telus":
                    Tab1SourceHost = ConstantsDll.TELUS_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Tiscali":
                    Tab1SourceHost = ConstantsDll.TISCALI_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "T-Online Mail":
                    Tab1SourceHost = ConstantsDll.T_ONLINE_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "VAOL":
                    Tab1SourceHost = ConstantsDll.VAOL_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                // The host constant here is VYAHOO_HOST, whose name does not echo the label. A
                // change to that constant affects only this label.
                case "Verizon":
                    Tab1SourceHost = ConstantsDll.VYAHOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Videotron":
                    Tab1SourceHost = ConstantsDll.VIDEOTRON_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Virgin":
                    Tab1SourceHost = ConstantsDll.VIRGIN_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Wanadoo":
                    Tab1SourceHost = ConstantsDll.WANADOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Web.De":
                    Tab1SourceHost = ConstantsDll.WEB_DE_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Windstream":
                    Tab1SourceHost = ConstantsDll.WINDSTREAM_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                // This label and the next one both assign YAHOO_HOST with IMAP_PORT, so they are
                // interchangeable spellings. Editing one without the other would make them
                // diverge.
                case "Yahoo":
                    Tab1SourceHost = ConstantsDll.YAHOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Yahoo Mail":
                    Tab1SourceHost = ConstantsDll.YAHOO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Yandex":
                    Tab1SourceHost = ConstantsDll.YANDEX_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                case "Yeah":
                    Tab1SourceHost = ConstantsDll.YEAH_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;
                // This is the last case. A label after it that is not listed anywhere leaves the
                // outputs as the caller passed them, as noted at the switch.
                case "Zoho":
                    Tab1SourceHost = ConstantsDll.ZOHO_HOST;
                    Tab1SourcePort = ConstantsDll.IMAP_PORT;
                    break;

            }
        }
    }
}
