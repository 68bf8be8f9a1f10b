/*
 * Copies one Microsoft Graph Event into an Aspose MapiCalendar supplied by the caller. Each field
 * is copied inside its own try/catch, so a missing or null source value leaves only that field
 * unset. The method returns true once every step has run. An exception from the few unguarded
 * steps is logged and makes it return false, and any fields already set stay on the calendar.
 */
using System;
using System.Collections.Generic;
using Aspose.Email.Mapi;
using Microsoft.Graph.Models;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Fills the caller's calendar in place; the bool only reports whether the whole sequence
        /// finished.
        /// </summary>
        public bool CreateMapiCalendarFromGraph(ref MapiCalendar mapiCalendar, Event evn)
        {
            bool boolRetValue = false;
            try
            {

                // If the start cannot be converted, no start date is set and copying continues.
                try { mapiCalendar.StartDate = evn.Start.ToDateTime(); } catch { }
                try { mapiCalendar.EndDate = evn.End.ToDateTime(); } catch { }
                try
                {
                    MapiCalendarTimeZone mapiCalendarTimeZone = new MapiCalendarTimeZone();
                    // The Graph time zone string is used unchanged as the MAPI time zone key name.
                    mapiCalendarTimeZone.KeyName = evn.Start.TimeZone;
                    mapiCalendar.StartDateTimeZone = mapiCalendarTimeZone;
                }
                catch { }
                try
                {
                    MapiCalendarTimeZone mapiCalendarTimeZone = new MapiCalendarTimeZone();
                    mapiCalendarTimeZone.KeyName = evn.End.TimeZone;
                    mapiCalendar.EndDateTimeZone = mapiCalendarTimeZone;
                }
                catch { }
                try
                {
                    MapiElectronicAddress organizerAddress = new MapiElectronicAddress();
                    organizerAddress.DisplayName = evn.Organizer.EmailAddress.Name;
                    organizerAddress.EmailAddress = evn.Organizer.EmailAddress.Address;
                    mapiCalendar.Organizer = organizerAddress;
                }
                catch { }
                // The array is sized from Categories.Count outside any inner try, so a null
                // Categories collection goes to the outer catch and the method returns false.
                string[] _strArrCategories = new string[evn.Categories.Count];
                try
                {
                    int i = 0;
                    // Fills the array in enumeration order, so ["Red","Blue"] gives [0]="Red" and
                    // [1]="Blue".
                    foreach (string strCategory in evn.Categories)
                    {
                        _strArrCategories[i] = strCategory;
                        i = i + 1;
                    }
                }
                catch { }
                try
                {
                    mapiCalendar.Categories = _strArrCategories;
                }
                catch { }
                try { mapiCalendar.IsAllDay = evn.IsAllDay.Value; } catch { }
                try { mapiCalendar.Subject = evn.Subject; } catch { }
                try
                {
                    // Text and HTML are checked separately, so any other content type leaves the
                    // body unset.
                    if (evn.Body.ContentType.GetValueOrDefault() == BodyType.Text)
                    {
                        mapiCalendar.SetBodyContent(evn.Body.Content, BodyContentType.PlainText);
                    }
                }
                catch { }
                try
                {
                    if (evn.Body.ContentType == BodyType.Html)
                    {
                        mapiCalendar.SetBodyContent(evn.Body.Content, BodyContentType.Html);
                    }
                }
                catch { }
                try { mapiCalendar.Location = evn.Location.DisplayName; } catch { }
                MapiCalendarAttendees mapiCalendarAttendees = new MapiCalendarAttendees();
                try
                {
                    foreach (Attendee attendee in evn.Attendees)
                    {
                        try
                        {
                            // Attendees with no usable address are skipped. A null name becomes an
                            // empty string, and every attendee is added as a To recipient.
                            var _strEmailAddress = attendee?.EmailAddress?.Address;
                            if (string.IsNullOrWhiteSpace(_strEmailAddress))
                                continue;
                            mapiCalendarAttendees.AppointmentRecipients.Add(_strEmailAddress.Trim(), attendee.EmailAddress.Name ?? string.Empty, MapiRecipientType.MAPI_TO);
                        }
                        catch (Exception exAttendee)
                        {
                            // A failure on one attendee is logged and the loop moves on to the
                            // next.
                            LogDll.WriteErrorLog(ConstantsDll.STARTMAILBOXLOGTAG + string.Format("Mailbox:CreateMapiCalendarFromGraph Failed2: {0}", exAttendee));
                        }
                    }
                }
                catch { }
                try
                {
                    mapiCalendar.Attendees = mapiCalendarAttendees;
                }
                catch { }
                try
                {
                    // A null, zero or negative value compares false, so no reminder is set; 15
                    // sets ReminderSet true and ReminderDelta to 15.
                    if (evn.ReminderMinutesBeforeStart > 0)
                    {
                        mapiCalendar.ReminderSet = true;
                        mapiCalendar.ReminderDelta = evn.ReminderMinutesBeforeStart.Value;
                    }
                }
                catch { }
                // Unguarded, so a failure here is logged by the outer catch and the method returns
                // false.
                mapiCalendar.Attendees.ResponseRequested = false;
                boolRetValue = true;
            }
            catch (Exception ex)
            {
                string _strExceptionMsg = string.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(ConstantsDll.STARTMAILBOXLOGTAG + _strExceptionMsg);
            }
            return boolRetValue;
        }
    }
}
