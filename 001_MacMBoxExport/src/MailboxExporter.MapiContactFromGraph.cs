/*
 * Copies one Microsoft Graph contact into an Aspose MAPI contact, field by field. The single
 * method fills the target in a fixed order: e-mail addresses, name parts, telephones, physical
 * addresses, professional details, personal details and finally categories. For names, telephones,
 * addresses and personal details it builds a new Aspose property set, fills it and then assigns
 * the whole set to the contact. Professional details are written straight into the contact's
 * existing ProfessionalInfo. Nearly every read or write sits in its own try block whose catch logs
 * the exception through LogDll and moves on, so one bad field leaves the others intact.
 */
using System;
using Aspose.Email.Mapi;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        #region Contacts
        /// <summary>
        /// Fills the passed MAPI contact from the Graph contact. The ref target is changed only
        /// through its members and is never replaced. Source strings that are null or empty are
        /// skipped, so the matching MAPI property keeps whatever value the new property set or the
        /// existing contact already holds. Nothing is returned, and caught exceptions are logged,
        /// not rethrown. Only the reads of Children.Count and Categories.Count lie outside any try
        /// block.
        /// </summary>
        public void CreateMapiContactFromGraph(ref Aspose.Email.Mapi.MapiContact mapiContact, Microsoft.Graph.Models.Contact contact)
        {
            // Position counter shared by every list loop below. Each loop resets it to zero before
            // it starts, and its meaning differs per loop as noted there.
            int l;
            // Outer guard for the whole e-mail section. If EmailAddresses is null the foreach
            // throws, this catch logs it, and the method goes on to the names.
            try
            {
                l = 0;
                // Each Graph EmailAddress carries a display name and an address. Only entries with
                // a non-blank address take one of the three MAPI e-mail slots.
                foreach (var emailAddress in contact.EmailAddresses)
                {
                    string name = string.Empty;
                    string address = string.Empty;
                    try
                    {

                        // A null or empty name leaves name as the empty string, so the slot is
                        // still written with the address and an empty display name.
                        if (emailAddress.Name != null)
                        {
                            if (emailAddress.Name.Length > 0)
                            {
                                name = emailAddress.Name;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        // Every catch in this method logs the full exception text, prefixed with
                        // the method name and ended by a newline. It ignores the bool the logger
                        // returns and lets processing continue with the next field.
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        // Resetting to empty keeps the entry usable when only the name read
                        // failed.
                        name = string.Empty;
                    }
                    try
                    {
                        if (emailAddress.Address != null)
                        {
                            if (emailAddress.Address.Length > 0)
                            {
                                address = emailAddress.Address;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        // A failed address read leaves address empty, which the blank check below
                        // then rejects.
                        address = string.Empty;
                    }
                    // Whitespace-only addresses are dropped here even though the length check
                    // above let them through. Because l counts only addresses that pass, blank
                    // entries do not use up a slot.
                    if (!string.IsNullOrWhiteSpace(address))
                    {
                        // After three accepted addresses, the loop stops at the next accepted one.
                        // Example: ["a@x", " ", "b@x", "c@x", "d@x"] puts a, b and c into Email1
                        // to Email3, then breaks on d@x with l at 3.
                        if (l > 2)
                        {
                            break;
                        }
                        try
                        {
                            if (l == 0)
                            {
                                // Each slot gets a new electronic address built from the display
                                // name, the address type SMTP and the raw address string.
                                mapiContact.ElectronicAddresses.Email1 = new MapiContactElectronicAddress(name, "SMTP", address);
                            }
                            if (l == 1)
                            {
                                mapiContact.ElectronicAddresses.Email2 = new MapiContactElectronicAddress(name, "SMTP", address);
                            }
                            if (l == 2)
                            {
                                mapiContact.ElectronicAddresses.Email3 = new MapiContactElectronicAddress(name, "SMTP", address);
                            }
                        }
                        catch (Exception e)
                        {
                            string msg = string.Format("Error :'{0}'", e);
                            LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        }
                        // Incremented even when the slot assignment threw, so a failed write still
                        // uses up its slot and the next address goes to the following one.
                        l = l + 1;
                    }
                }
            }
            catch (Exception ex)
            {
                // Reached when enumerating EmailAddresses itself fails, for example when it is
                // null. Slots filled before the failure stay set.
                string msg = string.Format("Error :'{0}'", ex);
                LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            // Name parts are collected into a new property set and attached as a whole afterwards.
            // Fields whose source is null or empty are never set.
            MapiContactNamePropertySet names = new MapiContactNamePropertySet();
            string FirstName = string.Empty;
            string MiddleName = string.Empty;
            string LastName = string.Empty;
            try
            {
                // Each name part below follows the same pattern: a non-empty Graph value is
                // copied, and otherwise the MAPI property stays unset.
                if (contact.GivenName != null)
                {
                    if (contact.GivenName.Length > 0)
                    {
                        names.GivenName = contact.GivenName;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.MiddleName != null)
                {
                    if (contact.MiddleName.Length > 0)
                    {
                        names.MiddleName = contact.MiddleName;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Surname != null)
                {
                    if (contact.Surname.Length > 0)
                    {
                        names.Surname = contact.Surname;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Generation != null)
                {
                    if (contact.Generation.Length > 0)
                    {
                        names.Generation = contact.Generation;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.DisplayName != null)
                {
                    if (contact.DisplayName.Length > 0)
                    {
                        names.DisplayName = contact.DisplayName;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.FileAs != null)
                {
                    if (contact.FileAs.Length > 0)
                    {
                        // Graph's FileAs maps to the MAPI FileUnder property.
                        names.FileUnder = contact.FileAs;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Initials != null)
                {
                    if (contact.Initials.Length > 0)
                    {
                        names.Initials = contact.Initials;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.NickName != null)
                {
                    if (contact.NickName.Length > 0)
                    {
                        names.Nickname = contact.NickName;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                // Assigned after all name parts are set, so the contact receives the complete set
                // in one step.
                mapiContact.NameInfo = names;
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            // Home, business and mobile numbers all go into this one set. It is attached to the
            // contact only after all three sections have run.
            MapiContactTelephonePropertySet telephonePropertySet = new MapiContactTelephonePropertySet();
            try
            {
                // Here l follows the entry's position in HomePhones, counting null and empty
                // entries too. Only positions 0 and 1 map to a field; later entries are read but
                // ignored. Example: ["111", "222", "333"] gives HomeTelephoneNumber 111 and
                // Home2TelephoneNumber 222.
                l = 0;
                foreach (var phone in contact.HomePhones)
                {
                    try
                    {
                        if (phone != null)
                        {
                            if (phone.Length > 0)
                            {
                                if (l == 0)
                                {
                                    telephonePropertySet.HomeTelephoneNumber = phone;
                                }
                                if (l == 1)
                                {
                                    telephonePropertySet.Home2TelephoneNumber = phone;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        // On a failure, the field for the current position is set to an empty
                        // string instead of being left unset.
                        if (l == 0)
                        {
                            telephonePropertySet.HomeTelephoneNumber = "";
                        }
                        if (l == 1)
                        {
                            telephonePropertySet.Home2TelephoneNumber = "";
                        }
                    }
                    l = l + 1;
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                // In this loop l advances only for non-empty numbers or after a caught failure, so
                // empty entries do not take a business slot. Example: ["", "555", "666"] puts 555
                // in BusinessTelephoneNumber and 666 in Business2TelephoneNumber. Entries after
                // the second counted one are ignored.
                l = 0;
                foreach (var phone in contact.BusinessPhones)
                {
                    try
                    {
                        if (phone != null)
                        {
                            if (phone.Length > 0)
                            {
                                if (l == 0)
                                {
                                    telephonePropertySet.BusinessTelephoneNumber = phone;
                                }
                                if (l == 1)
                                {
                                    telephonePropertySet.Business2TelephoneNumber = phone;
                                }
                                l = l + 1;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        if (l == 0)
                        {
                            telephonePropertySet.BusinessTelephoneNumber = "";
                        }
                        if (l == 1)
                        {
                            telephonePropertySet.Business2TelephoneNumber = "";
                        }
                        // A failed entry still counts as a position, so the next number goes to
                        // the following slot.
                        l = l + 1;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                // Graph holds a single mobile number, which is copied as is when non-empty.
                if (contact.MobilePhone != null)
                {
                    if (contact.MobilePhone.Length > 0)
                    {
                        telephonePropertySet.MobileTelephoneNumber = contact.MobilePhone;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                // Attached once home, business and mobile numbers are all in the set.
                mapiContact.Telephones = telephonePropertySet;
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            // The three address blocks below fill the WorkAddress, HomeAddress and OtherAddress
            // parts of one new set, which is attached after all three. Graph's CountryOrRegion
            // maps to Country, and State maps to StateOrProvince.
            MapiContactPhysicalAddressPropertySet addresses = new MapiContactPhysicalAddressPropertySet();
            {
                // Every field read has its own try block. If BusinessAddress is null, each of the
                // five reads throws and is logged separately, the work address stays empty, and
                // the home and other blocks still run.
                var physicalAddress = contact.BusinessAddress;
                try
                {
                    if (physicalAddress.Street != null)
                    {
                        if (physicalAddress.Street.Length > 0)
                        {
                            addresses.WorkAddress.Street = physicalAddress.Street;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.City != null)
                    {
                        if (physicalAddress.City.Length > 0)
                        {
                            addresses.WorkAddress.City = physicalAddress.City;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.CountryOrRegion != null)
                    {
                        if (physicalAddress.CountryOrRegion.Length > 0)
                        {
                            addresses.WorkAddress.Country = physicalAddress.CountryOrRegion;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.State != null)
                    {
                        if (physicalAddress.State.Length > 0)
                        {
                            addresses.WorkAddress.StateOrProvince = physicalAddress.State;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.PostalCode != null)
                    {
                        if (physicalAddress.PostalCode.Length > 0)
                        {
                            addresses.WorkAddress.PostalCode = physicalAddress.PostalCode;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
            }
            {
                // Same field mapping as the business block, written into the home part.
                var physicalAddress = contact.HomeAddress;
                try
                {
                    if (physicalAddress.Street != null)
                    {
                        if (physicalAddress.Street.Length > 0)
                        {
                            addresses.HomeAddress.Street = physicalAddress.Street;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.City != null)
                    {
                        if (physicalAddress.City.Length > 0)
                        {
                            addresses.HomeAddress.City = physicalAddress.City;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.CountryOrRegion != null)
                    {
                        if (physicalAddress.CountryOrRegion.Length > 0)
                        {
                            addresses.HomeAddress.Country = physicalAddress.CountryOrRegion;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.State != null)
                    {
                        if (physicalAddress.State.Length > 0)
                        {
                            addresses.HomeAddress.StateOrProvince = physicalAddress.State;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.PostalCode != null)
                    {
                        if (physicalAddress.PostalCode.Length > 0)
                        {
                            addresses.HomeAddress.PostalCode = physicalAddress.PostalCode;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
            }
            {
                // Same mapping again, written into the other-address part.
                var physicalAddress = contact.OtherAddress;
                try
                {
                    if (physicalAddress.Street != null)
                    {
                        if (physicalAddress.Street.Length > 0)
                        {
                            addresses.OtherAddress.Street = physicalAddress.Street;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.City != null)
                    {
                        if (physicalAddress.City.Length > 0)
                        {
                            addresses.OtherAddress.City = physicalAddress.City;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.CountryOrRegion != null)
                    {
                        if (physicalAddress.CountryOrRegion.Length > 0)
                        {
                            addresses.OtherAddress.Country = physicalAddress.CountryOrRegion;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.State != null)
                    {
                        if (physicalAddress.State.Length > 0)
                        {
                            addresses.OtherAddress.StateOrProvince = physicalAddress.State;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (physicalAddress.PostalCode != null)
                    {
                        if (physicalAddress.PostalCode.Length > 0)
                        {
                            addresses.OtherAddress.PostalCode = physicalAddress.PostalCode;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
            }
            try
            {
                // Set after all three blocks, so the contact gets work, home and other addresses
                // together.
                mapiContact.PhysicalAddresses = addresses;
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }



            // Professional details are written straight into the contact's existing
            // ProfessionalInfo instead of a new property set. If that object is null, each write
            // throws and is caught and logged on its own.
            try
            {
                if (contact.AssistantName != null)
                {
                    if (contact.AssistantName.Length > 0)
                    {
                        // Graph's AssistantName maps to the MAPI Assistant property.
                        mapiContact.ProfessionalInfo.Assistant = contact.AssistantName;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.CompanyName != null)
                {
                    if (contact.CompanyName.Length > 0)
                    {
                        mapiContact.ProfessionalInfo.CompanyName = contact.CompanyName;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Department != null)
                {
                    if (contact.Department.Length > 0)
                    {
                        // Department becomes DepartmentName on the MAPI side, and Manager below
                        // becomes ManagerName.
                        mapiContact.ProfessionalInfo.DepartmentName = contact.Department;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Manager != null)
                {
                    if (contact.Manager.Length > 0)
                    {
                        mapiContact.ProfessionalInfo.ManagerName = contact.Manager;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.OfficeLocation != null)
                {
                    if (contact.OfficeLocation.Length > 0)
                    {
                        mapiContact.ProfessionalInfo.OfficeLocation = contact.OfficeLocation;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Profession != null)
                {
                    if (contact.Profession.Length > 0)
                    {
                        mapiContact.ProfessionalInfo.Profession = contact.Profession;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            try
            {
                if (contact.Title != null)
                {
                    if (contact.Title.Length > 0)
                    {
                        mapiContact.ProfessionalInfo.Title = contact.Title;
                    }
                }
            }
            catch (Exception e)
            {
                string msg = string.Format("Error :'{0}'", e);
                LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
            }
            // Children, spouse name, business home page, instant messaging addresses and notes are
            // gathered in a new personal-info set. That set is attached before the categories are
            // copied.
            MapiContactPersonalInfoPropertySet personalInfo = new MapiContactPersonalInfoPropertySet();
            {
                // The array is sized from Children.Count outside any try block, so Children must
                // be non-null here. Each entry keeps its index, and null or empty entries leave a
                // null slot. Example: ["Ann", "", "Ben"] becomes ["Ann", null, "Ben"].
                string[] children = new string[contact.Children.Count];
                l = 0;
                foreach (var child in contact.Children)
                {
                    try
                    {
                        if (child != null)
                        {
                            if (child.Length > 0)
                            {
                                children[l] = child;
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                    }
                    // Advanced for every entry, including skipped or failed ones, which keeps the
                    // array indices aligned with the source list.
                    l = l + 1;
                }
                try
                {
                    // An empty Children list leaves the personal-info Children unset rather than
                    // assigning a zero-length array.
                    if (children.Length > 0)
                    {
                        personalInfo.Children = children;
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (contact.SpouseName != null)
                    {
                        if (contact.SpouseName.Length > 0)
                        {
                            personalInfo.SpouseName = contact.SpouseName;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                try
                {
                    if (contact.BusinessHomePage != null)
                    {
                        if (contact.BusinessHomePage.Length > 0)
                        {
                            // Graph's BusinessHomePage is stored in the personal set here, not
                            // with the professional details.
                            personalInfo.BusinessHomePage = contact.BusinessHomePage;
                        }
                    }
                }
                catch (Exception e)
                {
                    string msg = string.Format("Error :'{0}'", e);
                    bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                }
                {
                    // All instant messaging addresses are joined with semicolons, because the
                    // target property is a single string. Example: ["a", "b"] gives "a;b".
                    string InstantMessage = string.Empty;
                    l = 0;
                    foreach (var IM in contact.ImAddresses)
                    {
                        try
                        {
                            if (IM != null)
                            {
                                if (IM.Length > 0)
                                {
                                    // Position 0 starts the string, and every later position
                                    // appends a semicolon and the entry. The choice depends on the
                                    // list position, not on how many entries have already been
                                    // joined.
                                    if (l == 0)
                                    {
                                        InstantMessage = IM;
                                    }
                                    else
                                    {
                                        InstantMessage = InstantMessage + ";" + IM;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            string msg = string.Format("Error :'{0}'", e);
                            bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        }
                        l = l + 1;
                    }
                    try
                    {
                        // Only a non-empty result is stored, so a contact without IM addresses
                        // leaves the property unset.
                        if (InstantMessage.Length > 0)
                        {
                            personalInfo.InstantMessagingAddress = InstantMessage;
                        }
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                    }
                    try
                    {
                        // PersonalNotes is copied without the null-or-empty check used elsewhere,
                        // so a null value is passed straight to the property.
                        personalInfo.Notes = contact.PersonalNotes;
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                    }
                    try
                    {
                        // Attached once children, spouse name, home page, IM addresses and notes
                        // are in place.
                        mapiContact.PersonalInfo = personalInfo;
                    }
                    catch (Exception e)
                    {
                        string msg = string.Format("Error :'{0}'", e);
                        bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                    }
                    {
                        // Built like the children array: it is sized from Categories.Count outside
                        // any try block, indices are kept, and null or empty entries leave null
                        // slots.
                        string[] graphcategory = new string[contact.Categories.Count];
                        l = 0;
                        foreach (var Category in contact.Categories)
                        {
                            try
                            {
                                if (Category != null)
                                {
                                    if (Category.Length > 0)
                                    {
                                        graphcategory[l] = Category;
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                string msg = string.Format("Error :'{0}'", e);
                                bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                            }
                            l = l + 1;
                        }
                        try
                        {
                            // Only a non-empty category list is written, and it goes directly onto
                            // the contact rather than into a property set.
                            if (graphcategory.Length > 0)
                            {
                                mapiContact.Categories = graphcategory;
                            }
                        }
                        catch (Exception e)
                        {
                            string msg = string.Format("Error :'{0}'", e);
                            bool result = LogDll.WriteErrorLog("CreateMapiContactFromGraph : " + msg + "\n");
                        }
                    }
                }
            }
        }
        #endregion
    }
}
