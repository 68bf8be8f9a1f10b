/*
 * Gives the view controller a long run of parameterless private methods, each of which makes
 * exactly one call and holds no logic of its own. Most forward to UpdateExportStatus. The rest go
 * to the progress-bar updaters, the start-button enable and disable methods, the tab-two failure
 * and progress-bar methods, the completion handlers, the connection alerts, or ChangeColumnName
 * with fixed constant pairs. The methods under the Office365 marker return a Task instead: for the
 * folder ID at position iForIndex in Constants.inputListFinFID, they fetch contacts, events or
 * mail through Constants.class1Obj.
 */
using System.Threading.Tasks;
using Foundation;
using AppKit;
using Google.Apis.Gmail.v1;
using Microsoft.Graph.Models;
using Microsoft.Identity.Client;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{
		#region Real Method Calls
		/// <summary>
		/// Like most methods here, this one relays to UpdateExportStatus. Because it takes no
		/// arguments and returns void, it fits the Action delegate shape, so it can be passed by
		/// name wherever an Action is expected. The bodies are identical but the methods are
		/// separate, so editing one affects only the call sites that name it.
		/// </summary>
		private void rm()
		{
			UpdateExportStatus();
		}

		private void rn()
		{
			UpdateExportStatus();
		}

		private void ro()
		{
			UpdateExportStatus();
		}

		private void rp()
		{
			UpdateExportStatus();
		}

		private void rq()
		{
			UpdateExportStatus();
		}

		private void rr()
		{
			UpdateExportStatus();
		}
		private void rs()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// rt, ru and rv target, in that declaration order, the tab-two failure text, the tab-two
		/// progress-bar stop and the start-button enable. vt, vu and vv further down repeat the
		/// same three targets, so any change to this failure handling has to be made in both sets.
		/// </summary>
		private void rt()
		{
			ChangeTab2StatusTextFailure();
		}

		private void ru()
		{
			StopTab2ProgressBar();
		}

		private void rv()
		{
			EnableStartBackupButton();
		}

		private void rw()
		{
			UpdateExportStatus();
		}

		private void rx()
		{
			UpdateExportStatus();
		}

		private void ry()
		{
			UpdateExportStatus();
		}

		private void rz()
		{
			UpdateExportStatus();
		}

		private void sa()
		{
			UpdateExportStatus();
		}

		private void sb()
		{
			UpdateExportStatus();
		}

		private void sc()
		{
			UpdateExportStatus();
		}

		private void sd()
		{
			UpdateExportStatus();
		}

		private void se()
		{
			UpdateExportStatus();
		}

		private void sf()
		{
			UpdateExportStatus();
		}

		private void sg()
		{
			UpdateExportStatus();
		}

		private void sh()
		{
			UpdateExportStatus();
		}

		private void si()
		{
			UpdateExportStatus();
		}

		private void sj()
		{
			UpdateExportStatus();
		}

		private void sk()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// sl and sm both relay to UpdateIntermediateProgressBar. They are kept as separate names
		/// even though their bodies match.
		/// </summary>
		private void sl()
		{
			UpdateIntermediateProgressBar();
		}

		private void sm()
		{
			UpdateIntermediateProgressBar();
		}

		private void sn()
		{
			UpdateExportStatus();
		}

		private void so()
		{
			UpdateExportStatus();
		}

		private void sp()
		{
			UpdateExportStatus();
		}

		private void sq()
		{
			UpdateExportStatus();
		}

		private void sr()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// ss, st and su form a full, intermediate, full pattern of progress-bar relays. The same
		/// pattern appears again at uv–ux, wo–wq and zg–zi. A shortened pair of intermediate then
		/// full appears at ub–uc and xw–xx.
		/// </summary>
		private void ss()
		{
			UpdateProgressBar();
		}

		private void st()
		{
			UpdateIntermediateProgressBar();
		}

		private void su()
		{
			UpdateProgressBar();
		}

		private void sv()
		{
			UpdateExportStatus();
		}

		private void sw()
		{
			UpdateExportStatus();
		}

		private void sx()
		{
			UpdateExportStatus();
		}

		private void sy()
		{
			UpdateExportStatus();
		}

		private void sz()
		{
			UpdateExportStatus();
		}

		private void ta()
		{
			UpdateExportStatus();
		}

		private void tb()
		{
			UpdateExportStatus();
		}

		private void tc()
		{
			UpdateExportStatus();
		}

		private void td()
		{
			UpdateExportStatus();
		}

		private void te()
		{
			UpdateExportStatus();
		}

		private void tf()
		{
			UpdateExportStatus();
		}

		private void tg()
		{
			UpdateExportStatus();
		}

		private void th()
		{
			UpdateExportStatus();
		}

		private void ti()
		{
			UpdateExportStatus();
		}

		private void tj()
		{
			UpdateExportStatus();
		}
		private void tk()
		{
			UpdateExportStatus();
		}

		private void tl()
		{
			UpdateExportStatus();
		}

		private void tm()
		{
			UpdateExportStatus();
		}

		private void tn()
		{
			UpdateExportStatus();
		}

		private void to()
		{
			UpdateExportStatus();
		}
		private void tp()
		{
			UpdateExportStatus();
		}

		private void tq()
		{
			UpdateExportStatus();
		}

		private void tr()
		{
			UpdateExportStatus();
		}

		private void ts()
		{
			UpdateExportStatus();
		}

		private void tt()
		{
			UpdateExportStatus();
		}
		private void tu()
		{
			UpdateExportStatus();
		}

		private void tw()
		{
			UpdateExportStatus();
		}

		private void tx()
		{
			UpdateExportStatus();
		}
		
		private void ty()
		{
			UpdateExportStatus();
		}

		private void tz()
		{
			UpdateExportStatus();
		}

		private void ua()
		{
			UpdateExportStatus();
		}

		private void ub()
		{
			UpdateIntermediateProgressBar();
		}

		private void uc()
		{
			UpdateProgressBar();
		}

		/// <summary>
		/// ud and xy are the only two relays to MainThreadCompleteProc.
		/// </summary>
		private void ud()
		{
			MainThreadCompleteProc();
		}

		/// <summary>
		/// ue and uf both enable the start button, while ug right after disables it. The same
		/// enable, enable, disable group recurs at xz, ya and yc, with yb's error-completion relay
		/// in between.
		/// </summary>
		private void ue()
		{
			EnableStartBackupButton();
		}

		private void uf()
		{
			EnableStartBackupButton();
		}

		private void ug()
		{
			DisableStartBackupButton();
		}

		/// <summary>
		/// uh–uk pass fixed constant pairs to ChangeColumnName. The first argument is TWOSIX once
		/// and THREETWO three times, each time with a different second constant. yd–yg repeat the
		/// same four pairs in the same order, so a change to a pair needs to be made in both
		/// places.
		/// </summary>
		private void uh()
		{
			ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
		}

		private void ui()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
		}

		private void uj()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
		}

		private void uk()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
		}

		private void ul()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// um calls Connection1Alert1, whereas uo calls Connection1Alert. These are two different
		/// targets despite the near-identical names, so the relays are not interchangeable.
		/// </summary>
		private void um()
		{
			Connection1Alert1();
		}

		private void un()
		{
			UpdateExportStatus();
		}

		private void uo()
		{
			Connection1Alert();
		}
		
		private void up()
		{
			UpdateExportStatus();
		}

		private void uq()
		{
			UpdateExportStatus();
		}

		private void ur()
		{
			UpdateExportStatus();
		}

		private void us()
		{
			UpdateExportStatus();
		}

		private void ut()
		{
			UpdateExportStatus();
		}

		private void uu()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// uv–ux repeat the full, intermediate, full progress-bar pattern of ss–su.
		/// </summary>
		private void uv()
		{
			UpdateProgressBar();
		}

		private void uw()
		{
			UpdateIntermediateProgressBar();
		}

		private void ux()
		{
			UpdateProgressBar();
		}

		private void uy()
		{
			UpdateExportStatus();
		}

		private void uz()
		{
			UpdateExportStatus();
		}

		private void va()
		{
			UpdateExportStatus();
		}

		private void vb()
		{
			UpdateExportStatus();
		}

		private void vc()
		{
			UpdateExportStatus();
		}

		private void vd()
		{
			UpdateExportStatus();
		}

		private void ve()
		{
			UpdateExportStatus();
		}

		private void vf()
		{
			UpdateExportStatus();
		}

		private void vg()
		{
			UpdateExportStatus();
		}

		private void vh()
		{
			UpdateExportStatus();
		}

		private void vi()
		{
			UpdateExportStatus();
		}
		private void vj()
		{
			UpdateExportStatus();
		}

		private void vk()
		{
			UpdateExportStatus();
		}
		private void vl()
		{
			UpdateExportStatus();
		}

		private void vm()
		{
			UpdateExportStatus();
		}

		private void vn()
		{
			UpdateExportStatus();
		}
		private void vo()
		{
			UpdateExportStatus();
		}

		private void vp()
		{
			UpdateExportStatus();
		}

		private void vq()
		{
			UpdateExportStatus();
		}
		private void vr()
		{
			UpdateExportStatus();
		}
		private void vs()
		{
			UpdateExportStatus();
		}
		/// <summary>
		/// vt–vv duplicate rt–rv exactly.
		/// </summary>
		private void vt()
		{
			ChangeTab2StatusTextFailure();
		}

		private void vu()
		{
			StopTab2ProgressBar();
		}

		private void vv()
		{
			EnableStartBackupButton();
		}
		private void vw()
		{
			UpdateExportStatus();
		}

		private void vx()
		{
			UpdateExportStatus();
		}

		private void vy()
		{
			UpdateExportStatus();
		}

		private void vz()
		{
			UpdateExportStatus();
		}

		private void wa()
		{
			UpdateExportStatus();
		}

		private void wb()
		{
			UpdateExportStatus();
		}

		private void wc()
		{
			UpdateExportStatus();
		}

		private void wd()
		{
			UpdateExportStatus();
		}

		private void we()
		{
			UpdateExportStatus();
		}

		private void wf()
		{
			UpdateExportStatus();
		}

		private void wg()
		{
			UpdateExportStatus();
		}
		/// <summary>
		/// wh and wi match sl and sm, both relaying to UpdateIntermediateProgressBar.
		/// </summary>
		private void wh()
		{
			UpdateIntermediateProgressBar();
		}

		private void wi()
		{
			UpdateIntermediateProgressBar();
		}

		private void wj()
		{
			UpdateExportStatus();
		}

		private void wk()
		{
			UpdateExportStatus();
		}
		private void wl()
		{
			UpdateExportStatus();
		}

		private void wm()
		{
			UpdateExportStatus();
		}

		private void wn()
		{
			UpdateExportStatus();
		}
		private void wo()
		{
			UpdateProgressBar();
		}
		private void wp()
		{
			UpdateIntermediateProgressBar();
		}
		private void wq()
		{
			UpdateProgressBar();
		}
		private void wr()
		{
			UpdateExportStatus();
		}
		private void ws()
		{
			UpdateExportStatus();
		}
		private void wt()
		{
			UpdateExportStatus();
		}
		private void wu()
		{
			UpdateExportStatus();
		}
		private void wv()
		{
			UpdateExportStatus();
		}
		private void ww()
		{
			UpdateExportStatus();
		}
		private void wx()
		{
			UpdateExportStatus();
		}
		private void wy()
		{
			UpdateExportStatus();
		}
		private void wz()
		{
			UpdateExportStatus();
		}
		private void xa()
		{
			UpdateExportStatus();
		}
		private void xb()
		{
			UpdateExportStatus();
		}
		private void xc()
		{
			UpdateExportStatus();
		}
		private void xd()
		{
			UpdateExportStatus();
		}
		private void xe()
		{
			UpdateExportStatus();
		}
		private void xf()
		{
			UpdateExportStatus();
		}
		private void xg()
		{
			UpdateExportStatus();
		}
		private void xh()
		{
			UpdateExportStatus();
		}
		private void xi()
		{
			UpdateExportStatus();
		}
		private void xj()
		{
			UpdateExportStatus();
		}
		private void xk()
		{
			UpdateExportStatus();
		}
		private void xl()
		{
			UpdateExportStatus();
		}
		private void xm()
		{
			UpdateExportStatus();
		}
		private void xn()
		{
			UpdateExportStatus();
		}
		private void xo()
		{
			UpdateExportStatus();
		}
		private void xp()
		{
			UpdateExportStatus();
		}
		private void xq()
		{
			UpdateExportStatus();
		}
		private void xr()
		{
			UpdateExportStatus();
		}
		private void xs()
		{
			UpdateExportStatus();
		}
		private void xt()
		{
			UpdateExportStatus();
		}
		private void xu()
		{
			UpdateExportStatus();
		}
		private void xv()
		{
			UpdateExportStatus();
		}

		private void xw()
		{
			UpdateIntermediateProgressBar();
		}

		private void xx()
		{
			UpdateProgressBar();
		}

		private void xy()
		{
			MainThreadCompleteProc();
		}

		private void xz()
		{
			EnableStartBackupButton();
		}

		private void ya()
		{
			EnableStartBackupButton();
		}

		/// <summary>
		/// yb is the only relay to OnExportCompleteInCaseOfError. It sits among the start-button
		/// relays, in place of the second enable found in the ue–ug group.
		/// </summary>
		private void yb()
		{
			OnExportCompleteInCaseOfError();
		}

		private void yc()
		{
			DisableStartBackupButton();
		}

		private void yd()
		{
			ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
		}

		private void ye()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
		}

		private void yf()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
		}

		private void yg()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
		}

		private void yh()
		{
			UpdateExportStatus();
		}

		//-----------------Office365---------------------//

		private Task<ContactCollectionResponse> yi()
		{
			// The Task from GetContactsFromFolders is returned without being awaited, so whoever
			// awaits it observes completion and any fault stored in it. iForIndex is read when
			// this method runs, not when a delegate to it is created, so the folder chosen is
			// whichever one the index points at during the call. An out-of-bounds index throws
			// right here, before any Task exists.
			return Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private Task<ContactCollectionResponse> yj()
		{
			// yj, yk and yl are identical to yi. Each calls GetContactsFromFolders with the folder
			// at the current iForIndex.
			return Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private Task<ContactCollectionResponse> yk()
		{
			return Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private Task<ContactCollectionResponse> yl()
		{
			return Constants.class1Obj.GetContactsFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		/// <summary>
		/// ym–yq are five consecutive UpdateExportStatus relays, placed between the contact
		/// fetchers and the event fetchers.
		/// </summary>
		private void ym()
		{
			UpdateExportStatus();
		}

		private void yn()
		{
			UpdateExportStatus();
		}

		private void yo()
		{
			UpdateExportStatus();
		}

		private void yp()
		{
			UpdateExportStatus();
		}
		
		private void yq()
		{
			UpdateExportStatus();
		}

		private Task<EventCollectionResponse> yr()
		{
			// yr and ys do the same as the contact fetchers, but call GetCalendarsFromFolders and
			// return a Task of EventCollectionResponse. The folder is still chosen by the current
			// value of iForIndex.
			return Constants.class1Obj.GetCalendarsFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private Task<EventCollectionResponse> ys()
		{
			return Constants.class1Obj.GetCalendarsFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private void yt()
		{
			UpdateExportStatus();
		}

		private void yu()
		{
			UpdateExportStatus();
		}

		private void yv()
		{
			UpdateExportStatus();
		}

		private void yw()
		{
			UpdateExportStatus();
		}

		private void yx()
		{
			UpdateExportStatus();
		}

		private Task<MessageCollectionResponse> yy()
		{
			// yy and yz fetch mail through GetMailFromFolders for the folder at iForIndex. Like
			// the other fetchers, they return the Task un-awaited, so callers must await it to get
			// the MessageCollectionResponse or see a failure.
			return Constants.class1Obj.GetMailFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private Task<MessageCollectionResponse> yz()
		{
			return Constants.class1Obj.GetMailFromFolders(Constants.inputListFinFID[iForIndex]);
		}

		private void za()
		{
			UpdateExportStatus();
		}

		private void zb()
		{
			UpdateExportStatus();
		}

		private void zc()
		{
			UpdateExportStatus();
		}

		private void zd()
		{
			UpdateExportStatus();
		}
		private void ze()
		{
			UpdateExportStatus();
		}

		private void zf()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// zg–zi repeat the full, intermediate, full progress-bar pattern a fourth time, after the
		/// Office365 fetchers.
		/// </summary>
		private void zg()
		{
			UpdateProgressBar();
		}

		private void zh()
		{
			UpdateIntermediateProgressBar();
		}

		private void zi()
		{
			UpdateProgressBar();
		}

		private void zj()
		{
			UpdateExportStatus();
		}

		private void zk()
		{
			UpdateExportStatus();
		}
		private void zl()
		{
			UpdateExportStatus();
		}

		private void zm()
		{
			UpdateExportStatus();
		}

		private void zn()
		{
			UpdateExportStatus();
		}

		private void zo()
		{
			UpdateExportStatus();
		}

		private void zp()
		{
			UpdateExportStatus();
		}

		private void zq()
		{
			UpdateExportStatus();
		}

		private void zr()
		{
			UpdateExportStatus();
		}

		private void zs()
		{
			UpdateExportStatus();
		}

		private void zt()
		{
			UpdateExportStatus();
		}
		private void zu()
		{
			UpdateExportStatus();
		}

		private void zv()
		{
			UpdateExportStatus();
		}

		private void zw()
		{
			UpdateExportStatus();
		}

		private void zx()
		{
			UpdateExportStatus();
		}

		private void zy()
		{
			UpdateExportStatus();
		}

		private void zz()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// From zj through aah, every method relays to UpdateExportStatus and nothing else. Each of
		/// them can be replaced by any other UpdateExportStatus relay without changing behaviour,
		/// apart from the name the call site uses.
		/// </summary>
		private void aaa()
		{
			UpdateExportStatus();
		}

		private void aab()
		{
			UpdateExportStatus();
		}

		private void aac()
		{
			UpdateExportStatus();
		}
		private void aad()
		{
			UpdateExportStatus();
		}

		private void aae()
		{
			UpdateExportStatus();
		}

		private void aaf()
		{
			UpdateExportStatus();
		}

		private void aag()
		{
			UpdateExportStatus();
		}

		/// <summary>
		/// aah is the last relay in the region and, like its neighbours, only calls
		/// UpdateExportStatus.
		/// </summary>
		private void aah()
		{
			UpdateExportStatus();
		}
		#endregion
	}
}
