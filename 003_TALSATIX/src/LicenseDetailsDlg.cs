/*
 * Fetches the activated licence's details and displays them. LicenseDetailsService.Fetch reads the
 * stored email and key, runs the helper executable named by ConstantsDll.efl with them, and turns
 * its standard output into a LicenseDetails object through Parse, which tries "name: value" lines
 * first and position-based fields second. Fetch then fills in the email and key from the stored
 * values where the output lacked them, and picks an error message from the exit code and the parse
 * result; an empty ErrorMessage means the details are usable. LicenseDetailsDlg takes such an
 * object, builds its view in code and shows one name-value row per field, masking the key and
 * deriving the days left where needed.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Diagnostics;
using Foundation;
using AppKit;
using CoreGraphics;

namespace MacMBoxExport
{
    // Fetches the activated licence's details through the licence helper. The helper's
    // output is scanned for labelled fields and, failing that, for delimited
    // position-based values.
    public sealed class LicenseDetails
    {
        /// <summary>
        /// Every field starts as an empty string, so a field the helper never mentions reads as
        /// blank rather than null.
        /// </summary>
        public string Email = string.Empty;
        public string LicenseKey = string.Empty;
        public string ActivationDate = string.Empty;
        public string ExpiryDate = string.Empty;
        public string DaysLeft = string.Empty;
        public string Status = string.Empty;
        public string TotalSeats = string.Empty;
        public string AvailableSeats = string.Empty;
        /// <summary>
        /// Holds the helper's full text. It is not counted by HasAnyValue, so output with no
        /// recognised fields still reads as empty.
        /// </summary>
        public string RawOutput = string.Empty;

        public bool HasAnyValue
        {
            get
            {
                // True when any displayed field is non-empty. A value made only of spaces still
                // counts as present, because nothing is trimmed here.
                return
                    !string.IsNullOrEmpty(Email) ||
                    !string.IsNullOrEmpty(LicenseKey) ||
                    !string.IsNullOrEmpty(ActivationDate) ||
                    !string.IsNullOrEmpty(ExpiryDate) ||
                    !string.IsNullOrEmpty(DaysLeft) ||
                    !string.IsNullOrEmpty(Status) ||
                    !string.IsNullOrEmpty(TotalSeats) ||
                    !string.IsNullOrEmpty(AvailableSeats);
            }
        }

        // Keep only a little of the key on screen.
        public string MaskedLicenseKey()
        {
            string key = (LicenseKey ?? string.Empty).Trim();
            if (key.Length == 0)
            {
                return string.Empty;
            }

            // For a 20-character key: keep = 5, and 20 > 12, so masked = Min(12, 10) = 10, giving
            // the first 5 characters, 10 stars and the last 5 characters.
            int keep = key.Length >= 16 ? 5 : (key.Length >= 10 ? 3 : 1);
            // For a 4-character key keep is 1 and 4 <= 4, so the result is "****"; an 8-character
            // key passes (8 > 4) and becomes 1 character + 6 stars + 1 character.
            if (key.Length <= keep * 2 + 2)
            {
                // Too short to mask meaningfully; mask it all.
                return new string('*', key.Length);
            }

            // The cap at 12 stars means a 40-character key shows as 5 + 12 + 5 = 22 characters, so
            // the displayed length does not give away the real length of long keys.
            int masked = Math.Min(12, key.Length - keep * 2);
            return key.Substring(0, keep) + new string('*', masked) + key.Substring(key.Length - keep);
        }

        // When no days figure was given, work it out from the expiry date rather
        // than show a blank row.
        public string ResolvedDaysLeft()
        {
            string days = (DaysLeft ?? string.Empty).Trim();
            if (days.Length > 0)
            {
                // An explicit figure from the helper is shown as given, even if it disagrees with
                // the expiry date.
                return days;
            }

            DateTime expiry;
            if (!TryParseDate(ExpiryDate, out expiry))
            {
                return string.Empty;
            }

            // Whole dates are subtracted, so an expiry of tomorrow gives 1, and an expiry of today
            // or earlier gives 0 or less, which is shown as "0 (expired)".
            int remaining = (int)Math.Ceiling((expiry.Date - DateTime.Now.Date).TotalDays);
            return remaining > 0 ? remaining.ToString() : "0 (expired)";
        }

        public static bool TryParseDate(string value, out DateTime parsed)
        {
            parsed = DateTime.MinValue;
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            string trimmed = value.Trim();
            string[] formats = new[]
            {
                "yyyy-MM-dd", "yyyy/MM/dd", "dd-MM-yyyy", "dd/MM/yyyy", "MM/dd/yyyy",
                "dd MMM yyyy", "yyyy-MM-dd HH:mm:ss", "yyyy-MM-ddTHH:mm:ss", "dd-MMM-yyyy"
            };

            // Formats are tried in order with the invariant culture, so an ambiguous "03/04/2025"
            // matches "dd/MM/yyyy" before "MM/dd/yyyy" and is read as 3 April.
            if (DateTime.TryParseExact(trimmed, formats, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsed))
            {
                return true;
            }

            // Falls back to general invariant-culture parsing for any layout that is not in the
            // list.
            return DateTime.TryParse(trimmed, System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out parsed);
        }
    }

    public static class LicenseDetailsService
    {
        public sealed class Result
        {
            public LicenseDetails Details;
            /// <summary>
            /// Stays -1 when Fetch returns before running the helper. Details is null on that early
            /// return and when an exception occurs before parsing.
            /// </summary>
            public int ExitCode = -1;
            public string ErrorMessage = string.Empty;
        }

        public static Result Fetch()
        {
            Result result = new Result();
            try
            {
                string email = string.Empty;
                string key = string.Empty;
                string product = string.Empty;
                Constants.class1Obj.ReadLicFromConfigFile(ref product, ref email, ref key);

                email = (email ?? string.Empty).Trim();
                key = (key ?? string.Empty).Trim();
                // Both values are trimmed first, so a value made only of spaces counts as missing
                // and the helper is never run.
                if (email.Length == 0 || key.Length == 0)
                {
                    result.ErrorMessage = "No activated licence was found on this computer. Activate the product first, then try again.";
                    return result;
                }

                // Argument order is the function name, then the email, the key and the product
                // name, each wrapped by Quote.
                string arguments = ConstantsDll.MSAPPLICDETAILSFUNC + " " + Quote(email) + " " + Quote(key) + " " + Quote(ConstantsDll.PRODUCTNAMELIC);

                string output;
                // RunMsapp waits for the helper to exit, so Fetch blocks its calling thread for
                // the whole exchange with the licence server.
                result.ExitCode = RunMsapp(arguments, out output);
                // Parse runs even after a nonzero exit code, so any fields the helper printed are
                // kept alongside the error message.
                result.Details = Parse(output);
                //True only when the parser found at least one real value, as opposed
                //to the email/key fallback below filling the Details object in.
                bool serverProvidedDetails = result.Details != null && result.Details.HasAnyValue;

                // The requester email and key are known already; fall back to them when
                // the response did not itself carry such a value.
                if (result.Details != null)
                {
                    if (string.IsNullOrEmpty(result.Details.Email))
                    {
                        result.Details.Email = email;
                    }
                    if (string.IsNullOrEmpty(result.Details.LicenseKey))
                    {
                        result.Details.LicenseKey = key;
                    }
                }

                // Logs only the exit code and the output length, not the output text with the
                // licence data.
                LogDll.WriteErrorLog(" LicenseDetails: msapp exit=" + result.ExitCode + " output length=" + (output ?? string.Empty).Trim().Length);

				// A nonzero exit always takes precedence and sets an error even when fields were
				// parsed, so callers should test ErrorMessage rather than Details alone.
				if (result.ExitCode != 0)
				{
					result.ErrorMessage = DescribeExitCode(result.ExitCode);
				}
				else if (result.Details == null || !result.Details.HasAnyValue)
				{
					result.ErrorMessage = "The licence server did not return any details.";
				}
				else if (!serverProvidedDetails)
				{
					//Exit code 0 and zero parsed fields means the parser found nothing
					//labelled or delimited in the output; the fallback above still
					//filled email/key in, but those alone are not useful details.
					result.ErrorMessage = "The licence server did not return any details.";
				}
            }
            catch (Exception ex)
            {
                // ExitCode keeps whatever value it had reached before the exception, and Details
                // may be null or partly filled.
                result.ErrorMessage = "Could not fetch the licence details.";
                LogDll.WriteErrorLog(string.Format("{0} exception caught in LicenseDetailsService.Fetch", ex));
            }

            return result;
        }

        //Exit codes forwarded by the licence helper.
        private static string DescribeExitCode(int code)
        {
            switch (code)
            {
              case -1:
                // RunMsapp also returns -1 when the process fails to start or throws, so those
                // failures get this message too.
                return "The licence helper could not be started. Try reinstalling the product.";
              case 46:
                return "The licence server refused the request. If this continues, please contact support.";
              case 47:
                return "The licence server returned no details for this licence. Please contact support.";
              case 48:
                return "Could not read the licence details. Please contact support.";
              case 99:
                return "The licence server could not be reached. Check the internet connection and try again.";
              default:
                // Any code not listed, including other nonzero values, is reported with its
                // number.
                return "Could not fetch the licence details (code " + code + "). Please try again.";
            }
        }

        private static int RunMsapp(string arguments, out string output)
        {
            output = string.Empty;
            try
            {
                // Redirecting standard output requires UseShellExecute to be false. Only stdout is
                // captured; stderr is not redirected.
                var processInfo = new ProcessStartInfo
                {
                    FileName = ConstantsDll.efl,
                    Arguments = arguments,
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true,
                    WindowStyle = ProcessWindowStyle.Hidden
                };

                using (Process process = Process.Start(processInfo))
                {
                    if (process == null)
                    {
                        LogDll.WriteErrorLog(" LicenseDetails: msapp did not start");
                        return -1;
                    }

                    // Drain stdout before waiting so a full pipe can never stall the helper.
                    output = process.StandardOutput.ReadToEnd();
                    // There is no timeout, so a helper that never exits keeps this call waiting.
                    process.WaitForExit();
                    return process.ExitCode;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(string.Format("{0} exception caught in LicenseDetailsService.RunMsapp", ex));
                return -1;
            }
        }

        private static string Quote(string value)
        {
            // A null or empty value still becomes a quoted pair, so the helper always receives its
            // arguments in the same positions.
            if (string.IsNullOrEmpty(value))
            {
                return "\"\"";
            }

            // Embedded quotes are removed, not escaped: a"b is passed as "ab".
            return "\"" + value.Replace("\"", string.Empty) + "\"";
        }

        public static LicenseDetails Parse(string output)
        {
            // RawOutput is stored even when nothing can be parsed, including null output, which is
            // stored as an empty string.
            LicenseDetails details = new LicenseDetails
            {
                RawOutput = output ?? string.Empty
            };

            if (string.IsNullOrWhiteSpace(output))
            {
                return details;
            }

            bool labelled = false;
            // Splitting on both CR and LF and dropping empty entries handles \r\n, \n and \r line
            // endings the same way.
            string[] lines = output.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            for (int i = 0; i < lines.Length; i++)
            {
                string line = lines[i].Trim();
                if (line.Length == 0)
                {
                    continue;
                }

                // The first ':' or '=' separates the name from the value, so "Expiry Date:
                // 2025-06-30 10:00:00" gives the name "Expiry Date", and the later colons stay in
                // the value.
                int separator = line.IndexOfAny(new char[] { ':', '=' });
                // A line with no separator (-1) or one that starts with a separator (0) is
                // skipped.
                if (separator <= 0)
                {
                    continue;
                }

                string key = NormalizeKey(line.Substring(0, separator));
                string value = line.Substring(separator + 1).Trim();
                if (key.Length == 0)
                {
                    continue;
                }

                // Only recognised names set labelled. A later line with the same name overwrites
                // the value from an earlier one.
                if (Assign(details, key, value))
                {
                    labelled = true;
                }
            }

            if (!labelled)
            {
                // Runs only when no line matched a known name, so delimited parsing never
                // overwrites labelled values.
                ParseDelimited(output, details);
            }

            return details;
        }

        // Some responses are a single delimited record with no labels at all.
        private static void ParseDelimited(string output, LicenseDetails details)
        {
            // Splitting with StringSplitOptions.None keeps empty fields, so positions stay
            // aligned: "a||c" leaves ExpiryDate empty and puts "c" in DaysLeft.
            string[] fields = (output ?? string.Empty).Split(new char[] { '|', '\t', ';' }, StringSplitOptions.None);
            if (fields.Length < 2)
            {
                // Commas are tried only when '|', tab and ';' together give fewer than two parts,
                // which means none of them occurred.
                fields = (output ?? string.Empty).Split(new char[] { ',' }, StringSplitOptions.None);
            }

            if (fields.Length < 2)
            {
                // A single undelimited value assigns nothing, so the details stay empty and Fetch
                // reports that no details were returned.
                return;
            }

            for (int i = 0; i < fields.Length; i++)
            {
                // Trimming also removes the line breaks left around the first and last fields.
                fields[i] = fields[i].Trim();
            }

            // Assumed order, matching the fields the dialog presents.
            details.ActivationDate = Field(fields, 0);
            // Example: "2024-01-01|2025-01-01|365|Active" sets the activation date, expiry date,
            // days left and status, and the seat fields stay empty through Field. Email and key
            // are never set here; Fetch fills them from the stored values.
            details.ExpiryDate = Field(fields, 1);
            details.DaysLeft = Field(fields, 2);
            details.Status = Field(fields, 3);
            details.TotalSeats = Field(fields, 4);
            details.AvailableSeats = Field(fields, 5);
        }

        private static string Field(string[] fields, int index)
        {
            // An index past the end gives an empty string instead of an exception, so shorter
            // records are accepted.
            return index < fields.Length ? fields[index] : string.Empty;
        }

        private static bool Assign(LicenseDetails details, string key, string value)
        {
            // The key arrives already normalized. A match returns true even for an empty value, so
            // "License Key =" sets LicenseKey to "" and still counts as labelled, which skips the
            // delimited fallback.
            switch (key)
            {
                case "email":
                case "emailid":
                case "emailaddress":
                case "registeredemail":
                    details.Email = value;
                    return true;

                case "key":
                case "licensekey":
                case "licencekey":
                case "licensecode":
                case "lickey":
                    details.LicenseKey = value;
                    return true;

                case "activationdate":
                case "activateddate":
                case "activatedon":
                case "activated":
                case "purchasedate":
                    details.ActivationDate = value;
                    return true;

                case "expirydate":
                case "expirationdate":
                case "expireson":
                case "expiry":
                case "validtill":
                case "validupto":
                    details.ExpiryDate = value;
                    return true;

                case "daysleft":
                case "daysremaining":
                case "remainingdays":
                    details.DaysLeft = value;
                    return true;

                case "status":
                case "licensestatus":
                case "licencestatus":
                case "seatstatus":
                    details.Status = value;
                    return true;

                case "totalseats":
                case "totalseat":
                case "totallicense":
                case "totallicence":
                case "totallicenses":
                case "seats":
                case "licenseseats":
                    details.TotalSeats = value;
                    return true;

                case "availableseats":
                case "availableseat":
                case "freeseats":
                case "remainingseats":
                case "seatsavailable":
                case "unusedseats":
                    details.AvailableSeats = value;
                    return true;
            }

            return false;
        }

        private static string NormalizeKey(string key)
        {
            if (string.IsNullOrEmpty(key))
            {
                return string.Empty;
            }

            // Keeps only letters and digits, lowercased, so "Valid Till" becomes "validtill",
            // "E-mail" becomes "email" and "Total_Seats" becomes "totalseats".
            StringBuilder normalized = new StringBuilder(key.Length);
            foreach (char c in key)
            {
                if (char.IsLetterOrDigit(c))
                {
                    normalized.Append(char.ToLowerInvariant(c));
                }
            }

            return normalized.ToString();
        }
    }

    [Register("LicenseDetailsDlg")]
    public class LicenseDetailsDlg : AppKit.NSViewController
    {
        /// <summary>
        /// Layout sizes in points; the dialog width is fixed and only the height grows with the row
        /// count.
        /// </summary>
        private const float DialogWidth = 460f;
        private const float RowHeight = 24f;
        private const float LabelWidth = 150f;
        private const float SideMargin = 24f;

        private readonly LicenseDetails _details;

        public LicenseDetailsDlg(LicenseDetails details)
        {
            // A null argument gives an empty details object, so every row shows "-".
            _details = details ?? new LicenseDetails();
        }

        // Called when created from unmanaged code.
        public LicenseDetailsDlg(IntPtr handle) : base(handle)
        {
            _details = new LicenseDetails();
        }

        // The view is built in code, so no designer outlets are needed.
        public override void LoadView()
        {
            List<KeyValuePair<string, string>> rows = BuildRows();

            // With the six fixed rows: 6 * 24 + 24 = 168 for the content, plus 56 above and 56
            // below, gives a view height of 280; with both seat rows present it is 216 and 328.
            nfloat contentHeight = (nfloat)(rows.Count * RowHeight + SideMargin);
            nfloat viewHeight = (nfloat)56 + contentHeight + (nfloat)56;

            NSView content = new NSView(new CGRect(0, 0, DialogWidth, viewHeight));

            NSTextField title = MakeLabel("License Details", NSFont.BoldSystemFontOfSize(15), NSColor.Label);
            // Places the title 40 points below the top edge, inside the top 56-point band.
            title.Frame = new CGRect(SideMargin, viewHeight - 40, DialogWidth - (SideMargin * 2), 20);
            content.AddSubview(title);

            // Rows are laid out top-down from a fixed inner height, so the inner view
            // keeps its frame and does not resize with the window.
            NSView inner = new NSView(new CGRect(SideMargin, 56, DialogWidth - (SideMargin * 2), contentHeight));
            inner.AutoresizingMask = 0;
            content.AddSubview(inner);

            nfloat innerWidth = inner.Frame.Width;
            // The first row sits at contentHeight - 24 and each later row 24 lower; with six rows
            // the y values run 144, 120, …, 24, which leaves a 24-point margin at the bottom.
            nfloat y = contentHeight - RowHeight;

            foreach (KeyValuePair<string, string> row in rows)
            {
                NSTextField nameLabel = MakeLabel(row.Key, NSFont.BoldSystemFontOfSize(12), NSColor.Label);
                nameLabel.Frame = new CGRect(0, y, LabelWidth, 17);
                inner.AddSubview(nameLabel);

                // An empty value is shown as "-" so the row does not look missing.
                NSTextField valueLabel = MakeLabel(
                    string.IsNullOrEmpty(row.Value) ? "-" : row.Value,
                    NSFont.SystemFontOfSize(12),
                    NSColor.Label);
                // Value labels are selectable so the text can be copied, while the name labels
                // stay unselectable.
                valueLabel.Selectable = true;
                valueLabel.Frame = new CGRect(LabelWidth, y, innerWidth - LabelWidth, 17);
                inner.AddSubview(valueLabel);

                y -= RowHeight;
            }

            // The button sits at x 356 to 436, leaving the same 24-point right margin, and at y 16
            // to 48, below the inner view that starts at 56; its Return key equivalent makes
            // Return close the dialog.
            NSButton closeButton = new NSButton(new CGRect(DialogWidth - 104, 16, 80, 32))
            {
                Title = "Close",
                BezelStyle = NSBezelStyle.RegularSquare,
                KeyEquivalent = "\r"
            };
            closeButton.SetButtonType(NSButtonType.MomentaryPushIn);
            // DismissViewController acts on a presented controller, so the Close button dismisses
            // the dialog through whatever presented it.
            closeButton.Activated += delegate { DismissViewController(this); };
            content.AddSubview(closeButton);

            // Assigning View completes LoadView; the rows are built once at that point, so later
            // changes to the details object do not show.
            View = content;
        }

        private List<KeyValuePair<string, string>> BuildRows()
        {
            List<KeyValuePair<string, string>> rows = new List<KeyValuePair<string, string>>();
            // The first six rows are always present, in this order, and empty values are shown as
            // dashes.
            rows.Add(new KeyValuePair<string, string>("Email", _details.Email));
            // Only the masked form of the key is ever put on screen.
            rows.Add(new KeyValuePair<string, string>("License Key", _details.MaskedLicenseKey()));
            rows.Add(new KeyValuePair<string, string>("Activation Date", _details.ActivationDate));
            rows.Add(new KeyValuePair<string, string>("Expiry Date", _details.ExpiryDate));
            // Uses the helper's figure, or one derived from the expiry date when the helper gave
            // none.
            rows.Add(new KeyValuePair<string, string>("Days Left", _details.ResolvedDaysLeft()));
            rows.Add(new KeyValuePair<string, string>("Status", _details.Status));

            // The seat rows are added only when a value exists, which is why the view height
            // depends on the row count.
            if (!string.IsNullOrEmpty(_details.TotalSeats))
            {
                rows.Add(new KeyValuePair<string, string>("Total License Seats", _details.TotalSeats));
            }
            if (!string.IsNullOrEmpty(_details.AvailableSeats))
            {
                rows.Add(new KeyValuePair<string, string>("Available Seats", _details.AvailableSeats));
            }

            return rows;
        }

        private static NSTextField MakeLabel(string text, NSFont font, NSColor color)
        {
            NSTextField label = new NSTextField();
            label.StringValue = text ?? string.Empty;
            label.Editable = false;
            label.Selectable = false;
            label.Bordered = false;
            label.DrawsBackground = false;
            label.Font = font;
            label.TextColor = color;
            label.Alignment = NSTextAlignment.Left;
            // Long values are cut off with an ellipsis instead of wrapping into the next
            // fixed-height row.
            label.Cell.LineBreakMode = NSLineBreakMode.TruncatingTail;
            return label;
        }
    }
}
