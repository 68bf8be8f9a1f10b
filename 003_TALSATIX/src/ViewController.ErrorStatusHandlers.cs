/*
 * Each numbered handler of ViewController is a one-line redirect to another member of the same
 * class, with no arguments, no return value and no state of its own. The 240 handlers carry four
 * name stems: HandlewErrorException, HandlemailkitExcp, HandlenetworkIssue and HandlenotSupported.
 * The stem does not decide the action. Most handlers call UpdateExportStatus, while others call a
 * progress-bar member, Connection1Alert or Connection1Alert1, a start-button member,
 * MainThreadCompleteProc, OnExportCompleteInCaseOfError or ChangeColumnName. They are private by
 * default, so only code within ViewController's partial parts can invoke them, and any exception
 * from the target member reaches that caller uncaught.
 */
using AppKit;
using Foundation;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Security.Cryptography;
using MailBee.ImapMail;
using Aspose.Email.Clients;
using System.Windows;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		/// <summary>
		/// The first eleven handlers all forward to UpdateExportStatus, whether named
		/// HandlewErrorException or HandlemailkitExcp, so the alternating stems make no difference
		/// in behaviour. To change what one of them does, edit that body alone; the other ten keep
		/// their own copy of the call.
		/// </summary>
		void HandlewErrorException1 ()
		{
			UpdateExportStatus ();
		}

		void HandlemailkitExcp2 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException3 ()
		{
			UpdateExportStatus ();
		}

		void HandlemailkitExcp4 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException5 ()
		{
			UpdateExportStatus ();
		}

		void HandlemailkitExcp6 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException7 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException8 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException9 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException10 ()
		{
			UpdateExportStatus ();
		}

		void HandlewErrorException11 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 12 and 13 forward to UpdateIntermediateProgressBar rather than to the status
		/// update. A caller that picks one of them gets a progress refresh, not a status change:
		/// the number, not the word in the name, fixes the effect.
		/// </summary>
		void HandlenetworkIssue12 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenetworkIssue13 ()
		{
			UpdateIntermediateProgressBar ();
		}

		/// <summary>
		/// This is the only network handler that calls Connection1Alert; handlers 15 through 19 go
		/// back to UpdateExportStatus.
		/// </summary>
		void HandlenetworkIssue14 ()
		{
			Connection1Alert ();
		}

		void HandlenetworkIssue15 ()
		{
			UpdateExportStatus ();
		}

		void HandlenetworkIssue16 ()
		{
			UpdateExportStatus ();
		}

		void HandlenetworkIssue17 ()
		{
			UpdateExportStatus ();
		}

		void HandlenetworkIssue18 ()
		{
			UpdateExportStatus ();
		}

		void HandlenetworkIssue19 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 20, 21 and 22 call UpdateProgressBar, UpdateIntermediateProgressBar and
		/// UpdateProgressBar in turn. The same three-member run recurs at 103–105, 150–152 and
		/// 202–204, so moving a caller between neighbouring numbers swaps which bar member runs.
		/// </summary>
		void HandlenotSupported20 ()
		{
			UpdateProgressBar ();
		}

		void HandlenotSupported21 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported22 ()
		{
			UpdateProgressBar ();
		}

		/// <summary>
		/// From 23 through 53 every handler forwards to UpdateExportStatus. They share behaviour
		/// only because their bodies are copies, so editing one leaves the others unchanged.
		/// </summary>
		void HandlenotSupported23 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported24 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported25 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported26 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported27 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported28 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported29 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported30 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported31 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported32 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported33 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported34 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported35 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported36 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported37 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported38 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported39 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported40 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported41 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported42 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported43 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported44 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported45 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported46 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported47 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported48 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported49 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported50 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported51 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported52 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported53 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 54 and 55 form an intermediate-then-plain progress pair that 135 and 136
		/// repeat.
		/// </summary>
		void HandlenotSupported54 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported55 ()
		{
			UpdateProgressBar ();
		}

		/// <summary>
		/// Handler 56 hands off to MainThreadCompleteProc, and 57 and 58 both call
		/// EnableStartBackupButton; 137–139 repeat this run exactly. The handler does not switch
		/// threads itself, so MainThreadCompleteProc runs on whatever thread invoked it.
		/// </summary>
		void HandlenotSupported56 ()
		{
			MainThreadCompleteProc ();
		}

		void HandlenotSupported57 ()
		{
			EnableStartBackupButton ();
		}

		void HandlenotSupported58 ()
		{
			EnableStartBackupButton ();
		}

		/// <summary>
		/// Handlers 59 and 63 call Connection1Alert1, which is a different member from
		/// Connection1Alert used by 14, 65, 140 and 143. Check which of the two a case needs before
		/// reusing a handler.
		/// </summary>
		void HandlenotSupported59 ()
		{
			Connection1Alert1 ();
		}

		/// <summary>
		/// Handler 60 is the counterpart of 57 and 58: it calls DisableStartBackupButton, and 191
		/// is the only other handler that does.
		/// </summary>
		void HandlenotSupported60 ()
		{
			DisableStartBackupButton ();
		}

		/// <summary>
		/// Handler 61 passes ConstantsDll.TWOSIX and then ConstantsDll.TWOSEVEN to
		/// ChangeColumnName. Handler 192 makes the identical call, so the two have the same effect
		/// only while both bodies stay the same.
		/// </summary>
		void HandlenotSupported61 ()
		{
			ChangeColumnName (ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
		}

		/// <summary>
		/// From 62 to 95, every handler except 63 and 65 forwards to UpdateExportStatus.
		/// </summary>
		void HandlenotSupported62 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported63 ()
		{
			Connection1Alert1 ();
		}

		void HandlenotSupported64 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported65 ()
		{
			Connection1Alert ();
		}

		void HandlenotSupported66 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported67 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported68 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported69 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported70 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported71 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported72 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported73 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported74 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported75 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported76 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported77 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported78 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported79 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported80 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported81 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported82 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported83 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported84 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported85 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported86 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported87 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported88 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported89 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported90 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported91 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported92 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported93 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported94 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported95 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 96 and 97 both call UpdateIntermediateProgressBar, and 98 through 102 go back
		/// to UpdateExportStatus.
		/// </summary>
		void HandlenotSupported96 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported97 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported98 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported99 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported100 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported101 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported102 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 103 to 105 repeat the progress, intermediate, progress run of 20 to 22.
		/// </summary>
		void HandlenotSupported103 ()
		{
			UpdateProgressBar ();
		}

		void HandlenotSupported104 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported105 ()
		{
			UpdateProgressBar ();
		}

		/// <summary>
		/// Handlers 106 through 134 all forward to UpdateExportStatus.
		/// </summary>
		void HandlenotSupported106 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported107 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported108 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported109 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported110 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported111 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported112 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported113 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported114 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported115 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported116 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported117 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported118 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported119 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported120 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported121 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported122 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported123 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported124 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported125 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported126 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported127 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported128 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported129 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported130 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported131 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported132 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported133 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported134 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported135 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported136 ()
		{
			UpdateProgressBar ();
		}

		/// <summary>
		/// Handlers 137 to 139 duplicate the MainThreadCompleteProc, EnableStartBackupButton,
		/// EnableStartBackupButton run of 56 to 58. The next handler, 140, calls Connection1Alert,
		/// whereas 59 in the earlier run called Connection1Alert1.
		/// </summary>
		void HandlenotSupported137 ()
		{
			MainThreadCompleteProc ();
		}

		void HandlenotSupported138 ()
		{
			EnableStartBackupButton ();
		}

		void HandlenotSupported139 ()
		{
			EnableStartBackupButton ();
		}

		void HandlenotSupported140 ()
		{
			Connection1Alert ();
		}

		void HandlenotSupported141 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Among 141 to 149, only 143 departs from UpdateExportStatus, calling Connection1Alert
		/// instead.
		/// </summary>
		void HandlenotSupported142 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported143 ()
		{
			Connection1Alert ();
		}

		void HandlenotSupported144 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported145 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported146 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported147 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported148 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported149 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 150 to 152 are the third copy of the progress, intermediate, progress run, and
		/// 153 through 182 then all forward to UpdateExportStatus.
		/// </summary>
		void HandlenotSupported150 ()
		{
			UpdateProgressBar ();
		}

		void HandlenotSupported151 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported152 ()
		{
			UpdateProgressBar ();
		}

		void HandlenotSupported153 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported154 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported155 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported156 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported157 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported158 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported159 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported160 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported161 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported162 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported163 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported164 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported165 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported166 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported167 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported168 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported169 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported170 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported171 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported172 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported173 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported174 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported175 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported176 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported177 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported178 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported179 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported180 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported181 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported182 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handlers 183 and 184 call UpdateIntermediateProgressBar. Handler 185 calls
		/// EnableStartBackupButton on its own, without the MainThreadCompleteProc call that
		/// precedes the enable pairs at 56 and 137.
		/// </summary>
		void HandlenotSupported183 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported184 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported185 ()
		{
			EnableStartBackupButton ();
		}

		void HandlenotSupported186 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handler 187 is the only one that calls OnExportCompleteInCaseOfError; any exception
		/// raised there reaches this handler's caller unhandled.
		/// </summary>
		void HandlenotSupported187 ()
		{
			OnExportCompleteInCaseOfError ();
		}

		/// <summary>
		/// Handlers 188, 189 and 190 are three consecutive Connection1Alert1 handlers with
		/// identical bodies.
		/// </summary>
		void HandlenotSupported188 ()
		{
			Connection1Alert1 ();
		}

		void HandlenotSupported189 ()
		{
			Connection1Alert1 ();
		}

		void HandlenotSupported190 ()
		{
			Connection1Alert1 ();
		}

		/// <summary>
		/// Handler 191 disables the start button right after the three Connection1Alert1 handlers,
		/// mirroring how 60 follows 59.
		/// </summary>
		void HandlenotSupported191 ()
		{
			DisableStartBackupButton ();
		}

		void HandlenotSupported192 ()
		{
			ChangeColumnName (ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
		}

		/// <summary>
		/// Handlers 193 to 195 all pass ConstantsDll.THREETWO first and vary only the second
		/// argument (THREETHREE, FOURONE, ONEONEFOUR). The handler number therefore selects which
		/// second value ChangeColumnName receives, for example 194 sends FOURONE.
		/// </summary>
		void HandlenotSupported193 ()
		{
			ChangeColumnName (ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
		}

		void HandlenotSupported194 ()
		{
			ChangeColumnName (ConstantsDll.THREETWO, ConstantsDll.FOURONE);
		}

		void HandlenotSupported195 ()
		{
			ChangeColumnName (ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
		}

		/// <summary>
		/// Handlers 196 through 201 forward to UpdateExportStatus, and 202 to 204 are the last
		/// progress, intermediate, progress run.
		/// </summary>
		void HandlenotSupported196 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported197 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported198 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported199 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported200 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported201 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported202 ()
		{
			UpdateProgressBar ();
		}

		void HandlenotSupported203 ()
		{
			UpdateIntermediateProgressBar ();
		}

		void HandlenotSupported204 ()
		{
			UpdateProgressBar ();
		}

		/// <summary>
		/// From 205 to the end, every handler forwards to UpdateExportStatus.
		/// </summary>
		void HandlenotSupported205 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported206 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported207 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported208 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported209 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported210 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported211 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported212 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported213 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported214 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported215 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported216 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported217 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported218 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported219 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported220 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported221 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported222 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported223 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported224 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported225 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported226 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported227 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported228 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported229 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported230 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported231 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported232 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported233 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported234 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported235 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported236 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported237 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported238 ()
		{
			UpdateExportStatus ();
		}

		void HandlenotSupported239 ()
		{
			UpdateExportStatus ();
		}

		/// <summary>
		/// Handler 240 is the last one. Like the rest, it passes nothing to its target, so any data
		/// UpdateExportStatus uses must come from somewhere other than this call.
		/// </summary>
		void HandlenotSupported240 ()
		{
			UpdateExportStatus ();
		}
	}
}
