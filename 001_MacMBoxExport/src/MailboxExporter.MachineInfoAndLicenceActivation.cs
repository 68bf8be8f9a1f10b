/*
 * Gathers macOS machine details by running command-line tools, applies embedded licences to the
 * Aspose email and word libraries, and writes licence activation data to an encrypted config file.
 * GetMcInfoSw runs system_profiler, parses its "key: value" lines into a dictionary and reads four
 * fields through GetValue. ActivateLic writes the config file directly when it is absent;
 * otherwise it writes a numbered file, moves the current file to ".old" and moves the new file
 * into its place. CreateConfigFile truncates a file and writes an encrypted header line, and
 * AddEntryInToConfigFile then appends one encrypted line per call, so call order sets line order.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Security.Cryptography;
using System.Text;

namespace MacMBoxExport
{
	public partial class MailboxExporter
	{
		/// <summary>
		/// Returns empty for null or empty input; otherwise each listed control character becomes a
		/// space, so the length is kept, e.g. "a\r\nb" becomes "a  b". Tab (0x09) and 0x1B to 0x1D
		/// are not in the list and pass through unchanged.
		/// </summary>
		public string ReplaceInvalidChars(string strValue)
		{
			bool flag = strValue == null || strValue.Length == 0;
			string result;
			if (flag)
			{
				result = string.Empty;
			}
			else
			{
				strValue = strValue.Replace('\0', ' ');
				strValue = strValue.Replace('\u0001', ' ');
				strValue = strValue.Replace('\u0002', ' ');
				strValue = strValue.Replace('\u0003', ' ');
				strValue = strValue.Replace('\u0004', ' ');
				strValue = strValue.Replace('\u0005', ' ');
				strValue = strValue.Replace('\u0006', ' ');
				strValue = strValue.Replace('\a', ' ');
				strValue = strValue.Replace('\b', ' ');
				strValue = strValue.Replace('\n', ' ');
				strValue = strValue.Replace('\v', ' ');
				strValue = strValue.Replace('\f', ' ');
				strValue = strValue.Replace('\r', ' ');
				strValue = strValue.Replace('\u000e', ' ');
				strValue = strValue.Replace('\u000f', ' ');
				strValue = strValue.Replace('\u0010', ' ');
				strValue = strValue.Replace('\u0011', ' ');
				strValue = strValue.Replace('\u0012', ' ');
				strValue = strValue.Replace('\u0013', ' ');
				strValue = strValue.Replace('\u0014', ' ');
				strValue = strValue.Replace('\u0015', ' ');
				strValue = strValue.Replace('\u0016', ' ');
				strValue = strValue.Replace('\u0017', ' ');
				strValue = strValue.Replace('\u0018', ' ');
				strValue = strValue.Replace('\u0019', ' ');
				strValue = strValue.Replace('\u001a', ' ');
				strValue = strValue.Replace('\u001e', ' ');
				strValue = strValue.Replace('\u001f', ' ');
				result = strValue;
			}
			return result;
		}

		/// <summary>
		/// The sysctl flag -n prints only the value and -i ignores unknown names, so a machine
		/// without the key prints nothing. Only the output "1" gives true; any other output, or an
		/// exception while starting the tool, gives false.
		/// </summary>
		public bool IsAppleSiliconHardware()
		{
			try
			{
				Process process = new Process
				{
					StartInfo = new ProcessStartInfo
					{
						FileName = "/usr/sbin/sysctl",
						Arguments = "-in hw.optional.arm64",
						RedirectStandardOutput = true,
						UseShellExecute = false,
						CreateNoWindow = true
					}
				};
				bool flag = process.Start();
				// Standard output is read to the end before WaitForExit, so the child cannot block
				// on a full pipe while the parent waits.
				string text = process.StandardOutput.ReadToEnd().Trim();
				process.WaitForExit();
				return text == "1";
			}
			catch
			{
			}
			return false;
		}

		/// <summary>
		/// Returns 0 on success and -1000 if the tool cannot be run or parsing throws. The four
		/// outputs are cleared first, so they are empty on failure, and any field missing from the
		/// output stays empty.
		/// </summary>
		public int GetMcInfoSw(ref string OS, ref string BV, ref string CN, ref string UN)
		{
			OS = "";
			BV = "";
			CN = "";
			UN = "";
			int result;
			try
			{
				ProcessStartInfo startInfo = new ProcessStartInfo
				{
					FileName = "system_profiler",
					UseShellExecute = false,
					Arguments = "SPSoftwareDataType SPHardwareDataType",
					RedirectStandardOutput = true,
					StandardOutputEncoding = Encoding.UTF8
				};
				Process process = Process.Start(startInfo);
				string text = process.StandardOutput.ReadToEnd();
				process.WaitForExit();
				Dictionary<string, string> dictionary = new Dictionary<string, string>();
				string[] array = text.Split(new char[]
				{
					'\n'
				});
				// A line is split at its first colon only, so later colons stay in the value:
				// "Serial Number (system): ABC" gives key "Serial Number (system)" and value
				// "ABC". The indexer overwrites, so when a key repeats, its last occurrence wins.
				for (int i = 0; i < array.Length; i++)
				{
					string text2 = array[i];
					bool flag = text2.Contains(":");
					if (flag)
					{
						string[] array2 = text2.Split(new char[]
						{
							':'
						}, 2);
						bool flag2 = array2.Length == 2;
						if (flag2)
						{
							dictionary[array2[0].Trim()] = array2[1].Trim();
						}
					}
				}
				OS = this.GetValue(dictionary, "System Version");
				BV = this.GetValue(dictionary, "Boot ROM Version");
				CN = this.GetValue(dictionary, "Serial Number (system)");
				UN = this.GetValue(dictionary, "User Name");
				result = 0;
			}
			catch (Exception ex)
			{
				string text3 = string.Format("Exception = {0}\nStack trace = {1}", ex, ex.StackTrace);
				result = -1000;
			}
			return result;
		}

		/// <summary>
		/// An absent key gives "" rather than the exception the dictionary indexer would throw.
		/// </summary>
		public string GetValue(Dictionary<string, string> info, string key)
		{
			bool flag = !info.ContainsKey(key);
			string result;
			if (flag)
			{
				result = "";
			}
			else
			{
				result = info[key];
			}
			return result;
		}

		/// <summary>
		/// Each library gets its own try block, so if one licence fails the other is still applied;
		/// failures are silently ignored. The Base64 text is decoded to bytes, passed through a
		/// UTF-8 string and wrapped in a memory stream for SetLicense.
		/// </summary>
		public void ReadEncodedLic()
		{
			try
			{
				byte[] bytes = Convert.FromBase64String("UEsCCAAAAAYAH2CcRwAAAAAAAAAAAAAAAAQAAABMX1guTElDUEsDBAoAAAAAAB9gnEcAAAAAAAAAAAAAAAACAAAATF2NDNsBAAAPAAAAUEsDBAoAAAAIAB9gnEciRAvsRwAAAF0AAAAJAAAATF1YLnhtbG55Z9RM8k7MmReTmpxaXFKUmlekkJtYkl+UqGuZkyJkramXlF+gl16kn1hUpFdQmhvJIGghDmOAxJEhwoYKgYApCA3CIGAPo4qWQgPcP2RhXoFAxH3/gZNwniGDpIA4GxCjgqEqEAA=");
				string s = Encoding.UTF8.GetString(bytes);
				MemoryStream dataStream = new MemoryStream(Encoding.UTF8.GetBytes(s));
				new Aspose.Email.License().SetLicense(dataStream);
			}
			catch
			{
			}
			try
			{
				byte[] bytes2 = Convert.FromBase64String("UEsCCAAAAAYAH2CcRwAAAAAAAAAAAAAAAAQAAABMX1guTElDUEsDBAoAAAAAAB9gnEcAAAAAAAAAAAAAAAACAAAATF2NDNsBAAAPAAAAUEsDBAoAAAAIAB9gnEciRAvsRwAAAF0AAAAJAAAATF1YLnhtbG55Z9RM8k7MmReTmpxaXFKUmlekkJtYkl+UqGuZkyJkramXlF+gl16kn1hUpFdQmhvJIGghDmOAxJEhwoYKgYApCA3CIGAPo4qWQgPcP2RhXoFAxH3/gZNwniGDpIA4GxCjgqEqEAA=");
				string s2 = Encoding.UTF8.GetString(bytes2);
				MemoryStream dataStream2 = new MemoryStream(Encoding.UTF8.GetBytes(s2));
				new Aspose.Words.License().SetLicense(dataStream2);
			}
			catch
			{
			}
		}

		/// <summary>
		/// Produces lowercase hex, two characters per byte, so an MD5 digest gives 32 characters.
		/// On error, e.g. null input, it logs the exception and returns "", which callers treat as
		/// failure.
		/// </summary>
		public string GetMD5Hash(byte[] byteInput)
		{
			string result;
			try
			{
				byte[] array = new MD5CryptoServiceProvider().ComputeHash(byteInput);
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < array.Length; i++)
				{
					stringBuilder.Append(array[i].ToString("x2"));
				}
				result = stringBuilder.ToString();
			}
			catch (Exception ex)
			{
				string text = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
				bool flag = LogDll.WriteErrorLog("|" + text + "\r\n");
				result = "";
			}
			return result;
		}

		/// <summary>
		/// The text is encoded as ASCII first, so every non-ASCII character is hashed as '?', and
		/// two strings that differ only in such characters hash alike.
		/// </summary>
		public string GetMD5Hash(string strInput)
		{
			string result;
			try
			{
				byte[] bytes = Encoding.ASCII.GetBytes(strInput);
				byte[] array = new MD5CryptoServiceProvider().ComputeHash(bytes);
				StringBuilder stringBuilder = new StringBuilder();
				for (int i = 0; i < array.Length; i++)
				{
					stringBuilder.Append(array[i].ToString("x2"));
				}
				result = stringBuilder.ToString();
			}
			catch (Exception ex)
			{
				string text = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
				bool flag = LogDll.WriteErrorLog("|" + text + "\r\n");
				result = "";
			}
			return result;
		}

		/// <summary>
		/// Returns the uppercase MD5 hex of the transformed address, or "" when hashing fails or
		/// the address is null. An empty address hashes zero bytes.
		/// </summary>
		public string GetEncryptedEmail(string strEmailAdd, int iHashCode)
		{
			string result;
			try
			{
				// The cast keeps the low 16 bits, e.g. 0x10041 gives 0x0041 and -1 gives 0xFFFF.
				char c = (char)iHashCode;
				int length = strEmailAdd.Length;
				char[] array = new char[length];
				for (int i = 0; i < length; i++)
				{
					int num = (int)strEmailAdd[i];
					// For key 0x41 and 'a' (0x61), the XOR gives 0x20, and newKeyChar is then
					// added; the cast to char wraps any sum above 0xFFFF.
					num ^= (int)c;
					num += ConstantsDll.newKeyChar;
					array[i] = (char)num;
				}
				byte[] bytes = Encoding.UTF8.GetBytes(array);
				string mD5Hash = this.GetMD5Hash(bytes);
				bool flag = mD5Hash.Length <= 0;
				if (flag)
				{
					result = "";
				}
				else
				{
					result = mD5Hash.ToUpper();
				}
			}
			catch (Exception ex)
			{
				string text = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
				bool flag2 = LogDll.WriteErrorLog("|" + text + "\r\n");
				result = "";
			}
			return result;
		}

		/// <summary>
		/// type 1 appends NINE24 then NINE25, and any other type appends NINE23 then NINE25. The
		/// return values of these appends are not checked.
		/// </summary>
		public bool ActivateLic(int iLicType, string em, string li, int type = 0)
		{
			string text = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + ConstantsDll.PRODUCTROOTDIR + "/" + ConstantsDll.PRODUCTNAMEDIR;
			string text2 = text + "/" + ConstantsDll.CONFIGFILE;
			bool flag = !File.Exists(text2);
			if (flag)
			{
				bool flag2 = this.CreateNewConfigFileWithLicKey(ConstantsDll.CONFIGFILE, iLicType, em, li) != 0;
				if (flag2)
				{
					return false;
				}
				bool flag3 = type == 1;
				if (flag3)
				{
					this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE24);
					this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE25);
				}
				else
				{
					this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE23);
					this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE25);
				}
			}
			else
			{
				int num = 1;
				string text3 = text2;
				string text4 = "";
				// In this branch config.dat exists, so the loop runs at least once. Names are
				// probed from config1.dat upward, e.g. if config.dat and config1.dat exist, text4
				// is "config2.dat".
				while (File.Exists(text3))
				{
					text4 = "config" + num.ToString() + ".dat";
					text3 = text + "/" + text4;
					num++;
				}
				// The numbered file gets only the header, licence type, email and key lines; no
				// NINE entries are appended to it.
				bool flag4 = this.CreateNewConfigFileWithLicKey(text4, iLicType, em, li) == 0;
				if (flag4)
				{
					try
					{
						// The old backup is removed first because File.Move throws when the
						// destination already exists.
						bool flag5 = File.Exists(text2 + ".old");
						if (flag5)
						{
							File.Delete(text2 + ".old");
						}
					}
					catch (Exception ex)
					{
						string text5 = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
						bool flag6 = LogDll.WriteErrorLog("|" + text5 + "\r\n");
						bool result = false;
						return result;
					}
					// The current config is kept as ".old", and the numbered file then takes the
					// config file's name.
					File.Move(text2, text2 + ".old");
					bool flag7 = !File.Exists(text2);
					if (flag7)
					{
						File.Move(text + "/" + text4, text2);
					}
					else
					{
						// This branch deletes the config file and rebuilds it in place, with the
						// NINE entries; the numbered file stays where it is.
						try
						{
							File.Delete(text2);
						}
						catch (Exception ex2)
						{
							string text6 = string.Format("Exception = {0}\nStack trace = {1}", ex2, "");
							bool flag8 = LogDll.WriteErrorLog("|" + text6 + "\r\n");
							bool result = false;
							return result;
						}
						bool flag9 = this.CreateNewConfigFileWithLicKey(ConstantsDll.CONFIGFILE, iLicType, em, li) == 0;
						if (flag9)
						{
							bool flag10 = type == 1;
							if (flag10)
							{
								this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE24);
								this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE25);
							}
							else
							{
								this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE23);
								this.AddEntryInToConfigFile(ConstantsDll.CONFIGFILE, ConstantsDll.NINE25);
							}
						}
						else
						{
							bool result = false;
							return result;
						}
					}
				}
			}
			return true;
		}

		/// <summary>
		/// Returns 0 on success, -1 if the header or the licence-type line cannot be written, and
		/// -2 on an exception. The email and key are appended after the type line without checking
		/// their results.
		/// </summary>
		public int CreateNewConfigFileWithLicKey(string strFile, int iLicType, string em, string li)
		{
			int result;
			try
			{
				bool flag = this.CreateConfigFile(strFile) != 0;
				if (flag)
				{
					result = -1;
				}
				else
				{
					// Types 0, 1 and 2 map to EVALLIC, ONEYEARLIC and LIFELIC; any other type
					// becomes FORMAT1 followed by the number, e.g. 5 gives FORMAT1 + "5".
					string text = ConstantsDll.FORMAT1 + iLicType;
					bool flag3 = iLicType == 0;
					if (flag3)
					{
						text = ConstantsDll.EVALLIC;
					}
					bool flag4 = iLicType == 1;
					if (flag4)
					{
						text = ConstantsDll.ONEYEARLIC;
					}
					else
					{
						bool flag5 = iLicType == 2;
						if (flag5)
						{
							text = ConstantsDll.LIFELIC;
						}
					}
					bool flag6 = this.AddEntryInToConfigFile(strFile, text) != 0;
					if (flag6)
					{
						result = -1;
					}
					else
					{
						int num = this.AddEntryInToConfigFile(strFile, em);
						this.AddEntryInToConfigFile(strFile, li);
						result = 0;
					}
				}
			}
			catch (Exception ex)
			{
				string text2 = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
				bool flag7 = LogDll.WriteErrorLog("|" + text2 + "\r\n");
				result = -2;
			}
			return result;
		}

		/// <summary>
		/// Directory.CreateDirectory also creates missing parent folders. FileMode.Create truncates
		/// an existing file, so earlier entries are lost and the file holds only the encrypted
		/// product-and-version header.
		/// </summary>
		public int CreateConfigFile(string strFileName)
		{
			try
			{
				string str = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + ConstantsDll.PRODUCTROOTDIR;
				bool flag = !Directory.Exists(str + "/" + ConstantsDll.PRODUCTNAMEDIR);
				if (flag)
				{
					Directory.CreateDirectory(str + "/" + ConstantsDll.PRODUCTNAMEDIR);
				}
				FileStream textFileHandle = new FileStream(str + "/" + ConstantsDll.PRODUCTNAMEDIR + "/" + strFileName, FileMode.Create, FileAccess.ReadWrite);
				StreamWriter streamWriter = new StreamWriter(textFileHandle);
				string value = Security.Encrypt(ConstantsDll.PRODUCTNAMEDIR + "_V1.0", ConstantsDll.ENC_DEC_KEY);
				streamWriter.WriteLine(value);
				// Closing the writer flushes its buffered text to the file.
				streamWriter.Close();
				textFileHandle.Close();
			}
			catch (Exception ex)
			{
				string text = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
				bool flag3 = LogDll.WriteErrorLog("|" + text + "\r\n");
				return -1;
			}
			return 0;
		}

		/// <summary>
		/// FileMode.Append creates a missing file but not a missing directory, so this relies on
		/// CreateConfigFile having made the folder. Each value is encrypted with ENC_DEC_KEY and
		/// written on its own line; returns 0 or -1.
		/// </summary>
		public int AddEntryInToConfigFile(string strFileName, string strData)
		{
			try
			{
				string str = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData) + "/" + ConstantsDll.PRODUCTROOTDIR;
				FileStream textFileHandle = new FileStream(str + "/" + ConstantsDll.PRODUCTNAMEDIR + "/" + strFileName, FileMode.Append, FileAccess.Write);
				StreamWriter streamWriter = new StreamWriter(textFileHandle);
				string value = Security.Encrypt(strData, ConstantsDll.ENC_DEC_KEY);
				streamWriter.WriteLine(value);
				streamWriter.Close();
				textFileHandle.Close();
			}
			catch (Exception ex)
			{
				string text = string.Format("Exception = {0}\nStack trace = {1}", ex, "");
				bool flag = LogDll.WriteErrorLog("|" + text + "\r\n");
				return -1;
			}
			return 0;
		}
	}
}
