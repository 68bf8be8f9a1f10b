/*
 * Handles the actions of the filter tab. Checkboxes enable or disable the fields they govern, help
 * buttons show a modal alert whose text comes from ConstantsDll, and the start button reuses the
 * second tab's backup handler. When the master filter checkbox turns on, it enables every filter
 * control and then replays each sub-checkbox handler, so a field stays enabled only if its own
 * checkbox is ticked. All state lives in the outlets' Enabled and State properties, and no fields
 * are kept here. Help handlers catch any exception and log it rather than letting it leave the
 * action.
 */
using System;
using Foundation;
using AppKit;
using System.CodeDom.Compiler;
using CoreGraphics;
using Microsoft.Graph;
using Aspose.Email.Mapi;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
        /// <summary>
        /// Shows the body-filter help text. RunModal blocks until the user dismisses the alert, and
        /// its returned button value is ignored.
        /// </summary>
        [Action ("Tab3Check1BodyHelpClick:")]
		private void Tab3Check1BodyHelpClick (Foundation.NSObject sender)
		{
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "Body Help",
                    InformativeText = ConstantsDll.Body_HELP
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                // The exception is formatted with the TWELVE template, and the trailing tag names
                // the failing handler so the log entry can be traced back. Nothing is rethrown, so
                // a failure only means no dialog appears.
                var ErrMsg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ErrMsg + " in T3C1BHC01");
            }
        }

        /// <summary>
        /// Shows the Cc-filter help text, built and guarded the same way as the body help.
        /// </summary>
        [Action ("Tab3Check1CcHelpClick:")]
		private void Tab3Check1CcHelpClick (Foundation.NSObject sender)
		{
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "Cc Help",
                    InformativeText = ConstantsDll.Cc_HELP
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var ErrMsg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ErrMsg + " in T3C1CHC01");
            }
        }

        /// <summary>
        /// The master filter checkbox switches the whole filter group. The sender is not read, so
        /// other handlers can call it with any object.
        /// </summary>
        [Action ("Tab3Check1Click:")]
		private void Tab3Check1Click (Foundation.NSObject sender)
		{
            // Every check box and text field is enabled first. The sub-handlers called below then
            // narrow that down, because they only ever act on the fields belonging to their own
            // checkbox.
            if (Tab3Check1.State == NSCellStateValue.On)
            {
                Tab3Check1DateRangeCheck.Enabled = true;
                Tab3Check1FromCheck.Enabled = true;
                Tab3Check1FromText.Enabled = true;

                SDLabel.Enabled = true;
                EDLabel.Enabled = true;
                SDate.Enabled = true;
                EDate.Enabled = true;
                SMonth.Enabled = true;
                EMonth.Enabled = true;
                SYear.Enabled = true;
                EYear.Enabled = true;

                Tab3Check1ToCheck.Enabled = true;
                Tab3Check1ToText.Enabled = true;
                Tab3Check1SubCheck.Enabled = true;
                Tab3Check1SubText.Enabled = true;
                Tab3Check1CcCheck.Enabled = true;
                Tab3Check1CcText.Enabled = true;
                Tab3Check1BccCheck.Enabled = true;
                Tab3Check1BccText.Enabled = true;
                Tab3Check1BodyCheck.Enabled = true;
                Tab3Check1BodyText.Enabled = true;
                Tab3Check1SizeCheck.Enabled = true;
                Tab3Check1SizeText.Enabled = true;

                DateTypeR.Enabled = true;
                DateTypeS.Enabled = true;

                // The order matters here. For example, if the From checkbox is off, the From text
                // field was just enabled above, and Tab3FromClick now disables it again; skipping
                // these calls would leave fields editable while their checkbox is unticked. The
                // size handler is also what enables the size popup and label, which the block
                // above does not touch.
                Tab3Check1Date1Click(this);

                Tab3FromClick(this);
                Tab3ToClcik(this);
                Tab3SubClick(this);
                Tab3CcClick(this);
                Tab3BccClick(this);
                Tab3BodyClick(this);
                Tab3SizeClick(this);
            }
            // This is a second if, not an else, so a checkbox in the mixed state matches neither
            // branch and leaves every control as it was.
            if (Tab3Check1.State == NSCellStateValue.Off)
            {
                Tab3Check1DateRangeCheck.Enabled = false;
                Tab3Check1FromCheck.Enabled = false;
                Tab3Check1FromText.Enabled = false;

                SDLabel.Enabled = false;
                EDLabel.Enabled = false;
                SDate.Enabled = false;
                EDate.Enabled = false;
                SMonth.Enabled = false;
                EMonth.Enabled = false;
                SYear.Enabled = false;
                EYear.Enabled = false;

                Tab3Check1ToCheck.Enabled = false;
                Tab3Check1ToText.Enabled = false;
                Tab3Check1SubCheck.Enabled = false;
                Tab3Check1SubText.Enabled = false;
                Tab3Check1CcCheck.Enabled = false;
                Tab3Check1CcText.Enabled = false;
                Tab3Check1BccCheck.Enabled = false;
                Tab3Check1BccText.Enabled = false;
                Tab3Check1BodyCheck.Enabled = false;
                Tab3Check1BodyText.Enabled = false;
                Tab3Check1SizeCheck.Enabled = false;
                Tab3Check1SizeText.Enabled = false;

                DateTypeR.Enabled = false;
                DateTypeS.Enabled = false;
            }
        }

        /// <summary>
        /// The date-range checkbox switches the start and end day, month, year and label controls
        /// as one group. It reads only its own checkbox, so when the master handler calls it with
        /// the range unticked, it disables the date fields the master had just enabled.
        /// </summary>
        [Action ("Tab3Check1Date1Click:")]
		private void Tab3Check1Date1Click (Foundation.NSObject sender)
		{
            if (Tab3Check1DateRangeCheck.State == NSCellStateValue.On)
            {
                SDate.Enabled = true;
                SMonth.Enabled = true;
                SYear.Enabled = true;
                SDLabel.Enabled = true;
                EDate.Enabled = true;
                EMonth.Enabled = true;
                EYear.Enabled = true;
                EDLabel.Enabled = true;
            }
            else
            {
                SDate.Enabled = false;
                SMonth.Enabled = false;
                SYear.Enabled = false;
                SDLabel.Enabled = false;
                EDate.Enabled = false;
                EMonth.Enabled = false;
                EYear.Enabled = false;
                EDLabel.Enabled = false;
            }
        }

        /// <summary>
        /// Shows the From-filter help text in the same blocking warning-style alert with an info
        /// icon.
        /// </summary>
        [Action ("Tab3Check1FromHelpClick:")]
		private void Tab3Check1FromHelpClick (Foundation.NSObject sender)
		{
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "From Help",
                    InformativeText = ConstantsDll.From_HELP
                };

                alert.RunModal();
            }
            catch (Exception ex)
            {
                var ErrMsg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ErrMsg + " in T3C1FHC01");
            }
        }

        /// <summary>
        /// Shows the size-filter help text. Errors here are logged with the same tag as the subject
        /// and To help handlers, so that tag alone does not tell those three apart.
        /// </summary>
        [Action ("Tab3Check1SizeHelpClick:")]
		private void Tab3Check1SizeHelpClick (Foundation.NSObject sender)
		{
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "Size Help",
                    InformativeText = ConstantsDll.Size_HELP
                };

                alert.RunModal();
            }
            catch (Exception ex)
            {
                var ErrMsg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ErrMsg + " in T3C1THC01");
            }
        }

        /// <summary>
        /// Shows the subject-filter help text.
        /// </summary>
        [Action ("Tab3Check1SubHelpClick:")]
		private void Tab3Check1SubHelpClick (Foundation.NSObject sender)
		{
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "Subject Help",
                    InformativeText = ConstantsDll.Sub_HELP
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var ErrMsg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ErrMsg + " in T3C1THC01");
            }
        }

        /// <summary>
        /// Shows the To-filter help text.
        /// </summary>
        [Action ("Tab3Check1ToHelpClick:")]
		private void Tab3Check1ToHelpClick (Foundation.NSObject sender)
		{
            try
            {
                var alert = new NSAlert()
                {
                    AlertStyle = NSAlertStyle.Warning,
                    Icon = NSImage.ImageNamed(NSImageName.Info),
                    MessageText = "To Help",
                    InformativeText = ConstantsDll.To_HELP
                };
                alert.RunModal();
            }
            catch (Exception ex)
            {
                var ErrMsg = String.Format(ConstantsDll.TWELVE, ex);
                LogDll.WriteErrorLog(" " + ErrMsg + " in T3C1THC01");
            }
        }

        /// <summary>
        /// Tab3Check2 gates its two dependent checkboxes, Tab3Check21 and Tab3Check22. As with the
        /// master checkbox, the mixed state changes nothing.
        /// </summary>
        [Action ("Tab3Check2Click:")]
		private void Tab3Check2Click (Foundation.NSObject sender)
        {
            if (Tab3Check2.State == NSCellStateValue.On)
            {
                Tab3Check21.Enabled = true;
                Tab3Check22.Enabled = true;
            }
            if (Tab3Check2.State == NSCellStateValue.Off)
            {
                Tab3Check21.Enabled = false;
                Tab3Check22.Enabled = false;
            }
        }

        /// <summary>
        /// The From text field follows its checkbox. It is also replayed by the master handler, so
        /// it must only set the text field and leave the checkbox's own Enabled state alone.
        /// </summary>
        [Action ("Tab3FromClick:")]
		private void Tab3FromClick (Foundation.NSObject sender)
		{
            if (Tab3Check1FromCheck.State == NSCellStateValue.On)
            {
                Tab3Check1FromText.Enabled = true;
            }
            else
            {
                Tab3Check1FromText.Enabled = false;
            }
        }

        /// <summary>
        /// The size checkbox drives three controls together: the value field, the popup beside it
        /// and the label. The master handler relies on this method to set the popup and label when
        /// the filter group turns on.
        /// </summary>
        [Action ("Tab3SizeClick:")]
		private void Tab3SizeClick (Foundation.NSObject sender)
		{
            if (Tab3Check1SizeCheck.State == NSCellStateValue.On)
            {
                Tab3Check1SizeText.Enabled = true;
                Tab3Check1SizePopup.Enabled = true;
                Tab3Check1SizeLabel.Enabled = true;
            }
            else
            {
                Tab3Check1SizeText.Enabled = false;
                Tab3Check1SizePopup.Enabled = false;
                Tab3Check1SizeLabel.Enabled = false;
            }
        }

        /// <summary>
        /// Starting from this tab runs exactly the same backup path as the second tab, passing this
        /// controller as the sender.
        /// </summary>
        [Action ("Tab3StartBackupClick:")]
		private void Tab3StartBackupClick (Foundation.NSObject sender)
		{
            Tab2StartBackupClick(this);
        }

        /// <summary>
        /// The subject text field follows its checkbox, and the method is replayed by the master
        /// handler like the other field handlers.
        /// </summary>
        [Action ("Tab3SubClick:")]
		private void Tab3SubClick (Foundation.NSObject sender)
		{
            if (Tab3Check1SubCheck.State == NSCellStateValue.On)
            {
                Tab3Check1SubText.Enabled = true;
            }
            else
            {
                Tab3Check1SubText.Enabled = false;
            }
        }

        /// <summary>
        /// The To text field follows its checkbox. The selector keeps this exact spelling, so
        /// renaming the method alone would break the action binding.
        /// </summary>
        [Action ("Tab3ToClcik:")]
		private void Tab3ToClcik (Foundation.NSObject sender)
		{
            if (Tab3Check1ToCheck.State == NSCellStateValue.On)
            {
                Tab3Check1ToText.Enabled = true;
            }
            else
            {
                Tab3Check1ToText.Enabled = false;
            }
        }
    }
}
