using System;


namespace MacMBoxExport
{
    public partial class MailboxExporter
    {

        public string GetCSVString(Aspose.Email.Mapi.MapiContact mapiMessageItem)
        {
            string RowData = string.Empty;
            try
            {
                // Control characters serve as markers, so commas, quotes and tabs inside contact
                // text are not read as structure and need no escaping.
                char separator = '\u0001';
                char qualifier = '\u0002';
                try
                {
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.NameInfo.DisplayNamePrefix + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.NameInfo.GivenName + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.NameInfo.MiddleName + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.NameInfo.Surname + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.NameInfo.Generation + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    // Reached when a name read throws. If NameInfo itself is null, the first
                    // access throws before anything is appended, so these five empty qualified
                    // values stand in for prefix, given, middle, surname and generation.
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                try
                {
                    // The professional group is company, department and title. The catch below
                    // writes one empty value for each of the three columns.
                    RowData = RowData + string.Empty + (separator.ToString() + mapiMessageItem.ProfessionalInfo.CompanyName + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.ProfessionalInfo.DepartmentName + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString() + mapiMessageItem.ProfessionalInfo.Title + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                try
                {
                    // Work street sits in its own block because two placeholder columns follow it
                    // before the rest of the work address.
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.WorkAddress.Street + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Work city, state or province, postal code and country fill four consecutive
                    // columns. A null WorkAddress sends all four to the catch.
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.WorkAddress.City + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.WorkAddress.StateOrProvince + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.WorkAddress.PostalCode + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.WorkAddress.Country + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                try
                {
                    // The home address repeats the work layout: street, two placeholders, then
                    // city, state, postal code and country.
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.HomeAddress.Street + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.HomeAddress.City + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.HomeAddress.StateOrProvince + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.HomeAddress.PostalCode + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.PhysicalAddresses.HomeAddress.Country + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                // Eight unfilled columns come between the home address and the business fax.
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Fax and business phone come from different property sets but share one try.
                    // If BusinessFax is null, the throw happens before the phone is appended, so
                    // both columns become empty values.
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.ElectronicAddresses.BusinessFax.FaxNumber + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.Telephones.BusinessTelephoneNumber + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                // Five placeholders, then the home phone.
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Each single phone number has its own try, so a failure on one number does
                    // not empty the others.
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.Telephones.HomeTelephoneNumber + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.Telephones.MobileTelephoneNumber + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                try
                {
                    RowData = RowData + string.Empty + (separator.ToString()
                     + mapiMessageItem.Telephones.OtherTelephoneNumber + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                // This unfilled column is written as an empty qualified value rather than a bare
                // placeholder.
                RowData = RowData + (separator.ToString()
                 + "" + separator.ToString()) + qualifier.ToString();
                try
                {
                    // The anniversary is turned into text by string concatenation. If the read
                    // throws, the fixed text 01/01/1970 00:00:00 is written instead, so the
                    // fallback never leaves this column empty.
                    RowData = RowData + (separator.ToString()
                     + mapiMessageItem.Events.WeddingAnniversary + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString()
                     + "01/01/1970 00:00:00" + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Birthday follows the same rule as the anniversary, with the same fixed
                    // fallback text.
                    RowData = RowData + (separator.ToString()
                     + mapiMessageItem.Events.Birthday + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString()
                     + "01/01/1970 00:00:00" + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Only the first email address is exported. A null Email1 gives an empty
                    // value.
                    RowData = RowData + (separator.ToString()
                     + mapiMessageItem.ElectronicAddresses.Email1.EmailAddress + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                // Two constant columns follow the email: the literal 0.0 and an empty qualified
                // value.
                RowData = RowData + (separator.ToString()
                 + "0.0" + separator.ToString()) + qualifier.ToString();
                RowData = RowData + (separator.ToString()
                 + "" + separator.ToString()) + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Gender is turned into text by concatenation, the same way as the dates.
                    RowData = RowData + (separator.ToString()
                     + mapiMessageItem.PersonalInfo.Gender + separator.ToString()) + qualifier.ToString();
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                RowData = RowData + qualifier.ToString();
                try
                {
                    // Notes are the last column. A null note makes IndexOf throw, so the catch
                    // writes an empty qualified value.
                    string note = mapiMessageItem.PersonalInfo.Notes;
                    if (note.IndexOf("\"") != -1)
                    {
                        if (note.Length > 2147483647) { note = "\"" + note + "\""; }
                    }
                    if (note.IndexOf(System.Environment.NewLine) != -1) { if (note.Length > 2147483647) { note = "\"" + note + "\""; } }
                    RowData = RowData + note + qualifier;
                }
                catch
                {
                    RowData = RowData + (separator.ToString() + separator.ToString()) + qualifier.ToString();
                }
            }
            catch (Exception exc)
            {
                // Anything thrown outside the per-group try blocks is ignored here, and the method
                // still returns the partial row.
                ;
            }
            return RowData;
        }
    }
}
