/*
 * Maps an Aspose MapiCalendar appointment onto a Microsoft Graph Event through
 * CreateSingleCalendar. It copies the organizer, categories, subject, all-day flag, body, location
 * and attendees. Start and end times are rebuilt as local date-time strings from their separate
 * date parts, each padded to two digits, and paired with each end's time zone key name, matching
 * Graph's DateTimeTimeZone shape. The date parts and the attendee list log failures through
 * LogDll.WriteErrorLog and carry on with a fallback, so a partly filled Event can still be
 * returned.
 */
using System;
using System.Collections.Generic;

using Aspose.Email.Mapi;


using System.Text.Json;

using Microsoft.Kiota.Abstractions.Authentication;
using Microsoft.Graph;
using Microsoft.Graph.Models;

using Microsoft.Identity.Client;

using System.Net.Http.Headers;

namespace MacMBoxExport
{
    public partial class MailboxExporter
    {
        /// <summary>
        /// Builds one Graph Event from mapiCalendar and returns it. It returns null only when
        /// building the Event itself throws, after logging the error. Exceptions from steps outside
        /// the try blocks, such as reading the categories or the time zone key names, are not
        /// caught here and reach the caller.
        /// </summary>
        public Event CreateSingleCalendar(MapiCalendar mapiCalendar)
        {
            #region [.Organizer.]
            var Oraganizer = mapiCalendar.Organizer;
            // A missing organizer leaves Organizer null on the Event rather than setting an empty
            // Recipient. Otherwise the organizer's address and display name are copied unchanged.
            Recipient Toorganizer = Oraganizer == null ? null : new Recipient
            {
                EmailAddress = new EmailAddress
                {
                    Address = Oraganizer.EmailAddress,
                    Name = Oraganizer.DisplayName
                }
            };

            #endregion

            #region [.categories.]
            List<string> categories = new List<string>();

            if(true)
            {
                // Categories are copied one by one into a new list, so the Event gets its own
                // List<string>. Order and duplicates are kept as they come.
                foreach (string item in mapiCalendar.Categories)
                {
                    categories.Add(item);
                }
            }

            #endregion

            bool isAllDay = mapiCalendar.IsAllDay;

            string subject = mapiCalendar.Subject;

            #region [.BodyContentType.]
            // The body stays empty and the type stays Text when BodyType matches none of the three
            // cases below.
            var body = string.Empty;

            BodyType bodyType = BodyType.Text; //### default value ###
            if (mapiCalendar.BodyType == BodyContentType.Text)
            {
                bodyType = BodyType.Text;
                body = mapiCalendar.Body;
            }
            else if (mapiCalendar.BodyType == BodyContentType.Html)
            {
                // Only the HTML case reads BodyHtml, and Graph receives that markup with
                // ContentType Html.
                bodyType = BodyType.Html;
                body = mapiCalendar.BodyHtml;
            }
            else if (mapiCalendar.BodyType == BodyContentType.Rtf)
            {
                // RTF bodies are sent as the plain Body text marked as Text, so RTF formatting is
                // not carried into the Event.
                bodyType = BodyType.Text;
                body = mapiCalendar.Body;
            }

            var itemBody = new ItemBody();
            itemBody.ContentType = bodyType;
            itemBody.Content = body;
            #endregion




            #region [.startdate.]

            // Each part starts empty and is overwritten below, either with its two-digit text or
            // with "0" when reading it throws.
            string monthStart = "";
            string dayStart = "";
            string hourStart = "";
            string munitesStart = "";
            string secondsStart = "";
            /////////////
            try
            {
                // Month is an int, so ToString gives one or two digits. A single digit gets a
                // leading zero: 3 becomes "03", while 11 stays "11".
                var monthMessageDate = mapiCalendar.StartDate.Month;

                monthStart = monthMessageDate.ToString();

                if (monthStart.Length == 1)
                {
                    monthStart = "0" + monthStart;
                }

                if (monthStart.Length == 0)
                {
                    monthStart = "0";
                }
            }
            catch (Exception e)
            {
                // On failure the error is logged and the part falls back to "0", which lets the
                // string assembly below still run.
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                monthStart = "0";
            }

            /////////////
            try
            {
                var dayMessageDate = mapiCalendar.StartDate.Day;

                dayStart = dayMessageDate.ToString();

                if (dayStart.Length == 1)
                {
                    dayStart = "0" + dayStart;
                }

                if (dayStart.Length == 0)
                {
                    dayStart = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                dayStart = "0";
            }

            /////////////
            try
            {
                var hourMessageDate = mapiCalendar.StartDate.Hour;

                hourStart = hourMessageDate.ToString();

                if (hourStart.Length == 1)
                {
                    hourStart = "0" + hourStart;
                }

                if (hourStart.Length == 0)
                {
                    hourStart = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                hourStart = "0";
            }

            /////////////
            try
            {
                var munutesMessageDate = mapiCalendar.StartDate.Minute;

                munitesStart = munutesMessageDate.ToString();

                if (munitesStart.Length == 1)
                {
                    munitesStart = "0" + munitesStart;
                }

                if (munitesStart.Length == 0)
                {
                    munitesStart = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                munitesStart = "0";
            }

            /////////////
            try
            {
                // Seconds follow the same padding rule, so 0 becomes "00".
                var secondsMessageDate = mapiCalendar.StartDate.Second;

                secondsStart = secondsMessageDate.ToString();

                if (secondsStart.Length == 1)
                {
                    secondsStart = "0" + secondsStart;
                }

                if (secondsStart.Length == 0)
                {
                    secondsStart = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                secondsStart = "0";
            }

            // Builds a local time with no offset. For example, month 3, day 7, hour 9, minute 5
            // and second 0 give "-03-07T09:05:00" after the year. The year is inserted as its
            // plain integer text, and the zone travels separately in TimeZoneStart.
            string timeStart = mapiCalendar.StartDate.Year + "-" + monthStart + "-" + dayStart + "T" + hourStart + ":" + munitesStart + ":" + secondsStart;

            #endregion

            string GraphStart = timeStart;

            // The time zone key name is passed as-is into Graph's TimeZone field. It is read
            // outside any try block.
            string TimeZoneStart = mapiCalendar.StartDateTimeZone.KeyName;



            #region [.enddate.]

            // End parts follow the same pad-or-"0" rule as the start parts, so keep the two blocks
            // in step when changing the format.
            string monthEnd = "";
            string dayEnd = "";
            string hourEnd = "";
            string munitesEnd = "";
            string secondsEnd = "";

            /////////////
            try
            {
                var monthMessageDate = mapiCalendar.EndDate.Month;

                monthEnd = monthMessageDate.ToString();

                if (monthEnd.Length == 1)
                {
                    monthEnd = "0" + monthEnd;
                }
                if (monthEnd.Length == 0)
                {
                    monthEnd = "0";
                }

            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                monthEnd = "0";
            }

            /////////////
            try
            {
                var dayMessageDate = mapiCalendar.EndDate.Day;

                dayEnd = dayMessageDate.ToString();

                if (dayEnd.Length == 1)
                {
                    dayEnd = "0" + dayEnd;
                }
                if (dayEnd.Length == 0)
                {
                    dayEnd = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                dayEnd = "0";
            }
            /////////////
            try
            {
                var hourMessageDate = mapiCalendar.EndDate.Hour;

                hourEnd = hourMessageDate.ToString();
                if (hourEnd.Length == 1)
                {
                    hourEnd = "0" + hourEnd;
                }
                if (hourEnd.Length == 0)
                {
                    hourEnd = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                hourEnd = "0";
            }
            /////////////
            try
            {
                var munutesMessageDate = mapiCalendar.EndDate.Minute;

                munitesEnd = munutesMessageDate.ToString();

                if (munitesEnd.Length == 1)
                {
                    munitesEnd = "0" + munitesEnd;
                }
                if (munitesEnd.Length == 0)
                {
                    munitesEnd = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                munitesEnd = "0";
            }
            try
            {
                var secondsMessageDate = mapiCalendar.EndDate.Second;

                secondsEnd = secondsMessageDate.ToString();

                if (secondsEnd.Length == 1)
                {
                    secondsEnd = "0" + secondsEnd;
                }
                if (secondsEnd.Length == 0)
                {
                    secondsEnd = "0";
                }
            }
            catch (Exception e)
            {
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
                secondsEnd = "0";
            }
            // Same layout as timeStart, built from EndDate.
            string timeEnd = mapiCalendar.EndDate.Year + "-" + monthEnd + "-" + dayEnd + "T" + hourEnd + ":" + munitesEnd + ":" + secondsEnd;

            #endregion

            string GraphEnd = timeEnd;

            // The end keeps its own zone key, so start and end may carry different zones.
            string TimeZoneEnd = mapiCalendar.EndDateTimeZone.KeyName;


            string location = mapiCalendar.Location;
            // Only the display name is set, and the location text is passed through as it is,
            // including null or empty values.
            Location locations = new Location();
            locations.DisplayName = location;


            #region [.attendees.]

            List<Attendee> attendees = new List<Attendee>();
            try
            {
                // One Attendee is created per appointment recipient, with address and display name
                // copied. Attendee type and response status are not set here.
                foreach (var attendee in mapiCalendar.Attendees.AppointmentRecipients)
                {
                    attendees.Add(new Attendee
                    {
                        EmailAddress = new EmailAddress
                        {
                            Address = attendee.EmailAddress,
                            Name = attendee.DisplayName
                        }
                    });
                }
            }
            catch (Exception e)
            {
                // A failure partway through the loop is logged and the attendees gathered so far
                // are kept. The Event may therefore list fewer attendees than the source.
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
            }

            #endregion


            try
            {
                // Assembles the Event from the values prepared above. The all-day flag, subject
                // and organizer go in directly.
                var newCalendar = new Event
                {
                    Start = new DateTimeTimeZone
                    {
                        DateTime = GraphStart,
                        TimeZone = TimeZoneStart
                    },
                    End = new DateTimeTimeZone
                    {
                        DateTime = GraphEnd,
                        TimeZone = TimeZoneEnd
                    },

                    Attendees = attendees,

                    Location = locations,

                    Body = itemBody,
                    Categories = categories,

                    IsAllDay = isAllDay,
                    Subject = subject,
                    Organizer = Toorganizer


                };

                return newCalendar;
            }
            catch (Exception e)
            {
                // Errors here are logged and the method falls through to return null.
                bool bErrLog = LogDll.WriteErrorLog(string.Format("ERROR : {0}", e));
            }

            return null;
        }
    }
}
