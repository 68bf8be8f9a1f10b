/*
 * Turns an Aspose MAPI calendar item into a block of delimited text, splits address strings into
 * the To, Cc, Bcc and body-source lists, and collects distinct addresses from message bodies. It
 * also finds a Thunderbird profile folder and resolves destination mail folders through Microsoft
 * Graph. Each address method clears and refills one list field of the class, so a caller must read
 * that list before the next call to the same method. Folder resolution maps an mbox path to a
 * default folder, looks up its Graph id through a lock-guarded per-account cache, and otherwise
 * creates the path under the mailbox root. Most methods catch their own exceptions and log them
 * through LogDll.
 */
namespace MacMBoxExport
{
    #region Namespace
    using System;
    using System.IO;
    using System.Collections.Generic;
    using System.Text.RegularExpressions;

    using Aspose.Email.Mapi;

    using EmbeddedData;
    #endregion

    public partial class MailboxExporter
    {
        /// <summary>
        /// Builds the text field by field in a fixed order: subject, start, end, all-day, reminder,
        /// reminder file, then billing, category, location and mileage. Each field is wrapped in
        /// its own try, so one unreadable property leaves an empty field and later fields keep
        /// their positions.
        /// </summary>
        public string GetCalendarCSVString(MapiCalendar mapiMessageItem)
        {
            #region GetCalendarCSVString
            string strCSV = string.Empty;
            try
            {
                // The separator and line-break characters are read as integers from embedded data
                // and cast to char.
                char strSplitter = (char)EmbeddedBlob.ReadInt32(4425);
                char strNewLine = (char)EmbeddedBlob.ReadInt32(4429);
                /*subject*/
                try
                {
                    // Each field is written as separator, value, separator, line break, so the
                    // result holds one field per line rather than one row. The catch writes an
                    // empty wrapped pair so the field count stays fixed.
                    strCSV = strCSV + strSplitter.ToString() + mapiMessageItem.Subject + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*start date*/
                try
                {
                    // DateTime.ToString() with no format uses the current culture, so the date
                    // text depends on the machine's locale settings.
                    DateTime d = Convert.ToDateTime(mapiMessageItem.StartDate);
                    strCSV = strCSV + strSplitter.ToString() + d.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*end date*/
                try
                {
                    DateTime d = Convert.ToDateTime(mapiMessageItem.EndDate);
                    strCSV = strCSV + strSplitter.ToString() + d.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*all day*/
                try
                {
                    bool bol = mapiMessageItem.IsAllDay;
                    strCSV = strCSV + strSplitter.ToString() + bol.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*reminder*/
                try
                {
                    // The reminder flag is not written as a boolean. One of two embedded labels is
                    // chosen, depending on whether ReminderSet is true.
                    if (mapiMessageItem.ReminderSet)
                    {
                        strCSV = strCSV + strSplitter.ToString() + EmbeddedStringReader.ReadString(9678) + strSplitter.ToString() + strNewLine.ToString();
                    }
                    else
                    {
                        strCSV = strCSV + strSplitter.ToString() + EmbeddedStringReader.ReadString(9683) + strSplitter.ToString() + strNewLine.ToString();
                    }
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*reminder file*/
                try
                {
                    string str = mapiMessageItem.ReminderFileParameter;
                    strCSV = strCSV + strSplitter.ToString() + str + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                // Two extra line breaks follow the reminder-file field, leaving blank lines
                // between the first six fields and the last four.
                strCSV = strCSV + strNewLine.ToString();
                strCSV = strCSV + strNewLine.ToString();
                /*billing*/
                try
                {
                    string str = mapiMessageItem.Billing;
                    strCSV = strCSV + strSplitter.ToString() + str + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*categories*/
                try
                {
                    string[] strArr = mapiMessageItem.Categories;
                    // Only one category is written, at an index read from embedded data. A null or
                    // too-short array throws here, and the catch writes an empty field.
                    strCSV = strCSV + strSplitter.ToString() + strArr[EmbeddedBlob.ReadInt32(4641)] + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*location*/
                try
                {
                    string str = mapiMessageItem.Location;
                    strCSV = strCSV + strSplitter.ToString() + str + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
                /*milage*/
                try
                {
                    string str = mapiMessageItem.Mileage;
                    strCSV = strCSV + strSplitter.ToString() + str + strSplitter.ToString() + strNewLine.ToString();
                }
                catch
                {
                    strCSV = strCSV + strSplitter.ToString() + strSplitter.ToString() + strNewLine.ToString();
                }
            }
            catch
            {
            }
            // If the outer try fails, for instance while reading the separator characters,
            // whatever text was built so far is returned, possibly empty.
            return strCSV;
            #endregion
        }

        /// <summary>
        /// Splits the string from its end. Each search finds the last separator, takes the text
        /// after it, then cuts the string at that point. For "a S b S c" with separator S, the list
        /// is filled as c, b, a, so entries end up in reverse order. ToList is cleared first, so a
        /// failure leaves it empty or partly filled, and the error is logged.
        /// </summary>
        public void ToEmailAddress(string str)
        {
            #region ToEmailAddress
            try
            {
                ToList.Clear();
                string strValue = str;
                int nPos = EmbeddedBlob.ReadInt32(4701);
                nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                while (nPos != EmbeddedBlob.ReadInt32(4709))
                {
                    // The tail starts an embedded offset past the separator position, which skips
                    // the separator itself.
                    string strNewVal = strValue.Substring(nPos + EmbeddedBlob.ReadInt32(4705));
                    ToList.Add(strNewVal);
                    // Cutting the string at the separator makes the next LastIndexOf find the
                    // previous separator, so the loop moves toward the start of the string.
                    strValue = strValue.Remove(nPos);
                    nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                }
                // The remaining head is added last. This is the text before the first separator,
                // or the whole string when there is none. A null input throws on LastIndexOf and
                // is only logged.
                ToList.Add(strValue);
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format(EmbeddedStringReader.ReadString(135), ex);
                LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + strErrorMessage + EmbeddedStringReader.ReadString(9690));
            }
            #endregion
        }
        /// <summary>
        /// Same reverse splitting as ToEmailAddress, but it fills CcList.
        /// </summary>
        public void CcEmailAddress(string str)
        {
            #region CcEmailAddress
            try
            {
                CcList.Clear();
                string strValue = str;
                int nPos = EmbeddedBlob.ReadInt32(4713);
                nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                while (nPos != EmbeddedBlob.ReadInt32(4721))
                {
                    string strNewVal = strValue.Substring(nPos + EmbeddedBlob.ReadInt32(4717));
                    CcList.Add(strNewVal);
                    strValue = strValue.Remove(nPos);
                    nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                }
                CcList.Add(strValue);
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format(EmbeddedStringReader.ReadString(135), ex);
                bool bol = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + strErrorMessage + EmbeddedStringReader.ReadString(9709));
            }
            #endregion
        }
        /// <summary>
        /// Same reverse splitting as ToEmailAddress, but it fills BodyListSource.
        /// </summary>
        public void BodyEmailAddress(string str)
        {
            #region BodyEmailAddress
            try
            {
                BodyListSource.Clear();
                string strValue = str;
                int nPos = EmbeddedBlob.ReadInt32(4725);
                nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                while (nPos != EmbeddedBlob.ReadInt32(4733))
                {
                    string strNewVal = strValue.Substring(nPos + EmbeddedBlob.ReadInt32(4729));
                    BodyListSource.Add(strNewVal);
                    strValue = strValue.Remove(nPos);
                    nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                }
                BodyListSource.Add(strValue);
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format(EmbeddedStringReader.ReadString(135), ex);
                bool bol = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + strErrorMessage + EmbeddedStringReader.ReadString(9728));
            }
            #endregion
        }
        /// <summary>
        /// Same reverse splitting as ToEmailAddress, but it fills BccList.
        /// </summary>
        public void BccEmailAddress(string str)
        {
            #region BccEmailAddress
            try
            {
                BccList.Clear();
                string strValue = str;
                int nPos = EmbeddedBlob.ReadInt32(4737);
                nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                while (nPos != EmbeddedBlob.ReadInt32(4745))
                {
                    string strNewVal = strValue.Substring(nPos + EmbeddedBlob.ReadInt32(4741));
                    BccList.Add(strNewVal);
                    strValue = strValue.Remove(nPos);
                    nPos = strValue.LastIndexOf(EmbeddedStringReader.ReadString(6612));
                }
                BccList.Add(strValue);
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format(EmbeddedStringReader.ReadString(135), ex);
                bool bol = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + strErrorMessage + EmbeddedStringReader.ReadString(9728));
            }
            #endregion
        }
        /// <summary>
        /// Refills BodyList with the distinct addresses that BodyEmailRegex matches in the body, in
        /// the order they first appear. The returned flag comes from embedded data, with separate
        /// values for an empty body, a completed scan and an exception.
        /// </summary>
        public bool GetEmailFromMessageBody(String body)
        {
            #region GetEmailFromMessageBody
            try
            {
                BodyList.Clear();
                if (string.IsNullOrEmpty(body))
                {
                    return EmbeddedBlob.ReadInt32(4749) != 0;
                }

                // Comparison ignores case, so addresses that differ only in letter case are kept
                // once, in the spelling that appears first.
                HashSet<string> seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
                foreach (System.Text.RegularExpressions.Match match in BodyEmailRegex.Matches(body))
                {
                    string candidate = match.Value;
                    // A two-character trim set is rebuilt for each match. It strips those
                    // characters from both ends of the match.
                    char[] emailTrimChars = new char[EmbeddedBlob.ReadInt32(4753)];
                    emailTrimChars[EmbeddedBlob.ReadInt32(4757)] = (char)EmbeddedBlob.ReadInt32(4761);
                    emailTrimChars[EmbeddedBlob.ReadInt32(4765)] = (char)EmbeddedBlob.ReadInt32(4769);
                    string email = candidate.Trim(emailTrimChars);
                    // Because && short-circuits, an address too short to pass the embedded length
                    // limit is never added to the seen set.
                    if (email.Length > EmbeddedBlob.ReadInt32(4773) && seen.Add(email))
                    {
                        BodyList.Add(email);
                    }
                }

                return EmbeddedBlob.ReadInt32(4777) != 0;
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format(EmbeddedStringReader.ReadString(135), ex);
                LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + strErrorMessage + EmbeddedStringReader.ReadString(9747));
                return EmbeddedBlob.ReadInt32(4781) != 0;
            }
            #endregion
        }
        /// <summary>
        /// Returns an embedded default path unless a profile folder is found. In that case it
        /// returns the folder's full path with an embedded suffix appended.
        /// </summary>
        public string FindThunderbirdPath()
        {
            #region FindThunderbirdPath
            string path = EmbeddedStringReader.ReadString(9774);
            try
            {
                string strFolderPath;
                string str2 = string.Empty;
                // The base directory comes from an Environment.SpecialFolder value read from
                // embedded data.
                string thunderbirdPath = Environment.GetFolderPath((Environment.SpecialFolder)EmbeddedBlob.ReadInt32(4785));
                strFolderPath = thunderbirdPath;
                strFolderPath = strFolderPath + EmbeddedStringReader.ReadString(9793);
                try
                {
                    String profilesIni = thunderbirdPath;
                    profilesIni = profilesIni + EmbeddedStringReader.ReadString(9852);
                    // Reads the profiles file, discards its first line and keeps the second, with
                    // an embedded substring removed. A missing file or a one-line file causes an
                    // exception, because ReadLine returns null there. The inner catch then leaves
                    // str2 empty.
                    using (StreamReader sr = new StreamReader(profilesIni))
                    {
                        String line = sr.ReadLine();
                        str2 = sr.ReadLine();
                        str2 = str2.Replace(EmbeddedStringReader.ReadString(9919), "");
                    }
                }
                catch
                {
                }
                DirectoryInfo root = new DirectoryInfo(strFolderPath);
                string destinationStrPath = string.Empty;
                bool profileFound = false;
                // The named profile is used only when its directory exists and the name is longer
                // than an embedded minimum. With an empty str2 this test combines the base folder
                // with the separator alone, and the length check then rejects it.
                if (System.IO.Directory.Exists(strFolderPath + EmbeddedStringReader.ReadString(3525) + str2))
                {
                    if (str2.Length > EmbeddedBlob.ReadInt32(4789))
                    {
                        destinationStrPath = strFolderPath + EmbeddedStringReader.ReadString(3525) + str2;
                        profileFound = true;
                    }
                }
                if (!profileFound)
                {
                    // Fallback: takes the first subdirectory whose name ends with an embedded
                    // suffix. Enumeration order comes from the file system and is not sorted. A
                    // missing root folder throws here, and the outer catch returns the default
                    // path.
                    foreach (DirectoryInfo dir in root.EnumerateDirectories())
                    {
                        if (dir.Name.EndsWith(EmbeddedStringReader.ReadString(9954)))
                        {
                            destinationStrPath = dir.FullName;
                            break;
                        }
                    }
                }
                // An empty result from both searches keeps the default path.
                if (destinationStrPath.Length > EmbeddedBlob.ReadInt32(4793))
                {
                    destinationStrPath = destinationStrPath + EmbeddedStringReader.ReadString(9971);
                    path = destinationStrPath;
                }
                return path;
            }
            catch (Exception ex)
            {
                string strErrorMessage = string.Format(EmbeddedStringReader.ReadString(135), ex);
                bool bol = LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + strErrorMessage + EmbeddedStringReader.ReadString(10010));
                return path;
            }
            #endregion
        }

        /// <summary>
        /// Prefixes the signed-in account's home identifier so that cached folder ids from
        /// different accounts never collide. A missing link in the result chain gives an empty
        /// prefix.
        /// </summary>
        private static string FolderCacheKey(string path)
        {
            string accountId = ConstantsDll.resultTar?.Account?.HomeAccountId?.Identifier ?? string.Empty;
            return accountId + EmbeddedStringReader.ReadString(10037) + path;
        }

        /// <summary>
        /// Delegates to CreateFolderPathUnder, using the literal root id "msgfolderroot" and an
        /// empty well-known name.
        /// </summary>
        public string CreateFolderOut(String dir)
        {
            return CreateFolderPathUnder("msgfolderroot", string.Empty, dir);
        }

        /// <summary>
        /// When the mbox path maps to a default folder whose Graph id can be resolved, returns that
        /// id, or creates the remaining subpath under it. When the id cannot be resolved, the
        /// folder's display name is joined onto the subpath and the result is created under the
        /// root. An unmapped path uses the subpath from MapToDefault, or an embedded fallback name
        /// when that subpath is empty.
        /// </summary>
        public string CreateDefaultFolderOut(string folderPath)
        {
            string subPath;
            DefaultMailFolder def = MboxFolderMapping.MapToDefault(folderPath, out subPath);
            if (def != DefaultMailFolder.None)
            {
                string wellKnown = MboxFolderMapping.WellKnownName(def);
                string wellKnownId = GetWellKnownFolderId(wellKnown);
                if (!string.IsNullOrEmpty(wellKnownId))
                {
                    if (!string.IsNullOrEmpty(subPath))
                    {
                        return CreateFolderPathUnder(wellKnownId, wellKnown, subPath);
                    }
                    return wellKnownId;
                }
                subPath = MboxFolderMapping.JoinFolderPath(MboxFolderMapping.DisplayName(def), subPath);
            }

            return CreateFolderOut(string.IsNullOrEmpty(subPath) ? EmbeddedStringReader.ReadString(10040) : subPath);
        }

        /// <summary>
        /// Resolves a well-known folder name to its Graph id and caches the id under a per-account
        /// key. The cache is checked and written under folderIdCacheLock, but the Graph request
        /// runs outside the lock. Two threads may therefore both query, and the later write
        /// replaces the earlier one with the same key.
        /// </summary>
        private string GetWellKnownFolderId(string wellKnown)
        {
            string cacheKey = FolderCacheKey(EmbeddedStringReader.ReadString(10051) + wellKnown);
            lock (folderIdCacheLock)
            {
                string cachedFolderId;
                if (folderIdCache.TryGetValue(cacheKey, out cachedFolderId))
                {
                    return cachedFolderId;
                }
            }

            try
            {
                // Blocks on the asynchronous retry wrapper with GetAwaiter().GetResult(), so the
                // calling thread waits for the request to finish. The Select parameter limits the
                // response to one embedded field name.
                var folder = ExecuteGraphWithRetryAsync(
                    () => GetGraphClient().Users[EmbeddedStringReader.ReadString(137910)].MailFolders[wellKnown].GetAsync(reqConfig =>
                    {
                        reqConfig.QueryParameters.Select = new[] { EmbeddedStringReader.ReadString(116497) };
                    }),
                    EmbeddedStringReader.ReadString(10054)).GetAwaiter().GetResult();

                // Only a non-empty id is cached, so a failed or empty lookup is tried again on the
                // next call.
                if (folder != null && !string.IsNullOrEmpty(folder.Id))
                {
                    lock (folderIdCacheLock)
                    {
                        folderIdCache[cacheKey] = folder.Id;
                    }
                    return folder.Id;
                }
            }
            catch (Exception ex)
            {
                LogDll.WriteErrorLog(EmbeddedStringReader.ReadString(176) + string.Format(ConstantsDll.TWELVE, ex) + EmbeddedStringReader.ReadString(10075) + wellKnown + EmbeddedStringReader.ReadString(10116));
            }

            // An empty string tells CreateDefaultFolderOut to fall back to creating the folder
            // under the root.
            return string.Empty;
        }
    }
}
