/*
 * Converts one Aspose MapiContact into a Microsoft Graph Contact and uploads it to the target
 * account. The method copies email slots, name parts, phones, three postal addresses, professional
 * fields and personal fields into locals. Most reads sit in their own try block, so a property
 * that throws leaves a default instead of aborting the whole contact. The finished Contact is
 * posted through the shared client ConstantsDll.graphClientTar, either to the user's default
 * contacts or to one contact folder. A failed post is logged through LogDll, and unless the error
 * text contains one of a fixed set of substrings, RefreshOTar is called and the post is retried
 * once; the caller gets the created contact or null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Aspose.Email.Mapi;
using Microsoft.Graph;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Returns the Contact that Graph sends back after creation, or null when the post and any
        /// retry fail. When isRoot is true the contact goes to Me.Contacts and folderID is not
        /// read. Otherwise folderID picks the target folder in Me.ContactFolders. No field is sent
        /// as a nested Graph object unless it was built here.
        /// </summary>
        private async Task<Contact> CreateOTContact(MapiContact mapiContact, string folderID, bool isRoot = false)
        {
            // Collects up to three addresses in slot order Email1, Email2, Email3. An entry is
            // added for every slot object that is non-null, even when both its address and name
            // end up as "". Example: Email1 set and Email3 set with Email2 null gives a two-entry
            // list with Email1 first.
            List<EmailAddress> EmailAdressess = new List<EmailAddress>();
            // A null slot adds no entry. A non-null slot always adds exactly one entry, whatever
            // its inner values are.
            if (mapiContact.ElectronicAddresses.Email1 != null)
            {
                // Address and Name are each filled independently. Each one falls back to "" when
                // the source is null, empty, or throws on read.
                EmailAddress EmailAddress = new EmailAddress();
                // add email address
                try
                {
                    // Null and zero-length sources are both treated as missing. Example:
                    // EmailAddress = "" sets Address = "" through the inner else branch, and null
                    // sets it through the outer else branch.
                    if (mapiContact.ElectronicAddresses.Email1.EmailAddress != null)
                    {
                        if (mapiContact.ElectronicAddresses.Email1.EmailAddress.Length > 0)
                        {
                            EmailAddress.Address = mapiContact.ElectronicAddresses.Email1.EmailAddress;
                        }
                        else
                        {
                            EmailAddress.Address = "";
                        }
                    }
                    else
                    {
                        EmailAddress.Address = "";
                    }
                }
                catch (System.Exception Exception)
                {
                    // On an exception the address becomes "", so the name step below still runs
                    // and the entry is still added.
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                    EmailAddress.Address = "";
                }
                //add name
                try
                {
                    // The name is read in a separate try, so a failure while reading the address
                    // does not stop the display name from being copied.
                    if (mapiContact.ElectronicAddresses.Email1.DisplayName != null)
                    {
                        if (mapiContact.ElectronicAddresses.Email1.DisplayName.Length > 0)
                        {
                            EmailAddress.Name = mapiContact.ElectronicAddresses.Email1.DisplayName;
                        }
                        else
                        {
                            EmailAddress.Name = "";
                        }
                    }
                    else
                    {
                        EmailAddress.Name = "";
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                    EmailAddress.Name = "";
                }
                // The entry is added even if both of its fields are "", so the list length follows
                // the number of non-null slots and not the number of real addresses.
                EmailAdressess.Add(EmailAddress);
            }
            // Same rules as Email1, applied to the second slot.
            if (mapiContact.ElectronicAddresses.Email2 != null)
            {
                EmailAddress EmailAddress = new EmailAddress();
                // add email address
                try
                {
                    if (mapiContact.ElectronicAddresses.Email2.EmailAddress != null)
                    {
                        if (mapiContact.ElectronicAddresses.Email2.EmailAddress.Length > 0)
                        {
                            EmailAddress.Address = mapiContact.ElectronicAddresses.Email2.EmailAddress;
                        }
                        else
                        {
                            EmailAddress.Address = "";
                        }
                    }
                    else
                    {
                        EmailAddress.Address = "";
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                    EmailAddress.Address = "";
                }
                //add name
                try
                {
                    if (mapiContact.ElectronicAddresses.Email2.DisplayName != null)
                    {
                        if (mapiContact.ElectronicAddresses.Email2.DisplayName.Length > 0)
                        {
                            EmailAddress.Name = mapiContact.ElectronicAddresses.Email2.DisplayName;
                        }
                        else
                        {
                            EmailAddress.Name = "";
                        }
                    }
                    else
                    {
                        EmailAddress.Name = "";
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                    EmailAddress.Name = "";
                }
                EmailAdressess.Add(EmailAddress);
            }
            // Same rules as Email1, applied to the third slot, which is the last one read.
            if (mapiContact.ElectronicAddresses.Email3 != null)
            {
                EmailAddress EmailAddress = new EmailAddress();
                // add email address
                try
                {
                    if (mapiContact.ElectronicAddresses.Email3.EmailAddress != null)
                    {
                        if (mapiContact.ElectronicAddresses.Email3.EmailAddress.Length > 0)
                        {
                            EmailAddress.Address = mapiContact.ElectronicAddresses.Email3.EmailAddress;
                        }
                        else
                        {
                            EmailAddress.Address = "";
                        }
                    }
                    else
                    {
                        EmailAddress.Address = "";
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                    EmailAddress.Address = "";
                }
                //add name
                try
                {
                    if (mapiContact.ElectronicAddresses.Email3.DisplayName != null)
                    {
                        if (mapiContact.ElectronicAddresses.Email3.DisplayName.Length > 0)
                        {
                            EmailAddress.Name = mapiContact.ElectronicAddresses.Email3.DisplayName;
                        }
                        else
                        {
                            EmailAddress.Name = "";
                        }
                    }
                    else
                    {
                        EmailAddress.Name = "";
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                    EmailAddress.Name = "";
                }
                EmailAdressess.Add(EmailAddress);
            }
            //Name Info
            string LastName = "";
            // Every name part starts as "" so that a missing value or a failed read reaches the
            // Contact as "" rather than null.
            string MiddleName = "";
            string FirstName = "";
            string Suffix = "";
            string DisplayAs = "";
            string FileAs = "";
            string Initial = "";
            string Nickname = "";
            //FirstName
            try
            {
                // Each name part has its own try, so a throw while reading GivenName leaves the
                // other parts unaffected. Only non-empty values replace the "" default.
                if (mapiContact.NameInfo.GivenName != null)
                {
                    if (mapiContact.NameInfo.GivenName.Length > 0)
                    {
                        FirstName = mapiContact.NameInfo.GivenName;
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //MiddleName                
            try
            {
                // Same null-or-empty rule as GivenName; the middle name stays "" otherwise.
                if (mapiContact.NameInfo.MiddleName != null)
                {
                    if (mapiContact.NameInfo.MiddleName.Length > 0)
                    {
                        MiddleName = mapiContact.NameInfo.MiddleName;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //LastName                
            try
            {
                // Surname is copied into LastName, which later becomes Contact.Surname.
                if (mapiContact.NameInfo.Surname != null)
                {
                    if (mapiContact.NameInfo.Surname.Length > 0)
                    {
                        LastName = mapiContact.NameInfo.Surname;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            // Suffix
            try
            {
                Suffix = "";
                // The MAPI Generation value, such as a name suffix, is carried into
                // Contact.Generation through Suffix. If the read throws, Suffix keeps the "" it
                // was just given.
                if (mapiContact.NameInfo.Generation != null)
                {
                    if (mapiContact.NameInfo.Generation.Length > 0)
                    {
                        Suffix = mapiContact.NameInfo.Generation;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //DisplayAs               
            try
            {
                DisplayAs = "";
                // NameInfo.DisplayName becomes Contact.DisplayName. It is kept separate from the
                // per-address display names handled above.
                if (mapiContact.NameInfo.DisplayName != null)
                {
                    if (mapiContact.NameInfo.DisplayName.Length > 0)
                    {
                        DisplayAs = mapiContact.NameInfo.DisplayName;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //FileAs               
            try
            {
                FileAs = "";
                // FileUnder maps to Graph's FileAs. An empty or null value leaves FileAs as "".
                if (mapiContact.NameInfo.FileUnder != null)
                {
                    if (mapiContact.NameInfo.FileUnder.Length > 0)
                    {
                        FileAs = mapiContact.NameInfo.FileUnder;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //Initial                
            try
            {
                Initial = "";
                // Initials and Nickname follow the same pattern, with "" as the fallback.
                if (mapiContact.NameInfo.Initials != null)
                {
                    if (mapiContact.NameInfo.Initials.Length > 0)
                    {
                        Initial = mapiContact.NameInfo.Initials;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //Nickname               
            try
            {
                Nickname = "";
                if (mapiContact.NameInfo.Nickname != null)
                {
                    if (mapiContact.NameInfo.Nickname.Length > 0)
                    {
                        Nickname = mapiContact.NameInfo.Nickname;
                    }
                }

            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //Phones
            List<String> HomePhones = new List<string>();
            // HomePhones holds up to two numbers in the order HomeTelephoneNumber, then
            // Home2TelephoneNumber. Null or empty numbers are skipped, so the list can be empty.
            // Example: Home null and Home2 "555" gives ["555"].
            try
            {
                if (mapiContact.Telephones.HomeTelephoneNumber != null)
                {
                    if (mapiContact.Telephones.HomeTelephoneNumber.Length > 0)
                    {
                        HomePhones.Add(mapiContact.Telephones.HomeTelephoneNumber);
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            // This has its own try, so the second home number is still copied when reading the
            // first one throws.
            try
            {
                if (mapiContact.Telephones.Home2TelephoneNumber != null)
                {
                    if (mapiContact.Telephones.Home2TelephoneNumber.Length > 0)
                    {
                        HomePhones.Add(mapiContact.Telephones.Home2TelephoneNumber);
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }

            //Business
            List<String> BusinessPhones = new List<string>();
            // BusinessPhones follows the same two-slot rule as HomePhones, with
            // BusinessTelephoneNumber first and Business2TelephoneNumber second.
            try
            {
                if (mapiContact.Telephones.BusinessTelephoneNumber != null)
                {
                    if (mapiContact.Telephones.BusinessTelephoneNumber.Length > 0)
                    {
                        BusinessPhones.Add(mapiContact.Telephones.BusinessTelephoneNumber);
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            try
            {
                if (mapiContact.Telephones.Business2TelephoneNumber != null)
                {
                    if (mapiContact.Telephones.Business2TelephoneNumber.Length > 0)
                    {
                        BusinessPhones.Add(mapiContact.Telephones.Business2TelephoneNumber);
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //Cell
            string CellPhone = "";
            // Only one mobile number exists in the Graph model, so this is a single string with ""
            // as the fallback instead of a list.
            try
            {
                CellPhone = "";
                if (mapiContact.Telephones.MobileTelephoneNumber != null)
                {
                    if (mapiContact.Telephones.MobileTelephoneNumber.Length > 0)
                    {
                        CellPhone = mapiContact.Telephones.MobileTelephoneNumber;
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            //Work Address
            PhysicalAddress WorkAddress = new PhysicalAddress();
            // WorkAddress is always created and assigned to the Contact, even when the source
            // address is null. In that case it is sent with no fields set. Fields whose source is
            // null or empty are left unset (null), unlike the name parts, which become "".
            if (mapiContact.PhysicalAddresses.WorkAddress != null)
            {
                // All five address fields share one try, in the order Street, City, Country,
                // State, PostalCode. If one read throws, the fields already copied stay set and
                // the later ones are skipped.
                try
                {
                    // physical Address
                    if (mapiContact.PhysicalAddresses.WorkAddress.Street != null)
                    {
                        if (mapiContact.PhysicalAddresses.WorkAddress.Street.Length > 0)
                        {
                            WorkAddress.Street = mapiContact.PhysicalAddresses.WorkAddress.Street;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.WorkAddress.City != null)
                    {
                        if (mapiContact.PhysicalAddresses.WorkAddress.City.Length > 0)
                        {
                            WorkAddress.City = mapiContact.PhysicalAddresses.WorkAddress.City;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.WorkAddress.Country != null)
                    {
                        if (mapiContact.PhysicalAddresses.WorkAddress.Country.Length > 0)
                        {
                            // MAPI Country maps to Graph CountryOrRegion, and StateOrProvince
                            // below maps to State.
                            WorkAddress.CountryOrRegion = mapiContact.PhysicalAddresses.WorkAddress.Country;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.WorkAddress.StateOrProvince != null)
                    {
                        if (mapiContact.PhysicalAddresses.WorkAddress.StateOrProvince.Length > 0)
                        {
                            WorkAddress.State = mapiContact.PhysicalAddresses.WorkAddress.StateOrProvince;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.WorkAddress.PostalCode != null)
                    {
                        if (mapiContact.PhysicalAddresses.WorkAddress.PostalCode.Length > 0)
                        {
                            WorkAddress.PostalCode = mapiContact.PhysicalAddresses.WorkAddress.PostalCode;
                        }
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                }

            }
            //Home Address                
            PhysicalAddress HomeAddress = new PhysicalAddress();
            // The home address uses the same rules as the work address: the object is always
            // created, there is one shared try, and empty source fields are left unset.
            if (mapiContact.PhysicalAddresses.HomeAddress != null)
            {
                try
                {
                    // physical Address
                    if (mapiContact.PhysicalAddresses.HomeAddress.Street != null)
                    {
                        if (mapiContact.PhysicalAddresses.HomeAddress.Street.Length > 0)
                        {
                            HomeAddress.Street = mapiContact.PhysicalAddresses.HomeAddress.Street;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.HomeAddress.City != null)
                    {
                        if (mapiContact.PhysicalAddresses.HomeAddress.City.Length > 0)
                        {
                            HomeAddress.City = mapiContact.PhysicalAddresses.HomeAddress.City;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.HomeAddress.Country != null)
                    {
                        if (mapiContact.PhysicalAddresses.HomeAddress.Country.Length > 0)
                        {
                            HomeAddress.CountryOrRegion = mapiContact.PhysicalAddresses.HomeAddress.Country;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.HomeAddress.StateOrProvince != null)
                    {
                        if (mapiContact.PhysicalAddresses.HomeAddress.StateOrProvince.Length > 0)
                        {
                            HomeAddress.State = mapiContact.PhysicalAddresses.HomeAddress.StateOrProvince;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.HomeAddress.PostalCode != null)
                    {
                        if (mapiContact.PhysicalAddresses.HomeAddress.PostalCode.Length > 0)
                        {
                            HomeAddress.PostalCode = mapiContact.PhysicalAddresses.HomeAddress.PostalCode;
                        }
                    }
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                }

            }
            //Other Address                
            PhysicalAddress OtherAddress = new PhysicalAddress();
            // The other address uses the same rules as the work and home addresses.
            if (mapiContact.PhysicalAddresses.OtherAddress != null)
            {
                try
                {
                    // physical Address
                    if (mapiContact.PhysicalAddresses.OtherAddress.Street != null)
                    {
                        if (mapiContact.PhysicalAddresses.OtherAddress.Street.Length > 0)
                        {
                            OtherAddress.Street = mapiContact.PhysicalAddresses.OtherAddress.Street;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.OtherAddress.City != null)
                    {
                        if (mapiContact.PhysicalAddresses.OtherAddress.City.Length > 0)
                        {
                            OtherAddress.City = mapiContact.PhysicalAddresses.OtherAddress.City;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.OtherAddress.Country != null)
                    {
                        if (mapiContact.PhysicalAddresses.OtherAddress.Country.Length > 0)
                        {
                            OtherAddress.CountryOrRegion = mapiContact.PhysicalAddresses.OtherAddress.Country;
                        }
                    }
                    if (mapiContact.PhysicalAddresses.OtherAddress.StateOrProvince != null)
                    {
                        if (mapiContact.PhysicalAddresses.OtherAddress.StateOrProvince.Length > 0)
                        {
                            OtherAddress.State = mapiContact.PhysicalAddresses.OtherAddress.StateOrProvince;                              
                        }
                         
                    }
                    if (mapiContact.PhysicalAddresses.OtherAddress.PostalCode != null)
                    {
                        if (mapiContact.PhysicalAddresses.OtherAddress.PostalCode.Length > 0)
                        {
                            OtherAddress.PostalCode = mapiContact.PhysicalAddresses.OtherAddress.PostalCode;                               
                        }

                    }                        
                }
                catch (System.Exception Exception)
                {
                    var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
                }

            }
            //Professional /additional info
            string Assistant = "";
            // The professional fields are copied without a null or empty check, so a null from the
            // source reaches the Contact as null. Only a throwing read leaves the "" default.
            try
            {
                Assistant = mapiContact.ProfessionalInfo.Assistant;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            string Employer = "";
            try
            {
                // CompanyName, DepartmentName, ManagerName, OfficeLocation, Profession and Title
                // are each copied in their own try, so one failure does not block the others.
                Employer = mapiContact.ProfessionalInfo.CompanyName;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            string HRDepartment = "";
            try
            {
                HRDepartment = mapiContact.ProfessionalInfo.DepartmentName;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }

            string Departmentmanager = "";
            try
            {
                Departmentmanager = mapiContact.ProfessionalInfo.ManagerName;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            string Office = "";
            try
            {
                Office = mapiContact.ProfessionalInfo.OfficeLocation;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            string Profession = "";
            try
            {
                Profession = mapiContact.ProfessionalInfo.Profession;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }

            string JobTitle = "";
            try
            {
                JobTitle = mapiContact.ProfessionalInfo.Title;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }

            // Personal Info

            List<string> Children = new List<string>();
            // Children are copied one by one into a new list. A null or zero-length source array
            // leaves the list empty.
            try
            {
                if (mapiContact.PersonalInfo.Children != null)
                {
                    if (mapiContact.PersonalInfo.Children.Length > 0)
                    {
                        foreach (var child in mapiContact.PersonalInfo.Children)
                        {
                            Children.Add(child);
                        }
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            string Spouse = "";

            try
            {
                // SpouseName and the business home page are assigned directly, so a null from the
                // source passes through as null.
                Spouse = mapiContact.PersonalInfo.SpouseName;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }

            string Website = "";
            try
            {
                // The business home page is read from PersonalInfo, not ProfessionalInfo, and
                // becomes Contact.BusinessHomePage.
                Website = mapiContact.PersonalInfo.BusinessHomePage;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            List<string> IMAddresses = new List<string>();
            try
            {
                // The value is added with no check, so ImAddresses holds one entry even when that
                // entry is null or empty. It stays empty only if the read throws.
                IMAddresses.Add(mapiContact.PersonalInfo.InstantMessagingAddress);
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            string Notes = "";
            try
            {
                // The MAPI notes text is stored as Contact.PersonalNotes.
                Notes = mapiContact.PersonalInfo.Notes;
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }
            // Categories are copied element by element, in source order; a null or empty array
            // gives an empty list.
            List<string> Categories = new List<string>();
            try
            {
                if (mapiContact.Categories != null)
                {
                    if (mapiContact.Categories.Length > 0)
                    {
                        foreach (var category in mapiContact.Categories)
                        {
                            Categories.Add(category);
                        }
                    }
                }
            }
            catch (System.Exception Exception)
            {
                var logMsg = String.Format(ConstantsDll.CONTACT_OTAR, Exception);
            }

            // a new contact
            Contact otContact = new Contact
            {
                EmailAddresses = EmailAdressess,
                Surname = LastName,
                MiddleName = MiddleName,
                GivenName = FirstName,
                Generation = Suffix,
                DisplayName = DisplayAs,
                FileAs = FileAs,
                Initials = Initial,
                NickName = Nickname,
                HomePhones = HomePhones,
                BusinessPhones = BusinessPhones,
                MobilePhone = CellPhone,
                BusinessAddress = WorkAddress,
                HomeAddress = HomeAddress,
                OtherAddress = OtherAddress,
                AssistantName = Assistant,
                CompanyName = Employer,
                Department = HRDepartment,
                Manager = Departmentmanager,
                OfficeLocation = Office,
                Profession = Profession,
                Title = JobTitle,
                Children = Children,
                SpouseName = Spouse,
                BusinessHomePage = Website,
                ImAddresses = IMAddresses,
                PersonalNotes = Notes,
                Categories = Categories
            };               

            // isRoot picks the endpoint: the default contacts collection or the folder named by
            // folderID.
            if (isRoot)
            {
                try
                {
                    // This posts through the shared static client in ConstantsDll, so it uses
                    // whatever credentials that client holds at the moment of the call.
                    var result = await ConstantsDll.graphClientTar.Me.Contacts.PostAsync(otContact);
                    return result;
                }
                catch (Exception e)
                {
                    // The exception is formatted with ConstantsDll.TWELVE and logged between
                    // CONTACT_ERROR and END_ARROW before any retry decision is made.
                    string logMsg = string.Format(ConstantsDll.TWELVE, e);
                    LogDll.WriteErrorLog(ConstantsDll.CONTACT_ERROR + logMsg + ConstantsDll.END_ARROW);

                    // A retry happens only when the formatted message contains none of the listed
                    // substrings. If any one of them appears, control falls through to the final
                    // return null without refreshing or retrying.
                    if (logMsg.IndexOf("203.0.113.99:9999") == -1 && logMsg.IndexOf("String was not recognized as a description of a point") == -1 && logMsg.IndexOf("A task was canceled") == -1 && logMsg.IndexOf("Connection timed out") == -1 && logMsg.IndexOf("gateway.facebook") == -1 && logMsg.IndexOf("Forbidden (403)") == -1 && logMsg.IndexOf("Gateway Timeout (504)") == -1 && logMsg.IndexOf("consume bandwidth") == -1)
                    {
                        // If RefreshOTar returns false, a fixed message is logged and null is
                        // returned at once, with no second post.
                        if (!RefreshOTar())
                        {
                            bool res = LogDll.WriteErrorLog("Failed to refresh on token while renewing token for contact in Create OT Contact");
                            return null;
                        }
                        // There is exactly one retry, using the same otContact object. A second
                        // failure is swallowed without logging, and the method then returns null
                        // at the end.
                        try
                        {
                            var result = await ConstantsDll.graphClientTar.Me.Contacts.PostAsync(otContact);
                            return result;
                        }
                        catch { }
                    }
                }
            }
            else
            {
                try
                {
                    // folderID is used as the indexer key into ContactFolders, so it must identify
                    // an existing folder in the target mailbox.
                    var result = await ConstantsDll.graphClientTar.Me.ContactFolders[folderID].Contacts.PostAsync(otContact);
                    return result;
                }
                catch (Exception e)
                {
                    string logMsg = string.Format(ConstantsDll.TWELVE, e);
                    LogDll.WriteErrorLog(ConstantsDll.CONTACT_ERROR + logMsg + ConstantsDll.END_ARROW);
                    // This uses the same substring filter as the root branch; a matching message
                    // skips the refresh and the retry.
                    if (logMsg.IndexOf("203.0.113.99:9999") == -1 && logMsg.IndexOf("String was not recognized as a description of a point") == -1 && logMsg.IndexOf("A task was canceled") == -1 && logMsg.IndexOf("Connection timed out") == -1 && logMsg.IndexOf("gateway.facebook") == -1 && logMsg.IndexOf("Forbidden (403)") == -1 && logMsg.IndexOf("Gateway Timeout (504)") == -1 && logMsg.IndexOf("consume bandwidth") == -1)
                    {
                        // A failed refresh logs the same fixed message as the root branch and
                        // returns null.
                        if (!RefreshOTar())
                        {
                            LogDll.WriteErrorLog("Failed to refresh on token while renewing token for contact in Create OT Contact");
                            return null;
                        }
                        try
                        {
                            // The single retry posts to the same folder. Any exception is
                            // discarded and execution continues to the final return.
                            var result = await ConstantsDll.graphClientTar.Me.ContactFolders[folderID].Contacts.PostAsync(otContact);
                            return result;
                        }
                        catch { }
                    }
                }
            }
            // Reached when a post failed and either the error matched the filter or the one retry
            // also failed, so callers must handle null.
            return null;
        }
    }
}
