/*
 * Writes a plain-text conversion report, an error log and an encrypted progress file, all through
 * static members. WriteLog splits each message into lines and passes every line through
 * FolderTableTakeLine. That method gathers "Folder: " blocks into rows and prints them as one
 * aligned table once an unrelated line arrives or a flush is called. Message-save failures are
 * either queued between BeginMessageFailureBatch and FlushMessageFailureBatch or written at once.
 * The info-file methods keep a header line followed by encrypted "key^^count" entries, and they
 * rewrite it through a temporary file. Three lock objects guard the saving log, the error file and
 * the failure queue.
 */
using System;
using System.IO;

using System.Collections.Generic;
using System.Text;
using System.Security;
using System.Linq;
namespace MacMBoxExport
{
	public class LogDll
	{
		/// <summary>
		/// Serializes every write to the saving log, and with it the folder-table state and the
		/// blank-line flag that those writes share.
		/// </summary>
		private static readonly object _logGate = new object();
		/// <summary>
		/// Serializes appends to the error file made through WriteErrorLog.
		/// </summary>
		private static readonly object _errGate = new object();
		/// <summary>
		/// Guards _messageFailures, which other threads can change between batch calls.
		/// </summary>
		private static readonly object _failureGate = new object();
		/// <summary>
		/// Null means no batch is open, so failures are written at once. A list means they are
		/// queued until FlushMessageFailureBatch.
		/// </summary>
		private static List<string> _messageFailures;
		/// <summary>
		/// Set by BeginConversionReport. WriteTimingAndStatus measures elapsed time from it.
		/// </summary>
		private static DateTime _conversionStarted;
		/// <summary>
		/// Remembers whether the last saving-log line was empty, so WriteSavingLine never writes
		/// two blank lines in a row, even across separate calls.
		/// </summary>
		private static bool _lastSavingLogLineWasBlank;
		/// <summary>
		/// Equals the literal 70 that ReportRule uses. LabelWidth equals the 32 used in
		/// ReportField.
		/// </summary>
		private const int ReportWidth = 70;
		private const int LabelWidth = 32;
		/// <summary>
		/// Folder rows collected from WriteLog input that have not yet been printed as a table.
		/// </summary>
		private static readonly List<FolderRow> _folderRows = new List<FolderRow>();
		/// <summary>
		/// Column names in first-seen order, matched case-insensitively, taken from the key lines
		/// of all pending folder rows.
		/// </summary>
		private static readonly List<string> _folderColumns = new List<string>();
		/// <summary>
		/// The row that is still taking key lines. It is null once a blank line or separator closes
		/// it.
		/// </summary>
		private static FolderRow _folderRowOpen;
		private const string FolderPrefix = "Folder: ";
		/// <summary>
		/// Preferred order for known columns. Any column seen but not listed here follows in
		/// first-seen order.
		/// </summary>
		private static readonly string[] FolderColumnOrder = new string[]
		{
			"Skipped",
			"No date",
			"Dup (file or .eml)",
			"Message failure log",
			"Dup (MD5)",
			"Dup (seen)",
			"MD5 error",
			"Status"
		};
		/// <summary>
		/// Keys that always go to a row's notes, even when their value is short enough to be a
		/// column.
		/// </summary>
		private static readonly string[] FolderNoteKeys = new string[]
		{
			"Folder",
			"Export metadata",
			"Message failure log"
		};
		/// <summary>
		/// Optional hook called with each message passed to WriteErrorLog, before the file write.
		/// Exceptions it throws are swallowed.
		/// </summary>
		public static Action<string> ErrorLogged;
		/// <summary>
		/// Always 70 characters, whatever character is passed.
		/// </summary>
		public static string ReportRule(char character = '=')
		{
			return new string(character, 70);
		}
		/// <summary>
		/// Pads the label to 32 characters so values line up. "Product" becomes "Product" plus 25
		/// spaces, then ": " and the value. A null label or value becomes empty.
		/// </summary>
		public static string ReportField(string label, object value)
		{
			string text = label;
			if (label == null)
			{
				text = string.Empty;
			}
			return text.PadRight(32) + ": " + ((value == null) ? string.Empty : value.ToString());
		}
		/// <summary>
		/// Writes a blank line, the title, and an underline as long as the title. "Timing" gets six
		/// dashes, and an empty title still gets one dash.
		/// </summary>
		public static void WriteSection(string title, char underline = '-')
		{
			bool flag = LogDll.WriteLog("");
			string text = title;
			if (title == null)
			{
				text = string.Empty;
			}
			bool flag2 = LogDll.WriteLog(text);
			bool flag3 = LogDll.WriteLog(new string(underline, Math.Max(1, (title ?? string.Empty).Length)));
		}
		/// <summary>
		/// Must run before WriteTimingAndStatus, because it sets the start time that method
		/// subtracts. Without startedAt the current time is used.
		/// </summary>
		public static void BeginConversionReport(string product, string operatingSystem, string hardware, string savingType, string destination, DateTime? startedAt = null)
		{
			_conversionStarted = ((startedAt == null) ? DateTime.Now : startedAt.Value);
			string savingLogPath = GetSavingLogPath();
			lock (_logGate)
			{
				string directoryName = Path.GetDirectoryName(savingLogPath);
				if (!string.IsNullOrEmpty(directoryName))
				{
					if (!Directory.Exists(directoryName))
					{
						Directory.CreateDirectory(directoryName);
					}
				}
			}
			bool flag = LogDll.WriteLog("");
			bool flag2 = LogDll.WriteLog(LogDll.ReportRule('='));
			bool flag3 = LogDll.WriteLog("CONVERSION LOG    " + _conversionStarted.ToString("yyyy-MM-dd HH:mm:ss"));
			bool flag4 = LogDll.WriteLog(LogDll.ReportRule('='));
			bool flag5 = LogDll.WriteLog("");
			bool flag6 = LogDll.WriteLog(LogDll.ReportField("Product", product));
			LogDll.WriteSection("Run", '-');
			bool flag7 = LogDll.WriteLog(LogDll.ReportField("Operating system", operatingSystem));
			LogDll.WriteLog(LogDll.ReportField("Hardware", hardware));
			bool flag8 = LogDll.WriteLog(LogDll.ReportField("Saving type", savingType));
			bool flag9 = LogDll.WriteLog(LogDll.ReportField("Destination", destination));
		}
		public static void WriteReportField(string label, object value)
		{
			bool flag = LogDll.WriteLog(LogDll.ReportField(label, value));
		}
		/// <summary>
		/// The blank line before the rule is skipped if the previous log line was already blank.
		/// </summary>
		public static void WriteReportDivider()
		{
			bool flag = LogDll.WriteLog("");
			bool flag2 = LogDll.WriteLog(LogDll.ReportRule('-'));
		}
		/// <summary>
		/// Elapsed time is measured from the time stored by BeginConversionReport. aborted only
		/// chooses between the two status lines.
		/// </summary>
		public static void WriteTimingAndStatus(bool aborted)
		{
			DateTime now = DateTime.Now;
			string text = LogDll.FormatElapsed(now - _conversionStarted);
			LogDll.WriteSection("Timing", '-');
			LogDll.WriteReportField("Started", _conversionStarted.ToString("yyyy-MM-dd HH:mm:ss"));
			LogDll.WriteReportField("Finished", now.ToString("yyyy-MM-dd HH:mm:ss"));
			LogDll.WriteReportField("Elapsed", text);
			LogDll.WriteSection("Status", '-');
			bool flag = LogDll.WriteLog(aborted ? "ABORTED - Selected mailboxes processed." : "SUCCESS - Conversion ended normally.");
		}
		/// <summary>
		/// Negative spans are clamped to zero. A day or more gets a prefix, so 1 day 2 h 3 min 4 s
		/// gives "1 day - 02:03:04" and 2.5 days gives "2 days - 12:00:00". The hh part holds only
		/// the hours within the day.
		/// </summary>
		public static string FormatElapsed(TimeSpan elapsed)
		{
			if (elapsed < TimeSpan.Zero)
			{
				elapsed = TimeSpan.Zero;
			}
			if (elapsed.TotalDays >= 1.0)
			{
				return ((int)elapsed.TotalDays).ToString() + " day" + (((int)elapsed.TotalDays == 1) ? " - " : "s - ") + elapsed.ToString("hh\\:mm\\:ss");
			}
			return elapsed.ToString("hh\\:mm\\:ss");
		}
		public static DateTime ConversionStartedAt
		{
			get
			{
				return _conversionStarted;
			}
		}
		/// <summary>
		/// The saving log sits on the user's desktop under the two product folders, as
		/// SavingLog.txt.
		/// </summary>
		private static string GetSavingLogPath()
		{
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.Desktop);
			return string.Concat(new string[]
			{
				folderPath,
				"/",
				ConstantsDll.PRODUCTROOTDIR,
				"/",
				ConstantsDll.PRODUCTNAMEDIR,
				"/SavingLog.txt"
			});
		}
		/// <summary>
		/// Opens the file for appending and lets other handles read and write it at the same time.
		/// </summary>
		private static FileStream OpenForAppend(string path)
		{
			FileStream result;
			try
			{
				result = new FileStream(path, FileMode.Append, FileAccess.Write, FileShare.ReadWrite);
			}
			catch (UnauthorizedAccessException)
			{
				// Access denied on a file that does not exist cannot be solved by renaming, so the
				// exception is passed on.
				if (!File.Exists(path))
				{
					throw;
				}
				string directoryName = Path.GetDirectoryName(path);
				string fileNameWithoutExtension = Path.GetFileNameWithoutExtension(path);
				string extension = Path.GetExtension(path);
				string text = Path.Combine(directoryName, string.Concat(new string[]
				{
					fileNameWithoutExtension,
					" - ",
					DateTime.Now.ToString("yyyy-MM-dd--HH:mm:ss"),
					extension
				}));
				// The first rename target is name plus timestamp. If that already exists, "--1",
				// "--2" and so on are added until a free name is found.
				int num = 1;
				while (File.Exists(text))
				{
					string path2 = directoryName;
					string[] array = new string[5];
					array[0] = fileNameWithoutExtension;
					array[1] = " - ";
					array[2] = DateTime.Now.ToString("yyyy-MM-dd--HH:mm:ss");
					array[3] = "--";
					int num2 = num;
					num = num2 + 1;
					array[4] = num2.ToString() + extension;
					text = Path.Combine(path2, string.Concat(array));
				}
				// The existing file is moved aside and a new empty file is created at the original
				// path, so later writes go to a fresh log.
				File.Move(path, text);
				result = new FileStream(path, FileMode.Create, FileAccess.ReadWrite, FileShare.ReadWrite);
			}
			return result;
		}
		/// <summary>
		/// Appends one line under the given lock and creates the folder if it is missing. Any
		/// failure makes it return false instead of throwing.
		/// </summary>
		private static bool Append(string path, string line, object gate)
		{
			bool result;
			try
			{
				object obj = gate;
				lock (obj)
				{
					string directoryName = Path.GetDirectoryName(path);
					if (!string.IsNullOrEmpty(directoryName))
					{
						if (!Directory.Exists(directoryName))
						{
							DirectoryInfo directoryInfo = Directory.CreateDirectory(directoryName);
						}
					}
					using (FileStream fileStream = LogDll.OpenForAppend(path))
					{
						using (StreamWriter streamWriter = new StreamWriter(fileStream))
						{
							streamWriter.WriteLine(line);
						}
					}
				}
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Flushes any pending folder table first, so that table comes out before this one in the
		/// file.
		/// </summary>
		public static void WriteTable(string[] header, List<string[]> rows, string[] footer = null)
		{
			lock (_logGate)
			{
				using (StreamWriter streamWriter = LogDll.OpenSavingLog())
				{
					LogDll.FolderTableFlush(streamWriter);
					LogDll.WriteTableLines(streamWriter, header, rows, footer);
				}
			}
		}
		/// <summary>
		/// Column count comes from the header only. Missing cells in shorter rows count as empty,
		/// and extra cells are ignored.
		/// </summary>
		private static void WriteTableLines(StreamWriter sw, string[] header, List<string[]> rows, string[] footer)
		{
			int columns = header.Length;
			List<string[]> list = new List<string[]>(rows);
			list.Add(header);
			if (footer != null)
			{
				list.Add(footer);
			}
			int[] width = new int[columns];
			bool[] numeric = new bool[columns];
			// The first two columns always stay left-aligned. The other columns start as
			// right-aligned numbers.
			for (int i = 1; i < columns; i++)
			{
				numeric[i] = (i > 1);
			}
			foreach (string[] array in list)
			{
				for (int j = 0; j < columns; j++)
				{
					string text;
					if (j >= array.Length)
					{
						text = string.Empty;
					}
					else
					{
						text = (array[j] ?? string.Empty);
					}
					string text2 = text;
					width[j] = Math.Max(width[j], text2.Length);
				}
			}
			// Only body rows decide alignment. A column stays numeric unless some cell other than
			// empty or "-" fails to parse as a long.
			foreach (string[] array2 in rows)
			{
				for (int k = 0; k < columns; k++)
				{
					string text3 = (k < array2.Length) ? (array2[k] ?? string.Empty).Trim() : string.Empty;
					if (text3.Length > 0 && text3 != "-")
					{
						long num;
						if (!long.TryParse(text3, out num))
						{
							numeric[k] = false;
						}
					}
				}
			}
			// Joins the cells with two spaces. Each cell is padded to its column width, on the
			// left for numeric columns and on the right otherwise.
			Func<string[], string> func = delegate(string[] r)
			{
				StringBuilder stringBuilder = new StringBuilder();
				for (int l = 0; l < columns; l++)
				{
					if (l > 0)
					{
						stringBuilder.Append("  ");
					}
					string text4;
					if (l >= r.Length)
					{
						text4 = string.Empty;
					}
					else
					{
						text4 = (r[l] ?? string.Empty);
					}
					string text5 = text4;
					StringBuilder stringBuilder2 = stringBuilder;
					string value;
					if (numeric[l])
					{
						value = text5.PadLeft(width[l]);
					}
					else
					{
						value = text5.PadRight(width[l]);
					}
					StringBuilder stringBuilder3 = stringBuilder2.Append(value);
				}
				return stringBuilder.ToString();
			};
			// The rule spans every column plus two characters per gap. Widths 6, 3 and 4 give 13 +
			// 4 = 17 dashes.
			string @string = new string('-', Enumerable.Sum(width) + 2 * (columns - 1));
			LogDll.WriteSavingLine(sw, func(header));
			LogDll.WriteSavingLine(sw, @string);
			foreach (string[] r2 in rows)
			{
				LogDll.WriteSavingLine(sw, func(r2));
			}
			if (footer != null)
			{
				LogDll.WriteSavingLine(sw, @string);
				LogDll.WriteSavingLine(sw, func(footer));
			}
			LogDll.WriteSavingLine(sw, string.Empty);
		}
		/// <summary>
		/// Returns true when the line was taken into the folder table and must not be written now.
		/// Returns false when the caller should write it as usual.
		/// </summary>
		private static bool FolderTableTakeLine(string line, StreamWriter sw)
		{
			bool result;
			// A "Folder: " line, in any letter case, starts a new row and becomes the current row.
			if (line.StartsWith("Folder: ", StringComparison.OrdinalIgnoreCase))
			{
				_folderRowOpen = new FolderRow
				{
					Folder = line.Substring("Folder: ".Length).Trim()
				};
				_folderRows.Add(_folderRowOpen);
				result = true;
			}
			else if (_folderRowOpen != null)
			{
				// A blank line or dash separator closes the row. It returns false, so the
				// separator itself is still written.
				if (line.Length == 0 || LogDll.IsFolderSeparator(line))
				{
					_folderRowOpen = null;
					result = false;
				}
				else
				{
					string text;
					string text2;
					// Short "key: value" lines become columns, for example "Skipped count: 4"
					// becomes column "Skipped" with value "4". Longer values, note keys and lines
					// without a usable colon become notes.
					if (LogDll.TrySplitField(line, out text, out text2) && !FolderNoteKeys.Contains(text, StringComparer.OrdinalIgnoreCase) && text2.Length <= 10)
					{
						// A trailing " count" is dropped so that "Skipped count" and "Skipped"
						// share one column.
						if (text.EndsWith(" count", StringComparison.OrdinalIgnoreCase))
						{
							text = text.Substring(0, text.Length - " count".Length);
						}
						// If a key appears twice for one folder, the later value replaces the
						// earlier one.
						_folderRowOpen.Values[text] = text2;
						if (!_folderColumns.Contains(text, StringComparer.OrdinalIgnoreCase))
						{
							_folderColumns.Add(text);
						}
					}
					else
					{
						_folderRowOpen.Notes.Add(line);
					}
					result = true;
				}
			}
			else if (_folderRows.Count > 0)
			{
				// Between closed rows, blank lines and separators are swallowed. Any other line
				// prints the table first and then gets written after it.
				if (line.Length == 0 || LogDll.IsFolderSeparator(line))
				{
					result = true;
				}
				else
				{
					LogDll.FolderTableFlush(sw);
					result = false;
				}
			}
			else
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Returns null when there are fewer than two rows, or when no column could be summed. Then
		/// WriteTableLines prints no footer.
		/// </summary>
		private static string[] FolderTableTotals(List<string> columns, List<string[]> rows)
		{
			if (rows.Count < 2)
			{
				return null;
			}
			string[] array = new string[columns.Count + 1];
			array[0] = "Total for " + rows.Count + " folders";
			bool flag = false;
			for (int i = 0; i < columns.Count; i++)
			{
				long num = 0L;
				bool flag2 = true;
				bool flag3 = false;
				using (List<string[]>.Enumerator enumerator = rows.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						// Row cells are offset by one because cell 0 holds the folder name.
						string text = enumerator.Current[i + 1];
						if (!(text == "-"))
						{
							long num2;
							if (!long.TryParse(text, out num2))
							{
								flag2 = false;
								break;
							}
							num += num2;
							flag3 = true;
						}
					}
				}
				// A column is summed only if every cell is a whole number or "-", and at least one
				// is a number. "3", "-", "5" gives "8", while a Status column of "OK" cells gives
				// an empty cell.
				array[i + 1] = ((flag2 && flag3) ? num.ToString() : string.Empty);
				flag |= (flag2 && flag3);
			}
			if (!flag)
			{
				return null;
			}
			return array;
		}
		/// <summary>
		/// A separator has at least 12 characters and nothing but dashes. Both the 70-character
		/// rule and the 20-dash underline match.
		/// </summary>
		private static bool IsFolderSeparator(string line)
		{
			return line.Length >= 12 && line.Trim(new char[]
			{
				'-'
			}).Length == 0;
		}
		/// <summary>
		/// The colon must sit at index 1 through 40, and the trimmed key must not be empty. The
		/// value may be empty.
		/// </summary>
		private static bool TrySplitField(string line, out string key, out string value)
		{
			key = (value = null);
			int num = line.IndexOf(':');
			// A colon at index 0 or beyond index 40 means the line is not a field.
			if (num <= 0 || num > 40)
			{
				return false;
			}
			key = line.Substring(0, num).Trim();
			value = line.Substring(num + 1).Trim();
			return key.Length > 0;
		}
		/// <summary>
		/// Prints all pending rows as one table, then each folder's notes, then clears the pending
		/// state.
		/// </summary>
		private static void FolderTableFlush(StreamWriter sw)
		{
			if (_folderRows.Count == 0)
			{
				return;
			}
			try
			{
				List<string> list = new List<string>();
				string[] folderColumnOrder = LogDll.FolderColumnOrder;
				// Known columns that were seen come first, in FolderColumnOrder order.
				for (int i = 0; i < folderColumnOrder.Length; i++)
				{
					string text = folderColumnOrder[i];
					if (_folderColumns.Contains(text, StringComparer.OrdinalIgnoreCase))
					{
						list.Add(text);
					}
				}
				// Columns not in FolderColumnOrder follow, in the order they first appeared.
				using (List<string>.Enumerator enumerator = _folderColumns.GetEnumerator())
				{
					while (enumerator.MoveNext())
					{
						string text = enumerator.Current;
						if (!list.Contains(text, StringComparer.OrdinalIgnoreCase))
						{
							list.Add(text);
						}
					}
				}
				List<string> list2 = new List<string>
				{
					"Folder"
				};
				list2.AddRange(list);
				List<string[]> list3 = new List<string[]>();
				foreach (LogDll.FolderRow folderRow in _folderRows)
				{
					List<string> list4 = new List<string>
					{
						folderRow.Folder
					};
					using (List<string>.Enumerator enumerator = list.GetEnumerator())
					{
						while (enumerator.MoveNext())
						{
							string text2 = enumerator.Current;
							string text3;
							// A missing or empty value shows as "-". Status is the one exception
							// and shows "OK", which also keeps it out of the totals.
							if (folderRow.Values.TryGetValue(text2, out text3) && text3.Length > 0)
							{
								list4.Add(text3);
							}
							else if (string.Equals(text2, "Status", StringComparison.OrdinalIgnoreCase))
							{
								list4.Add("OK");
							}
							else
							{
								list4.Add("-");
							}
						}
					}
					list3.Add(list4.ToArray());
				}
				LogDll.WriteSavingLine(sw, string.Empty);
				LogDll.WriteTableLines(sw, list2.ToArray(), list3, LogDll.FolderTableTotals(list, list3));
				// Notes are printed after the table, grouped under each folder that has any.
				foreach (LogDll.FolderRow folderRow2 in _folderRows)
				{
					if (folderRow2.Notes.Count != 0)
					{
						LogDll.WriteSavingLine(sw, "Folder: " + folderRow2.Folder + ":");
						foreach (string text4 in folderRow2.Notes)
						{
							LogDll.WriteSavingLine(sw, "  " + text4);
						}
						LogDll.WriteSavingLine(sw, string.Empty);
					}
				}
			}
			finally
			{
				// Runs even if writing fails, so rows never carry over into a later table.
				_folderRows.Clear();
				_folderColumns.Clear();
				_folderRowOpen = null;
			}
		}
		/// <summary>
		/// Public way to print pending folder rows, for example at the end of a run. Errors are
		/// swallowed and nothing is opened when no rows are pending.
		/// </summary>
		public static void FlushFolderTable()
		{
			try
			{
				object obj = _logGate;
				lock (obj)
				{
					if (_folderRows.Count == 0)
					{
						return;
					}
					using (StreamWriter streamWriter = LogDll.OpenSavingLog())
					{
						LogDll.FolderTableFlush(streamWriter);
					}
				}
			}
			catch (Exception)
			{
			}
		}
		/// <summary>
		/// The caller must dispose the returned writer. The folder is created if it is missing.
		/// </summary>
		private static StreamWriter OpenSavingLog()
		{
			string savingLogPath = GetSavingLogPath();
			string directoryName = Path.GetDirectoryName(savingLogPath);
			if (!string.IsNullOrEmpty(directoryName))
			{
				if (!Directory.Exists(directoryName))
				{
					Directory.CreateDirectory(directoryName);
				}
			}
			return new StreamWriter(LogDll.OpenForAppend(savingLogPath));
		}
		/// <summary>
		/// Trailing whitespace is removed first, so a line of spaces counts as blank and is
		/// collapsed like an empty one.
		/// </summary>
		private static void WriteSavingLine(StreamWriter sw, string line)
		{
			line = (line ?? string.Empty).TrimEnd(Array.Empty<char>());
			bool flag = line.Length == 0;
			if (flag && LogDll._lastSavingLogLineWasBlank)
			{
				return;
			}
			sw.WriteLine(line);
			LogDll._lastSavingLogLineWasBlank = flag;
		}
		/// <summary>
		/// Returns false on any I/O failure instead of throwing. A null message is written as one
		/// empty line.
		/// </summary>
		public static bool WriteLog(string strMessage)
		{
			bool result;
			try
			{
				string savingLogPath = GetSavingLogPath();
				// CRLF and lone CR become LF, so "a\r\nb\rc" is written as three lines.
				string[] array = (strMessage ?? string.Empty).Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
				lock (_logGate)
				{
					string directoryName = Path.GetDirectoryName(savingLogPath);
					if (!string.IsNullOrEmpty(directoryName))
					{
						if (!Directory.Exists(directoryName))
						{
							DirectoryInfo directoryInfo = Directory.CreateDirectory(directoryName);
						}
					}
					using (FileStream fileStream = LogDll.OpenForAppend(savingLogPath))
					{
						using (StreamWriter streamWriter = new StreamWriter(fileStream))
						{
							foreach (string text in array)
							{
								string text2 = (text ?? string.Empty).TrimEnd(Array.Empty<char>());
								// Each line goes through the folder-table collector first. A taken
								// line is held for the table and not written now.
								if (!LogDll.FolderTableTakeLine(text2, streamWriter))
								{
									LogDll.WriteSavingLine(streamWriter, text2);
								}
							}
						}
					}
				}
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Notifies ErrorLogged first, then appends a timestamped line to the error file under the
		/// shared application-data folder. The file name ends in "_Errors__" with no extension.
		/// </summary>
		public static bool WriteErrorLog(string strMessage)
		{
			try
			{
				// The handler is copied to a local before the null check, so it cannot become null
				// between the check and the call.
				Action<string> errorLogged = ErrorLogged;
				if (errorLogged == null)
				{
				}
				else
				{
					errorLogged(strMessage);
				}
			}
			catch
			{
			}
			string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
			string[] array = new string[8];
			array[0] = folderPath;
			array[1] = "/";
			array[2] = ConstantsDll.PRODUCTROOTDIR;
			array[3] = "/";
			array[4] = ConstantsDll.PRODUCTNAMEDIR;
			array[5] = "/";
			array[6] = ConstantsDll.PRODUCTNAMEDIR;
			array[7] = "_Errors__";
			folderPath = string.Concat(array);
			// Returns whether the append worked.
			return LogDll.Append(folderPath, DateTime.Now.ToString() + " - " + strMessage, LogDll._errGate);
		}
		/// <summary>
		/// Formats one failure as " | "-joined fields. Inside a batch it is queued and true is
		/// returned. Otherwise a header block and the line are written at once and the last write's
		/// result is returned.
		/// </summary>
		public static bool WriteMessageSaveFailure(string account, string folder, string source, string format, Exception exception, string subject = "", string date = "", string savedFolder = "")
		{
			subject = LogDll.CleanFailureField(subject);
			date = LogDll.CleanFailureField(date);
			// A date of "-" means unknown and is treated as empty.
			if (date == "-")
			{
				date = "";
			}
			List<string> list = new List<string>
			{
				"Account: " + LogDll.CleanFailureField(account),
				"Folder: " + LogDll.CleanFailureField(folder)
			};
			// Subject and date identify the message when either is present. Only when both are
			// empty does the source entry appear instead.
			if (subject.Length > 0 || date.Length > 0)
			{
				if (subject.Length > 0)
				{
					list.Add("Subject: " + subject);
				}
				if (date.Length > 0)
				{
					list.Add("Date: " + date);
				}
			}
			else
			{
				list.Add("Source entry: " + LogDll.CleanFailureField(source));
			}
			savedFolder = LogDll.CleanFailureField(savedFolder);
			if (savedFolder.Length > 0)
			{
				list.Add("Destination folder: " + savedFolder);
			}
			string text = string.Join(" | ", list);
			// The check and the add sit under one lock, so a failure cannot slip into a batch that
			// another thread is flushing.
			lock (_failureGate)
			{
				if (_messageFailures != null)
				{
					_messageFailures.Add(text);
					return true;
				}
			}
			bool flag = LogDll.WriteLog("");
			bool flag2 = LogDll.WriteLog(LogDll.ReportRule('-'));
			bool flag3 = LogDll.WriteLog("Message failure log");
			bool flag4 = LogDll.WriteLog("--------------------");
			return LogDll.WriteLog("Field;Value | Field;Value | ...;... | Export metadata;" + text);
		}
		/// <summary>
		/// CR and LF each become " - ", so "a\r\nb" becomes "a -  - b". The result is trimmed, and
		/// null becomes empty.
		/// </summary>
		private static string CleanFailureField(string value)
		{
			string text = value;
			if (value == null)
			{
				text = string.Empty;
			}
			return text.Replace("\r", " - ").Replace("\n", " - ").Trim();
		}
		/// <summary>
		/// Starts a new empty queue. Any failures still queued are dropped.
		/// </summary>
		public static void BeginMessageFailureBatch()
		{
			lock (_failureGate)
			{
				_messageFailures = new List<string>();
			}
		}
		/// <summary>
		/// Drops queued failures without writing them. Later failures are written at once.
		/// </summary>
		public static void DiscardMessageFailureBatch()
		{
			lock (_failureGate)
			{
				_messageFailures = null;
			}
		}
		/// <summary>
		/// Takes the queue under the lock, then writes outside it, so new failures are not blocked
		/// while the log is written.
		/// </summary>
		public static void FlushMessageFailureBatch()
		{
			List<string> list;
			lock (_failureGate)
			{
				if (_messageFailures == null)
				{
					return;
				}
				list = _messageFailures;
				_messageFailures = null;
			}
			// An empty batch writes nothing, not even the header.
			if (list.Count == 0)
			{
				return;
			}
			bool flag = LogDll.WriteLog("");
			LogDll.WriteLog(LogDll.ReportRule('-'));
			LogDll.WriteLog("Message failure log");
			LogDll.WriteLog("--------------------");
			int i = 0;
			while (i < list.Count)
			{
				// Entries are numbered from 1, as "1;Account: ... | Folder: ...".
				bool flag2 = LogDll.WriteLog((i + 1).ToString() + ";" + list[i]);
				i += 1;
			}
		}
		/// <summary>
		/// Writes to the same error file as WriteErrorLog. It neither takes _errGate nor calls
		/// ErrorLogged.
		/// </summary>
		public static bool WriteMessageInfo(string strMessage)
		{
			bool result;
			try
			{
				string folderPath = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[8];
				array[0] = folderPath;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				array[5] = "/";
				array[6] = ConstantsDll.PRODUCTNAMEDIR;
				array[7] = "_Errors__";
				folderPath = string.Concat(array);
				FileStream fileStream = LogDll.OpenForAppend(folderPath);
				StreamWriter streamWriter = new StreamWriter(fileStream);
				streamWriter.WriteLine(string.Concat(DateTime.Now.ToString(), " - ", strMessage));
				streamWriter.Close();
				fileStream.Close();
				result = true;
			}
			catch (Exception)
			{
				result = false;
			}
			return result;
		}
		/// <summary>
		/// Creates the info file with a single plain header line if it does not exist yet. The
		/// other info methods skip that first line. Returns 1, or 0 after logging the error.
		/// </summary>
		public static int CreateInfoFile()
		{
			try
			{
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[5];
				array[0] = text;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				text = string.Concat(array);
				if (!Directory.Exists(text))
				{
					DirectoryInfo directoryInfo = Directory.CreateDirectory(text);
				}
				string[] array2 = new string[3];
				array2[0] = text;
				array2[1] = "/";
				array2[2] = ConstantsDll.Info_File;
				string text2 = string.Concat(array2);
				// An existing file is kept, so its entries survive repeated calls.
				if (!File.Exists(text2))
				{
					FileStream fileStream = new FileStream(text2, FileMode.OpenOrCreate, FileAccess.Write);
					StreamWriter streamWriter = new StreamWriter(fileStream);
					string text3 = ConstantsDll.PRODUCTNAMEDIR ?? "";
					string text4 = " Start";
					streamWriter.WriteLine(text3 + text4);
					streamWriter.Close();
					fileStream.Close();
				}
			}
			catch (Exception ex)
			{
				string text5 = string.Format(ConstantsDll.TWELVE, ex);
				bool flag = LogDll.WriteErrorLog(" - " + text5 + " ) - CreateInfoFile");
				return 0;
			}
			return 1;
		}
		/// <summary>
		/// Rewrites the info file through a fixed temporary file. The first entry whose text before
		/// its last "^^" equals sScanInfoData gets the new count, and if none matches, a new
		/// "data^^count" entry is appended. The info file must already exist. Returns 1, or -1
		/// after logging.
		/// </summary>
		public static int AddEntryToInfoFile(string sScanInfoData, int iLastCount)
		{
			try
			{
				bool flag = false;
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[5];
				array[0] = text;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				text = string.Concat(array);
				string[] array2 = new string[3];
				array2[0] = text;
				array2[1] = "/";
				array2[2] = "temp4598721.txt";
				string text2 = string.Concat(array2);
				// Any temporary file left from an earlier run is deleted first.
				if (File.Exists(text2))
				{
					File.Delete(text2);
				}
				FileStream fileStream = new FileStream(text2, FileMode.Create, FileAccess.Write);
				StreamWriter streamWriter = new StreamWriter(fileStream);
				string[] array3 = new string[3];
				array3[0] = text;
				array3[1] = "/";
				array3[2] = ConstantsDll.Info_File;
				string text3 = string.Concat(array3);
				FileStream fileStream2 = new FileStream(text3, FileMode.Open, FileAccess.ReadWrite);
				StreamReader streamReader = new StreamReader(fileStream2);
				int num = 0;
				string text4;
				while ((text4 = streamReader.ReadLine()) != null)
				{
					// The header line is copied unchanged. After the first match, flag stops
					// further comparisons, so later entries with the same key are copied as they
					// are.
					if (num > 0 && !flag)
					{
						string text5 = Security.Decrypt(text4, ConstantsDll.ENC_DEC_KEY);
						// The key is split at the last "^^", so a key containing "^^" still
						// matches. "a^^b^^7" gives key "a^^b".
						if (text5.LastIndexOf("^^") != -1 && text5.Substring(0, text5.LastIndexOf("^^")) == sScanInfoData)
						{
							flag = true;
							text4 = Security.Encrypt(sScanInfoData + "^^" + iLastCount.ToString(), ConstantsDll.ENC_DEC_KEY);
						}
					}
					streamWriter.WriteLine(text4);
					num++;
				}
				if (!flag)
				{
					text4 = Security.Encrypt(sScanInfoData + "^^" + iLastCount.ToString(), ConstantsDll.ENC_DEC_KEY);
					streamWriter.WriteLine(text4);
				}
				streamWriter.Close();
				fileStream.Close();
				streamReader.Close();
				fileStream2.Close();
				// Both streams are closed first, then the original is replaced by the rewritten
				// copy.
				File.Delete(text3);
				File.Move(text2, text3);
			}
			catch (Exception ex)
			{
				string text5 = string.Format(ConstantsDll.TWELVE, ex);
				bool flag2 = LogDll.WriteErrorLog(" - " + text5 + " ) - AddEntryToInfoFile");
				return -1;
			}
			return 1;
		}
		/// <summary>
		/// Decrypts every entry after the header and adds it to data. Entries are appended, so the
		/// caller's list is not cleared. Returns 1, or 0 after logging.
		/// </summary>
		public static int ReadEntryFromInfoFile(ref List<string> data)
		{
			try
			{
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[5];
				array[0] = text;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				text = string.Concat(array);
				text = text + "/" + ConstantsDll.Info_File;
				// Opening with OpenOrCreate means a missing file does not fail the read.
				FileStream fileStream = new FileStream(text, FileMode.OpenOrCreate, FileAccess.Read);
				StreamReader streamReader = new StreamReader(fileStream);
				string text2;
				int num = 0;
				// The header line is decrypted too but never added.
				while ((text2 = streamReader.ReadLine()) != null)
				{
					string text3 = Security.Decrypt(text2, ConstantsDll.ENC_DEC_KEY);
					if (num > 0)
					{
						data.Add(text3);
					}
					num++;
				}
				streamReader.Close();
				fileStream.Close();
			}
			catch (Exception ex)
			{
				string text3 = string.Format(ConstantsDll.TWELVE, ex);
				bool flag = LogDll.WriteErrorLog(" - " + text3 + " ) - ReadEntryFromInfoFile");
				return 0;
			}
			return 1;
		}
		/// <summary>
		/// Looks for the first entry whose key equals folder and parses its count into lastCount. A
		/// missing file gives flag false and 0. No match returns 1 with flag and lastCount left
		/// unchanged.
		/// </summary>
		public static int FindEntryInInfoFile(string folder, ref int lastCount, ref bool flag)
		{
			try
			{
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[5];
				array[0] = text;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				text = string.Concat(array);
				string[] array2 = new string[3];
				array2[0] = text;
				array2[1] = "/";
				array2[2] = ConstantsDll.Info_File;
				text = string.Concat(array2);
				// Without the file there is nothing to resume, so flag is cleared.
				if (!File.Exists(text))
				{
					flag = false;
					return 0;
				}
				FileStream fileStream = new FileStream(text, FileMode.Open, FileAccess.Read);
				StreamReader streamReader = new StreamReader(fileStream);
				string text2;
				int num = 0;
				while ((text2 = streamReader.ReadLine()) != null)
				{
					if (num > 0)
					{
						string text3 = Security.Decrypt(text2, ConstantsDll.ENC_DEC_KEY);
						int num2 = text3.LastIndexOf("^^");
						// Entries without "^^" are skipped.
						if (num2 != -1)
						{
							string value = text3.Substring(num2 + 2);
							if (text3.Substring(0, num2) == folder)
							{
								flag = true;
								// A count that is not a valid int goes to the catch, which sets
								// lastCount to 0 and returns 0.
								lastCount = int.Parse(value);
								streamReader.Close();
								fileStream.Close();
								return 1;
							}
						}
					}
					num++;
				}
				streamReader.Close();
				fileStream.Close();
			}
			catch (Exception ex)
			{
				string text3 = string.Format(ConstantsDll.TWELVE, ex);
				bool flag2 = LogDll.WriteErrorLog(string.Concat(" - ", text3, " ) - FindEntryInInfoFile"));
				// flag is left as the caller set it, and only lastCount is reset.
				lastCount = 0;
				return 0;
			}
			return 1;
		}
		/// <summary>
		/// Rewrites the info file without every entry whose key equals sScanInfoData. Unlike
		/// AddEntryToInfoFile, it removes all matches and not only the first. The header is always
		/// kept.
		/// </summary>
		public static int RemoveEntryFromInfoFile(string sScanInfoData)
		{
			try
			{
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[5];
				array[0] = text;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				text = string.Concat(array);
				string[] array2 = new string[3];
				array2[0] = text;
				array2[1] = "/";
				array2[2] = "temp4598721.txt";
				string text2 = string.Concat(array2);
				if (File.Exists(text2))
				{
					File.Delete(text2);
				}
				FileStream fileStream = new FileStream(text2, FileMode.Create, FileAccess.Write);
				StreamWriter streamWriter = new StreamWriter(fileStream);
				string[] array3 = new string[3];
				array3[0] = text;
				array3[1] = "/";
				array3[2] = ConstantsDll.Info_File;
				string text3 = string.Concat(array3);
				FileStream fileStream2 = new FileStream(text3, FileMode.Open, FileAccess.ReadWrite);
				StreamReader streamReader = new StreamReader(fileStream2);
				string text4;
				int num = 0;
				while ((text4 = streamReader.ReadLine()) != null)
				{
					if (num > 0)
					{
						string text5 = Security.Decrypt(text4, ConstantsDll.ENC_DEC_KEY);
						// A matching entry is skipped and not copied.
						if (text5.LastIndexOf("^^") != -1 && text5.Substring(0, text5.LastIndexOf("^^")) == sScanInfoData)
						{
							num++;
							continue;
						}
					}
					streamWriter.WriteLine(text4);
					num++;
				}
				streamWriter.Close();
				fileStream.Close();
				streamReader.Close();
				fileStream2.Close();
				// The original is replaced only after both files are closed. A failure before that
				// point leaves it untouched.
				File.Delete(text3);
				File.Move(text2, text3);
			}
			catch (Exception ex)
			{
				string text5 = string.Format(ConstantsDll.TWELVE, ex);
				bool flag = LogDll.WriteErrorLog(" - " + text5 + " ) - ReadEntryFromInfoFile");
				return 0;
			}
			return 1;
		}
		/// <summary>
		/// Sets flag and returns 1 as soon as any decrypted entry contains folder + "^^" + a
		/// candidate from lList. Matching is by substring, so with folder "X" and candidate "1" an
		/// entry "X^^15" also matches. No match returns 1 with flag unchanged, and a missing file
		/// gives flag false and 0.
		/// </summary>
		public static int CheckForPrevScan(string folder, List<string> lList, ref bool flag)
		{
			try
			{
				string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				string[] array = new string[5];
				array[0] = text;
				array[1] = "/";
				array[2] = ConstantsDll.PRODUCTROOTDIR;
				array[3] = "/";
				array[4] = ConstantsDll.PRODUCTNAMEDIR;
				text = string.Concat(array);
				string[] array2 = new string[3];
				array2[0] = text;
				array2[1] = "/";
				array2[2] = ConstantsDll.Info_File;
				text = string.Concat(array2);
				if (!File.Exists(text))
				{
					flag = false;
					return 0;
				}
				FileStream fileStream = new FileStream(text, FileMode.Open, FileAccess.Read);
				StreamReader streamReader = new StreamReader(fileStream);
				string text2;
				int num = 0;
				while ((text2 = streamReader.ReadLine()) != null)
				{
					if (num > 0)
					{
						string text3 = Security.Decrypt(text2, ConstantsDll.ENC_DEC_KEY);
						using (List<string>.Enumerator enumerator = lList.GetEnumerator())
						{
							while (enumerator.MoveNext())
							{
								string text4 = enumerator.Current;
								string str = folder + "^^" + text4;
								if (text3.IndexOf(str) != -1)
								{
									flag = true;
									int num2 = 1;
									streamReader.Close();
									fileStream.Close();
									return num2;
								}
							}
						}
					}
					num++;
				}
				streamReader.Close();
				fileStream.Close();
			}
			catch (Exception ex)
			{
				string text3 = string.Format(ConstantsDll.TWELVE, ex);
				bool flag2 = LogDll.WriteErrorLog(" - " + text3 + " ) - Check For Prev Scan");
				flag = false;
				return 0;
			}
			return 1;
		}
		// Prefixes and texts of the login and export error-log lines (MailboxExporter).
		public const string LOGERRORLOG_PREFIX = "MailboxExporter: ";
		/// <summary>
		/// Prefix text for error lines written by the exporter.
		/// </summary>
		public static string clsErrorLogpath = "MailboxExporter.CreateXMLFile: ";
		/// <summary>
		/// Month-first and day-first timestamp patterns. The two cultures below are en-US and
		/// en-IN.
		/// </summary>
		public static string logDateFormat = "MM/dd/yyyy HH:mm:ss";
		public static string logDateFormatInd = "dd/MM/yyyy HH:mm:ss";
		public static System.Globalization.CultureInfo contUs = new System.Globalization.CultureInfo("en-US");
		public static System.Globalization.CultureInfo contInd = new System.Globalization.CultureInfo("en-IN");
		// Folder beside the library that holds the HTML templates of the exports.
		public static string TemplatePath = AppContext.BaseDirectory.TrimEnd('/');
		// The caller's stack frame, for MethodName.
		public static System.Diagnostics.StackFrame LSF
		{
			// Frame 1 skips this getter's own frame, so the frame is that of the method that read
			// LSF.
			get { return new System.Diagnostics.StackFrame(1); }
		}
		/// <summary>
		/// Returns the method name followed by ": ", or an empty string when the frame or its
		/// method is null.
		/// </summary>
		public static string MethodName(System.Diagnostics.StackFrame frame)
		{
			System.Reflection.MethodBase method = frame == null ? null : frame.GetMethod();
			return method == null ? string.Empty : method.Name + ": ";
		}
		// Wait between Zoho token requests; returns the milliseconds waited.
		public static async System.Threading.Tasks.Task<int> CalculateDelay()
		{
			// The wait is fixed at 1000 ms and is not increased on repeats.
			int iDelay = 1000;
			await System.Threading.Tasks.Task.Delay(iDelay);
			return iDelay;
		}
		/// <summary>
		/// These methods return fixed text. The two that start with "Tab1NextThread_LoginDll: " are
		/// prefixes, and the parenthesized ones are suffixes naming which host attempt failed.
		/// </summary>
		public static string atmm() { return "Tab1NextThread_LoginDll: "; }
		public static string chuye() { return " (Gmail: typed host failed)"; }
		public static string alertty() { return " (Gmail: imap.gmail.com failed)"; }
		public static string theFive() { return " (Gmail: imap.googlemail.com failed)"; }
		public static string and() { return " (Yandex: typed host failed)"; }
		public static string huldx() { return " (Yandex: imap.yandex.com failed)"; }
		public static string jokeAbright() { return " (Yandex: imap.yandex.ru failed)"; }
		public static string lio() { return " (Yahoo: typed host failed)"; }
		public static string maw() { return " (Yahoo: host without imap. failed)"; }
		public static string nathannn() { return " (Yahoo: email domain failed)"; }
		public static string juju() { return " (AOL: typed host failed)"; }
		public static string atmmData() { return " (AOL: imap.aol.com failed)"; }
		public static string good() { return " (AOL: imap.aol.co.uk failed)"; }
		public static string kangthio() { return " (typed host failed)"; }
		public static string atmmArr() { return " (host without imap. failed)"; }
		public static string mad() { return " (email domain failed)"; }
		public static string jaa() { return " (typed host failed)"; }
		public static string jakaa() { return " (second host failed)"; }
		public static string jakb() { return " (third host failed)"; }
		public static string boomM() { return "Tab1NextThread_LoginDll: no IMAP client after login"; }
		public static string jakM() { return " (login failed)"; }
		/// <summary>
		/// One pending folder-table row: the folder name, its column values, and lines that did not
		/// fit as columns.
		/// </summary>
		private sealed class FolderRow
		{
			public string Folder;
			/// <summary>
			/// Keys ignore letter case, so "skipped" and "Skipped" fill the same cell.
			/// </summary>
			public Dictionary<string, string> Values = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			public List<string> Notes = new List<string>();
		}
	}
}
