/*
 * Carries the identifying fields of one mailbox or group entry and builds a single display label
 * from its name and address.
 */
using System;

namespace MacMBoxExport
{
    public sealed class ExchangeAdminMailbox
    {
        public ExchangeAdminMailbox()
        {
        }

        public string DisplayName { get; set; }
        public string PrimarySmtpAddress { get; set; }
        public string Guid { get; set; }
        public string ReferenceId { get; set; }
        public bool IsExternalMailbox { get; set; }
        public bool IsMembershipGroup { get; set; }

        /// <summary>
        /// Null fields count as empty after trimming; a blank name gives the address, a blank
        /// address or one equal to the name ignoring case gives the name, otherwise the name
        /// followed by the address in angle brackets.
        /// </summary>
        public string DisplayText
        {
            get
            {
                string name = (DisplayName ?? string.Empty).Trim();
                string address = (PrimarySmtpAddress ?? string.Empty).Trim();
                if (name.Length == 0)
                    return address;
                if (address.Length == 0 || string.Equals(name, address, StringComparison.OrdinalIgnoreCase))
                    return name;
                return name + " <" + address + ">";
            }
        }
    }
}
