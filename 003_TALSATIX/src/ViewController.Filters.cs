/*
 * Turns the filter tab's controls into the view controller's filter fields and checks that each
 * ticked filter has something to work with. Only after that check does it pass the To, Cc, Bcc and
 * Body text to class1Obj. Validation stops at the first problem, shows it in a warning and returns
 * false; input that passes returns true.
 */
using System;
using AppKit;

namespace MacMBoxExport
{
    public partial class ViewController : NSViewController
    {
        // Reads the Filter Options tab into the state that the workers and class1Obj.CheckMessageSave check (the
        // saving log shows it through WriteFilterOptionsToLog). False, after telling the user, when a ticked filter
        // has nothing to filter with.
        public bool GetTab3Filters()
        {
            try
            {
                // These fields stay set even when validation below fails.
                T3C1 = Tab3Check1.State == NSCellStateValue.On;
                // Each sub-filter is ANDed with its master box, so unticking "Use advance
                // settings" (or Tab3Check2 for T3C21 and T3C22) turns them off whatever their own
                // boxes show.
                T3C11 = T3C1 && Tab3Check1DateRangeCheck.State == NSCellStateValue.On;
                T3C12 = T3C1 && Tab3Check1FromCheck.State == NSCellStateValue.On;
                T3C13 = T3C1 && Tab3Check1ToCheck.State == NSCellStateValue.On;
                T3C14 = T3C1 && Tab3Check1SubCheck.State == NSCellStateValue.On;
                T3C15 = T3C1 && Tab3Check1CcCheck.State == NSCellStateValue.On;
                T3C16 = T3C1 && Tab3Check1BccCheck.State == NSCellStateValue.On;
                T3C17 = T3C1 && Tab3Check1BodyCheck.State == NSCellStateValue.On;
                T3C18 = T3C1 && Tab3Check1SizeCheck.State == NSCellStateValue.On;
                T3C2 = Tab3Check2.State == NSCellStateValue.On;
                T3C21 = T3C2 && Tab3Check21.State == NSCellStateValue.On;
                T3C22 = T3C2 && Tab3Check22.State == NSCellStateValue.On;
                EmptyFolderFlag = EmptyFolder.State == NSCellStateValue.On;
                bIncBackup = Tab3IncBackup.State == NSCellStateValue.On;
                iExtractAttFlag = Tab3ExtractEmailCheck.State == NSCellStateValue.On ? 1 : 0;
                iSingleCsv = Tab3ExtractEmailCheck1.State == NSCellStateValue.On ? 1 : 0;
                strFromCtrl = Tab3Check1FromText.StringValue.Trim();
                strToCtrl = Tab3Check1ToText.StringValue.Trim();
                strSubCtrl = Tab3Check1SubText.StringValue.Trim();
                strCcCtrl = Tab3Check1CcText.StringValue.Trim();
                strBccCtrl = Tab3Check1BccText.StringValue.Trim();
                strBodyCtrl = Tab3Check1BodyText.StringValue.Trim();
                // The popup's index is kept as the size comparison type; the number itself is read
                // during validation below.
                iTab3Check1SizeCheckType = (int)Tab3Check1SizePopup.IndexOfSelectedItem;
                CaptureFilterCaseSensitive(T3C1);

                string problem = null;
                // The rules are checked in order and the first failing one gives the message: a
                // master box with no sub-filter ticked, a ticked text filter left empty, then a
                // size that is not a positive number, e.g. "0" or "ten".
                if (T3C1 && !(T3C11 || T3C12 || T3C13 || T3C14 || T3C15 || T3C16 || T3C17 || T3C18))
                    problem = "Please tick at least one of the advance settings, or untick \"Use advance settings\".";
                else if ((T3C12 && strFromCtrl.Length == 0) || (T3C13 && strToCtrl.Length == 0) || (T3C14 && strSubCtrl.Length == 0)
                    || (T3C15 && strCcCtrl.Length == 0) || (T3C16 && strBccCtrl.Length == 0) || (T3C17 && strBodyCtrl.Length == 0))
                    problem = "Please enter the text to search for in each ticked filter (From, To, Subject, Cc, Bcc, Body).";
                else if (T3C18 && (!double.TryParse(Tab3Check1SizeText.StringValue.Trim(), out dTab3Check1SizeCheckDouble) || dTab3Check1SizeCheckDouble <= 0))
                    problem = "Please enter the email size as a number greater than 0.";
                // Dates are read only when all earlier checks passed, and equal start and end
                // dates are accepted.
                if (problem == null && T3C11)
                {
                    nsDate1 = FilterDate(SDate, SMonth, SYear);
                    nsDate2 = FilterDate(EDate, EMonth, EYear);
                    if (nsDate1 > nsDate2)
                        problem = "The start date of the date range is after its end date.";
                }
                if (problem != null)
                {
                    new NSAlert() { AlertStyle = NSAlertStyle.Warning, Icon = NSImage.ImageNamed(NSImageName.Caution), MessageText = "Filter Options", InformativeText = problem }.RunModal();
                    return false;
                }

                // To, Cc, Bcc and Body take several addresses separated by ';'
                Constants.class1Obj.ToEmailAddress(strToCtrl);
                Constants.class1Obj.CcEmailAddress(strCcCtrl);
                Constants.class1Obj.BccEmailAddress(strBccCtrl);
                Constants.class1Obj.BodyEmailAddress(strBodyCtrl);
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(" " + string.Format(ConstantsDll.TWELVE, ex) + " in VC.GT3F.001");
            }
            return true;
        }

        // The day of a date row of the filter tab (day, month and year popups), the day kept inside its month
        private static DateTime FilterDate(NSPopUpButton day, NSPopUpButton month, NSPopUpButton year)
        {
            int y = int.Parse(year.SelectedItem.Title);
            // Popup index 0 is January, hence the + 1.
            int m = (int)month.IndexOfSelectedItem + 1;
            // A day past the month's end is clamped, so the DateTime constructor does not throw:
            // day 31 with February of a non-leap year gives the 28th.
            return new DateTime(y, m, Math.Min(int.Parse(day.SelectedItem.Title), DateTime.DaysInMonth(y, m)));
        }
    }
}
