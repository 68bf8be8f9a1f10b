/*
 * Gathers small parameterless relays, each making exactly one UI call: refreshing export status,
 * the progress bars, the start button, a column header or the second tab. It also declares three
 * state holders and two Graph connection routines. Each routine copies an address into
 * ConstantsDll, builds AccessParameters from the tenant, client and secret values stored there,
 * creates a token provider and an Aspose GraphClient in shared static fields, and then probes the
 * connection by listing folders. The source routine fills tokenProvider and client, and the target
 * routine fills tokenProviderTar and clientTar. Both return 0 on success and 1 after logging any
 * failure.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Runtime;
using System.Threading.Tasks;

using Foundation;
using CoreGraphics;
using AppKit;

using Aspose.Email.Clients.Imap;
using Aspose.Email.Clients;
using Aspose.Email.Mime;
using Microsoft.Graph.Models;
using Microsoft.Graph.Users.Item.MailFolders;
using Microsoft.Graph.Users.Item.MailFolders.Item.ChildFolders;
using Microsoft.Graph.Contacts;
using Microsoft.Graph.Users.Item.ContactFolders;
using Microsoft.Graph.Users.Item.Calendars;
using Microsoft.Graph.Users.Item.Calendars.Item.CalendarView;
using Microsoft.Graph.Users.Item.MailFolders.Item.Messages;

using Microsoft.Graph.Users.Item.MailFolders.Item.Messages.Item.Attachments;
using Microsoft.Identity.Client;

using MailBee;

using Aspose.Email;
using Aspose.Email.Clients.Graph;
using Microsoft.Graph.Users.Item.Messages;
using Google.Apis.Gmail.v1;
using Microsoft.Graph.Users.Item.Calendars.Item.Events;

namespace MacMBoxExport
{
	public partial class ViewController : NSViewController
	{	
		private void atq()
		{
			UpdateExportStatus();
		}

		private void atr()
		{
			UpdateIntermediateProgressBar();

		}

		private void ats()
		{
			UpdateProgressBar();
		}

		private void atu()
		{
			MainThreadCompleteProc();
		}

		private void atv()
		{
			EnableStartBackupButton();
		}

		private void atw()
		{
			EnableStartBackupButton();
		}

		private void aub()
		{
			OnExportCompleteInCaseOfError();
		}


		private void auc()
		{
			Connection1Alert1();
		}

		private void aud()
		{
			DisableStartBackupButton();
		}

		/// <summary>
		/// Renames a column using a pair of ConstantsDll values; aue, auf, aug and auh differ only
		/// in the pair they pass.
		/// </summary>
		private void aue()
		{
			ChangeColumnName(ConstantsDll.TWOSIX, ConstantsDll.TWOSEVEN);
		}

		private void auf()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.THREETHREE);
		}

		private void aug()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.FOURONE);
		}

		private void auh()
		{
			ChangeColumnName(ConstantsDll.THREETWO, ConstantsDll.ONEONEFOUR);
		}

		private void aui()
		{
			UpdateExportStatus();
		}

		private void auj()
		{
			UpdateExportStatus();
		}

		private void auk()
		{
			UpdateExportStatus();
		}

		private void aul()
		{
			UpdateExportStatus();
		}

		private void aum()
		{
			UpdateExportStatus();
		}

		private void aun()
		{
			UpdateExportStatus();
		}


		private void auo()
		{
			UpdateProgressBar();
		}

		private void aup()
		{
			UpdateIntermediateProgressBar();
		}

		private void auq()
		{
			UpdateProgressBar();
		}

		private void aur()
		{
			UpdateExportStatus();
		}

		private void aus()
		{
			UpdateExportStatus();
		}

		private void aut()
		{
			UpdateExportStatus();
		}

		private void auu()
		{
			UpdateExportStatus();
		}

		private void auv()
		{
			UpdateExportStatus();
		}

		private void auw()
		{
			UpdateExportStatus();
		}

		private void aux()
		{
			UpdateExportStatus();
		}

		private void auy()
		{
			UpdateExportStatus();
		}

		private void auz()
		{
			UpdateExportStatus();
		}

		private void ava()
		{
			UpdateExportStatus();
		}

		private void avb()
		{
			UpdateExportStatus();
		}

		private void avc()
		{
			UpdateExportStatus();
		}

		private void avd()
		{
			UpdateExportStatus();
		}

		private void ave()
		{
			UpdateExportStatus();
		}

		private void avf()
		{
			UpdateExportStatus();
		}

		private void avg()
		{
			UpdateExportStatus();
		}

		private void avh()
		{
			UpdateExportStatus();
		}

		private void avi()
		{
			UpdateExportStatus();
		}

		private void avj()
		{
			UpdateExportStatus();
		}

		private void avk()
		{
			UpdateExportStatus();
		}

		private void avl()
		{
			UpdateExportStatus();
		}

		private void avm()
		{
			UpdateExportStatus();
		}

		private void avn()
		{
			UpdateExportStatus();
		}

		private void avo()
		{
			UpdateExportStatus();
		}

		private void avp()
		{
			UpdateExportStatus();
		}

		private void avq()
		{
			UpdateExportStatus();
		}

		private void avr()
		{
			UpdateExportStatus();
		}

		private void avs()
		{
			UpdateExportStatus();
		}

		private void avt()
		{
			UpdateExportStatus();
		}

		private void avu()
		{
			UpdateExportStatus();
		}

		private void avv()
		{
			UpdateExportStatus();
		}

		private void avw()
		{
			UpdateExportStatus();
		}

		private void avx()
		{
			UpdateExportStatus();
		}

		private void avy()
		{
			UpdateExportStatus();
		}

		private void avz()
		{
			UpdateExportStatus();
		}

		private void awa()
		{
			UpdateExportStatus();
		}

		private void awb()
		{
			UpdateIntermediateProgressBar();
		}

		private void awc()
		{
			UpdateProgressBar();
		}

		private void awd()
		{
			MainThreadCompleteProc();
		}

		private void awe()
		{
			EnableStartBackupButton();
		}

		private void awf()
		{
			EnableStartBackupButton();
		}

		/// <summary>
		/// Uses the one-argument overload with literal header text instead of a ConstantsDll pair.
		/// </summary>
		private void awo()
		{
			ChangeColumnName("Email Users");
		}

		private void awp()
		{
			RefreshTab2();
		}

		private void awq()
		{
			RefreshTab2();
		}

		private void awr()
		{
			RefreshTab2();
		}

		/// <summary>
		/// Plain mutable holder with public fields and no logic: the counters start at 0, the
		/// strings at null and OpenFailed at false until a caller sets them.
		/// </summary>
		private sealed class AdminUserLogStats
		{
			public string Email;
			public string Destination;
			public int Folders;
			public int SkippedFolders;
			public int TotalMessages;
			public int Converted;
			public int Failed;
			public bool OpenFailed;
			public int Extra;
		}

		/// <summary>
		/// Starts with zero failed folders, Aborted false, and FirstReason and Folder null; nothing
		/// in this class changes them.
		/// </summary>
		private sealed class MailboxCsvState
		{
			public int FailedFolders;
			public bool Aborted;
			public string FirstReason;
			public string Folder;
		}

		/// <summary>State for one password field with a show/hide (eye) toggle.</summary>
		private sealed class PasswordReveal
		{
			public NSTextField Secure;                // native secure field
			public NSTextField Plain;                 // plain field (shown while revealed)
			public NSButton Toggle;                   // eye button
			public bool Revealed;
			/// <summary>
			/// Created empty with each instance, so callers can add observer registrations without
			/// a null check.
			/// </summary>
			public List<IDisposable> Observers = new List<IDisposable>();
		}


		/// <summary>
		/// Runs on a thread-pool thread via Task.Run, so the blocking ListFolders probe stays off
		/// the caller's thread; the task yields 0 once the probe returns and 1 if setup or the
		/// probe throws.
		/// </summary>
		private Task<int> WebApiCallAwaitAPI1ConnectOA1_Graph()
		{
			return Task.Run<int>(async delegate
			{
				try
				{
					try
					{
						try
						{
							// A failure reading Tab1SourceEmail is swallowed, leaving
							// ConstantsDll.EML at its previous value, so the connection attempt
							// goes ahead either way.
							ConstantsDll.EML = Tab1SourceEmail;
						}
						catch
						{
						}
						AccessParameters accessParameters = new AccessParameters()
						{
							TenantId = ConstantsDll.DT,
							ClientId = ConstantsDll.DC,
							ClientSecret = ConstantsDll.TC,
							UserId = ""
						};
						// Reset before the new client is built; this method never sets it to any
						// other value.
						ConstantsDll.iAsyncThreadRet = 0;
						// The provider and client go into shared static fields, replacing any
						// source pair stored there before.
						ConstantsDll.tokenProvider = new GraphTokenProvider(accessParameters);
						ConstantsDll.client = Aspose.Email.Clients.Graph.GraphClient.GetClient(
							ConstantsDll.tokenProvider, accessParameters.TenantId);

						try
						{
							ConstantsDll.client.Resource = Aspose.Email.Clients.Graph.ResourceType.Users;
							ConstantsDll.client.ResourceId = "";
							// Listing folders is the connection test: an authentication or request
							// failure surfaces here as an exception, which the handler below turns
							// into a result of 1.
							ConstantsDll.client.ListFolders();
						}
						catch
						{
							throw;
						}
					}
					catch (Exception ex)
					{
						// The exception object itself is the format argument, so whatever the
						// format places there is its ToString text, which includes the stack
						// trace.
						string strExceptionMessage2 = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strExceptionMessage2 + " in VC.T1EL1.01");
						// Because this handler catches every Exception, a failed connection
						// completes the task with 1 instead of faulting it.
						return 1;
					}
					return 0;
				}
				catch (Exception exc)
				{
					throw;
				}
			});
		}

		/// <summary>
		/// Mirrors the source routine for the target side: it reads EWSEmail into
		/// ConstantsDll.EMLTAR and stores GraphTokenProviderTar and clientTar, so the source and
		/// target connections are held in separate fields at the same time.
		/// </summary>
		private Task<int> WebApiCallAwaitAPI1ConnectOA2_Graph()
		{
			return Task.Run<int>(async delegate
			{
				try
				{
					try
					{
						try
						{
							ConstantsDll.EMLTAR = EWSEmail;
						}
						catch
						{
						}
						AccessParameters accessParameters = new AccessParameters()
						{
							TenantId = ConstantsDll.DT,
							ClientId = ConstantsDll.DC,
							ClientSecret = ConstantsDll.TC,
							UserId = ""
						};
						ConstantsDll.iAsyncThreadRet = 0;
						// Only the target fields are replaced here; the source tokenProvider and
						// client set by the other routine stay as they were.
						ConstantsDll.tokenProviderTar = new GraphTokenProviderTar(accessParameters);
						ConstantsDll.clientTar = Aspose.Email.Clients.Graph.GraphClient.GetClient(
							ConstantsDll.tokenProviderTar, accessParameters.TenantId);

						try
						{
							ConstantsDll.clientTar.Resource = Aspose.Email.Clients.Graph.ResourceType.Users;
							ConstantsDll.clientTar.ResourceId = "";
							// The same folder-listing probe as the source side, run against the
							// target client.
							ConstantsDll.clientTar.ListFolders();
						}
						catch
						{
							throw;
						}
					}
					catch (Exception ex)
					{
						string strExceptionMessage2 = string.Format(ConstantsDll.TWELVE, ex);
						LogDll.WriteErrorLog(" " + strExceptionMessage2 + " in VC.T1EL1.01");
						// The target side signals failure with the same 1 result as the source
						// side.
						return 1;
					}
					return 0;
				}
				catch (Exception exc)
				{
					throw;
				}
			});
		}
	}
}
