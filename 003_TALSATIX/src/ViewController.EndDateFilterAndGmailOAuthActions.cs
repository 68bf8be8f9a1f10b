/*
 * Keeps the end-date day, month and year pop-ups consistent, switches the UI to the filter options
 * tab, and toggles the Gmail OAuth controls. The two date handlers share one rule: when the month
 * title equals ConstantsDll.TENNINETEEN, the day limit depends on a divisibility test on the
 * parsed year. Otherwise, any day above 30 in Apr, Jun, Sep or Nov is pulled back.
 */
using System;
using System.Net.Mail;
using AppKit;
using Foundation;

namespace MacMBoxExport;

public partial class ViewController : NSViewController
{
    [Action("EMonthClick:")]
    private void EMonthClick(NSObject sender)
    {
        // This handler has no try/catch, so a day or year title that int.Parse cannot read throws
        // out of the action.
        if (EMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN)
        {
            int iYear = int.Parse(EYear.SelectedItem.Title);
            if ((iYear % 4 == 0 && iYear % ConstantsDll.ONHUDL != 0) || iYear % 400 == 0)
            {
                if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    EDate.SelectItem(ConstantsDll.TWEIDL);
            }
            else
            {
                // SelectItem takes a zero-based index, so 27 selects the 28th entry, not an item
                // titled "27".
                if (int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWEIDL) EDate.SelectItem(27);
            }
        }
        else
        {
            // Each month check stands alone; for "Jun" with day title "31", 31 > 30 moves the
            // selection to index ConstantsDll.TWNIDL.
            if (EMonth.SelectedItem.Title == "Apr" && int.Parse(EDate.SelectedItem.Title) > 30)
                EDate.SelectItem(ConstantsDll.TWNIDL);
            if (EMonth.SelectedItem.Title == "Jun" && int.Parse(EDate.SelectedItem.Title) > 30)
                EDate.SelectItem(ConstantsDll.TWNIDL);
            if (EMonth.SelectedItem.Title == "Sep" && int.Parse(EDate.SelectedItem.Title) > 30)
                EDate.SelectItem(ConstantsDll.TWNIDL);
            if (EMonth.SelectedItem.Title == "Nov" && int.Parse(EDate.SelectedItem.Title) > 30)
                EDate.SelectItem(ConstantsDll.TWNIDL);
        }
    }

    [Action("EYearClick:")]
    private void EYearClick(NSObject sender)
    {
        try
        {
            // The outer try logs any parse failure with tag EC13 instead of letting it leave the
            // action.
            int intYear = int.Parse(EYear.SelectedItem.Title);
            if ((intYear % ConstantsDll.FODL == 0 && intYear % ConstantsDll.ONHUDL != 0) || intYear % 400 == 0)
            {
                // Changing the year re-checks a day already chosen, so a day that was valid for
                // the old year gets pulled back here.
                if (EMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN &&
                    int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWNIDL)
                    try
                    {
                        EDate.SelectItem(ConstantsDll.TWEIDL);
                    }
                    catch (Exception ex)
                    {
                        string strLines = string.Format(ConstantsDll.TWELVE, ex);
                        LogDll.WriteErrorLog(" " + strLines + " in EC01");
                    }
            }
            else
            {
                if (EMonth.SelectedItem.Title == ConstantsDll.TENNINETEEN &&
                    int.Parse(EDate.SelectedItem.Title) > ConstantsDll.TWEIDL) EDate.SelectItem(27);
            }

            DateTime.IsLeapYear(intYear);
        }
        catch (Exception ex)
        {
            string strLines = string.Format(ConstantsDll.TWELVE, ex);
            LogDll.WriteErrorLog(" " + strLines + " in EC13");
        }
    }

    [Action("FilterOptionsClick:")]
    private void FilterOptionsClick(NSObject sender)
    {
        // Only FilterOptions loses its border, which marks it as the active sidebar button while
        // the other three keep theirs.
        SelectEmailBkSource.Bordered = true;
        StartEmailBk.Bordered = true;
        FilterOptions.Bordered = false;
        EmailBkReports.Bordered = true;
        FilterOptions.Cell.BackgroundColor = NSColor.FromCalibratedRgb(5, 122, 236);
        Tab2LeftPane.Hidden = true;
        Tab1LeftPane.Hidden = false;
        // Item takes a zero-based index, so 2 is the third tab.
        var newTab1 = TabView.Item(2);
        TabView.Select(newTab1);
    }

    [Action("GmailOAuthClick:")]
    private void GmailOAuthClick(NSObject sender)
    {
        // Both control groups follow the checkbox together, and the choice is also kept in the
        // static ConstantsDll.bGmailOAuthDest.
        if (GmailOAuthCheck.State == NSCellStateValue.On)
        {
            SetGmailIMAPControl(true);
            SetGmailOauthControl(true);
            ConstantsDll.bGmailOAuthDest = true;
        }
        else
        {
            SetGmailIMAPControl(false);
            SetGmailOauthControl(false);
            ConstantsDll.bGmailOAuthDest = false;
        }
    }
}
