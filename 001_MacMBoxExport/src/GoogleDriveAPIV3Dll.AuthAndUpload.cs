/*
 * Signs in to Google Drive through OAuth, builds the Drive client and copies exported files from
 * the local output tree into a matching folder tree on Drive. getCredential stores a user
 * credential that createDriveService wraps into a client and publishes in
 * ConstantsDll.driveServiceG. upload, createFolderToDrive and uploadFile all call Drive through
 * that shared field, so they depend on it being set. upload walks either the whole output folder
 * or a supplied file list. For each file it resolves the local directory to a Drive folder id
 * through createFolderToDrive, sends the file with uploadFile, then deletes the local copy or
 * renames it with a .NOK suffix.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Threading;
using System.Threading.Tasks.Sources;
using System.Security.Principal;
using System.Runtime.Serialization.Json;
using Google.Apis.Drive.v3.Data;
using Google.Apis.Auth.OAuth2;
using Google.Apis.Drive.v3;
using Google.Apis.Services;
using Google.Apis.Util.Store;
using File = System.IO.File;
using HeyRed.Mime;

namespace MacMBoxExport
{
    public partial class GoogleDriveAPIV3Dll
    {
        /// <summary>
        /// Signature for status callbacks; upload passes short text through it, such as the success
        /// message sent after each uploaded file in list mode.
        /// </summary>
        public delegate void MessageToService1(string Status);

        /// <summary>
        /// Backing delegate for the UpdateStatusMessageToMainApp1 event; upload invokes it directly
        /// instead of going through the event.
        /// </summary>
        private static MessageToService1 hr;
        /// <summary>
        /// Mirrors the shared copy in ConstantsDll.driveServiceG; every Drive call in this class
        /// goes through the shared copy, not this field.
        /// </summary>
        static DriveService driveService;
        /// <summary>
        /// Set by getCredential and used by createDriveService as the HTTP initializer, so Drive
        /// requests carry the signed-in user's token.
        /// </summary>
        static UserCredential credential;
        /// <summary>
        /// The DriveFile scope gives access only to files the app created or opened, so the
        /// listings in createFolderToDrive see the folders this app made rather than the user's
        /// whole Drive.
        /// </summary>
        static string[] Scopes = { DriveService.Scope.DriveFile };
        static string applicationName = ConstantsDll.PRODUCTNAMEFORIMAGE1;
        /// <summary>
        /// Files handled in the current upload call; upload resets it to zero, and while it is zero
        /// the next file always triggers a folder lookup.
        /// </summary>
        static int iIndexFile = 0;
        public static void Start()
        {

        }

        /// <summary>
        /// Add and remove use a compare-and-swap loop instead of a lock. Each pass builds the new
        /// delegate from a snapshot of hr and retries if another thread replaced hr before the
        /// exchange, so concurrent subscriptions are not lost.
        /// </summary>
        public static event MessageToService1 UpdateStatusMessageToMainApp1
        {
            add
            {
                MessageToService1 _hr;
                MessageToService1 handler =hr;
                MessageToService1 Willneedhandler;

                do
                {
                    _hr = handler;
                    Willneedhandler = (MessageToService1)Delegate.Combine(_hr, value);
                    handler = Interlocked.CompareExchange(ref hr, Willneedhandler, _hr);
                }
                while (handler != _hr);
            }
            remove
            {
                MessageToService1 _hr;
                MessageToService1 handler = hr;
                MessageToService1 Willneedhandler;
                do
                {
                    _hr = handler;
                    Willneedhandler = (MessageToService1)Delegate.Remove(_hr, value);
                    handler = Interlocked.CompareExchange(ref hr, Willneedhandler, _hr);
                }
                while (handler != _hr);
            }
        }
        public static bool GetAuth()
        {
            // Returns the outcome of GoogleDriveConnection unchanged.
            return GoogleDriveConnection();

        }

        /// <summary>
        /// Gets an OAuth user credential and stores it in the static credential field. When
        /// authorization throws, it logs the error and returns false without assigning credential,
        /// so any earlier value stays in place.
        /// </summary>
        private static bool getCredential()
        {
            try
            {
                // Path of an optional client-secrets file under the roaming application-data
                // folder, built from ConstantsDll segments joined by ConstantsDll.TEN.
                String secretDir = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData) + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.CredFile;
                // The app's own Google client (as the Gmail sign-ins use) when no credentials file is there
                ClientSecrets secrets = File.Exists(secretDir) ? GoogleClientSecrets.FromFile(secretDir).Secrets : new ClientSecrets { ClientId = ConstantsDll.GCID, ClientSecret = ConstantsDll.GCS };

                // Both branches of the conditional produce an object, so this check fails only if
                // the Secrets loaded from the file are null.
                if (secrets != null)
                {
                    try
                    {
                        {
                            // the token folder whose files DestPopupAuthClick keeps per profile
                            String dir1 = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + ConstantsDll.TEN + ConstantsDll.PRODUCTROOTDIR + ConstantsDll.TEN + ConstantsDll.PRODUCTNAMEDIR + ConstantsDll.TEN + ConstantsDll.TokFile;

                            // Gives the sign-in one minute. If consent is not finished by then,
                            // the token is cancelled, .Result throws, and the inner catch logs and
                            // returns false.
                            var cts = new CancellationTokenSource(new TimeSpan(0, 1, 0));
                            // Blocks on the async call. FileDataStore with true treats dir1 as a
                            // full path, and a token saved there under the key "user" is reused,
                            // so later runs normally skip the browser prompt.
                            credential = GoogleWebAuthorizationBroker.AuthorizeAsync(
                                                           secrets,
                                                           Scopes,
                                                           "user",
                                                           cts.Token,
                                                           new FileDataStore(dir1, true), null).Result;


                        }
                        return true;
                    }
                    catch (Exception ex)
                    {
                        // Any failure of the authorization itself ends here, including the
                        // one-minute cancellation surfacing from .Result, and is reported as
                        // false.
                        string strMessage = String.Format(ConstantsDll.MessageFormat1, ex);
                        bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + strMessage + ConstantsDll.MBOXEXTRACTERROR35);

                        return false;
                    }
                }
                else
                {
                    return false;

                }
            }
            catch (Exception ex)
            {
                // Catches failures before authorization starts, such as an unreadable or malformed
                // secrets file. They are logged with the same error code as the inner catch.
                string strMessage = String.Format(ConstantsDll.MessageFormat1, ex);
                LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + strMessage + ConstantsDll.MBOXEXTRACTERROR35);

                return false;
            }



        }

        /// <summary>
        /// Wraps the stored credential in a DriveService and publishes it for the other methods. It
        /// must run after getCredential has set credential, or the client is built without the
        /// user's credential.
        /// </summary>
        private static bool createDriveService()
        {// Create Drive API service.
            try
            {
                driveService = new DriveService(new Google.Apis.Services.BaseClientService.Initializer()
                {
                    HttpClientInitializer = credential,
                    ApplicationName = applicationName,
                });

                ConstantsDll.driveServiceG = driveService;

                return true;
            }

            catch (Exception ex)
            {
                string strMessage = String.Format(ConstantsDll.MessageFormat1, ex);
                bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + strMessage + ConstantsDll.MBOXEXTRACTERROR36);
                return false;
            }


        }

        /// <summary>
        /// Uploads pending files and returns true whenever it returns. Per-file errors are logged
        /// and the loop moves on, so failures never show in the result. Full-scan mode runs when
        /// iLastUpload is 0 or lUploadFiles is empty; otherwise only the listed paths are sent.
        /// </summary>
        public static bool upload()
        {
            string strDestPathToDrive = "";
            string fileId = "";
            string strFileDir = "";   // the saved folder whose Drive folder fileId is
            if (ConstantsDll.iLastUpload == 0 || ConstantsDll.lUploadFiles.Count == 0) // no list of files: all the saved ones
            {
                // Lazy, recursive enumeration of every file under PathForDropBox, consumed one
                // file at a time by the loop below.
                var MultiFilesToUploadPath = System.IO.Directory.EnumerateFiles(ConstantsDll.PathForDropBox, "*.*", System.IO.SearchOption.AllDirectories);
                iIndexFile = 0;
                ConstantsDll.dProgress = 0;
                // Successful uploads in this call; only this branch tracks it, for the cap below.
                int iactFileIndex = 0;
                foreach (string currentFile in MultiFilesToUploadPath)
                {
                    // Counts every file visited, uploaded or not, including the file that ends a
                    // capped run.
                    ConstantsDll.iFileIndexForProgress = ConstantsDll.iFileIndexForProgress + 1;
                    // With strProdTypeG "1", the run stops after three successful uploads. The
                    // fourth file visited returns true before any work, so it and the rest stay on
                    // disk.
                    if (ConstantsDll.strProdTypeG == "1" && iactFileIndex >= 3)
                    {
                        return true;
                    }
                    try
                    {
                        // The Drive folder lookup is cached. A file from the same directory as the
                        // previous one reuses fileId, while the first file or a new directory
                        // triggers a fresh createFolderToDrive call.
                        if (iIndexFile == 0 || Path.GetDirectoryName(currentFile) != strFileDir)
                        {
                            try
                            {
                                FileInfo fi = new FileInfo(currentFile);
                                strFileDir = fi.DirectoryName;
                                // Strips strDestRoot by length, not by matching text. With
                                // strDestRoot "C:\Out" (6 chars) and directory "C:\Out\Box1", the
                                // result is "\Box1". A directory shorter than the root makes
                                // Remove throw, and the catch logs it and skips the file.
                                strDestPathToDrive = fi.DirectoryName.Remove(0, ConstantsDll.strDestRoot.Length);

                                // The branch on PRODUCTROOTDIR picks which fixed prefix becomes
                                // the top Drive folder of the uploaded tree.
                                if (ConstantsDll.PRODUCTROOTDIR == "22222")
                                {
                                    strDestPathToDrive = @"TalsaTixExport" + strDestPathToDrive;
                                }
                                else
                                {
                                    strDestPathToDrive = @"IxviTraExport" + strDestPathToDrive;
                                }


                                fileId = createFolderToDrive(strDestPathToDrive);

                                // A null id means the folder walk hit an error that escaped its
                                // inner handlers; the file is skipped and left on disk unchanged.
                                if (fileId == null)
                                {
                                    continue;
                                }

                            }
                            catch (Exception e)
                            {
                                String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                                LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR1);
                                continue;
                            }
                        }


                        try
                        {
                            // A null result from uploadFile marks failure, and the file is kept
                            // but renamed with .NOK. On success the file counts toward the cap and
                            // is deleted locally.
                            if (ConstantsDll.PRODUCTROOTDIR == "22222")
                            {
                                if (uploadFile(currentFile, fileId, @"Uploaded by TalsaTix") == null)
                                {
                                    File.Move(currentFile, currentFile + ".NOK");
                                }
                                else
                                {
                                    iactFileIndex = iactFileIndex + 1;
                                    File.Delete(currentFile);
                                }
                            }
                            else
                            {
                                if (uploadFile(currentFile, fileId, @"Uploaded by IxviTra") == null)
                                {
                                    File.Move(currentFile, currentFile + ".NOK");
                                }
                                else
                                {
                                    iactFileIndex = iactFileIndex + 1;
                                    File.Delete(currentFile);
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                            bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR37);
                            continue;
                        }
                        // Reached only when the upload step did not throw, whether the file was
                        // uploaded or renamed.
                        iIndexFile = iIndexFile + 1;
                    }
                    catch (Exception e)
                    {
                        String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                        bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR38);
                    }

                }
            }
            else
            {

                // List mode keeps the same per-directory folder caching as the scan, but has no
                // upload cap. It also sends a status message after each success.
                iIndexFile = 0;
                ConstantsDll.dProgress = 0;
                foreach (string currentFile in ConstantsDll.lUploadFiles)
                {
                    ConstantsDll.iFileIndexForProgress = ConstantsDll.iFileIndexForProgress + 1;
                    try
                    {
                        if (iIndexFile == 0 || Path.GetDirectoryName(currentFile) != strFileDir)
                        {
                            try
                            {
                                FileInfo fi = new FileInfo(currentFile);
                                strFileDir = fi.DirectoryName;
                                strDestPathToDrive = fi.DirectoryName.Remove(0, ConstantsDll.strDestRoot.Length);
                                if (ConstantsDll.PRODUCTROOTDIR == "22222")
                                {
                                    strDestPathToDrive = @"TalsaTixExport" + strDestPathToDrive;
                                }
                                else
                                {
                                    strDestPathToDrive = @"IxviTraExport" + strDestPathToDrive;

                                }

                                fileId = createFolderToDrive(strDestPathToDrive);

                                if (fileId == null)
                                {
                                    continue;
                                }

                            }
                            catch (Exception e)
                            {
                                String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                                LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR2);
                                continue;
                            }
                        }


                        try
                        {
                            if (ConstantsDll.PRODUCTROOTDIR == "22222")
                            {
                                if (uploadFile(currentFile, fileId, @"Uploaded by TalsaTix") == null)
                                {
                                    File.Move(currentFile, currentFile + ".NOK");
                                }
                                else
                                {

                                    File.Delete(currentFile);
                                    // Notifies subscribers of each successful file through the
                                    // event's backing delegate.
                                    hr("Upload Succeeded");
                                }
                            }
                            else
                            {
                                if (uploadFile(currentFile, fileId, @"Uploaded by IxviTra") == null)
                                {
                                    File.Move(currentFile, currentFile + ".NOK");
                                }
                                else
                                {

                                    File.Delete(currentFile);
                                    hr("Upload Succeeded");
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                            bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR39);
                            continue;
                        }
                        iIndexFile = iIndexFile + 1;

                        File.Delete(currentFile);

                    }
                    catch (Exception e)
                    {
                        String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                        bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR40);
                    }

                }
            }

            return true;
        }

        /// <summary>
        /// Resolves a path to a Drive folder id one segment at a time, starting at the Drive root
        /// and creating any segment not found. For segments P, a and b joined by the separator,
        /// pass one finds or creates P under the root and pass two a under P. The last pass, where
        /// IndexOf gives -1, handles b under a and returns b's id. Returns null only when an
        /// exception escapes the inner handlers.
        /// </summary>
        public static string createFolderToDrive(string folderName)
        {
            try
            {
                // While folderId still equals ConstantsDll.BaseFolder, queries list root children
                // and new folders get no Parents, which places them in the root.
                string folderId = ConstantsDll.BaseFolder;

                string folderNameDrive = folderName;
                // Leading separators are removed so the first segment is not empty.
                folderNameDrive = folderNameDrive.TrimStart(ConstantsDll.TEN[0]);


                // Any non-zero start enters the loop; after that, index holds the position of the
                // next separator. The loop normally ends through the break in the last-segment
                // branch.
                int index = 54;
                while (index != 0)
                {
                    index = folderNameDrive.IndexOf(ConstantsDll.TEN[0]);

                    // -1 means no separator remains, so folderNameDrive is the final segment: find
                    // or create it under folderId, then stop.
                    if (index == -1)
                    {
                        var lastListRequest = ConstantsDll.driveServiceG.Files.List();

                        Boolean lastFound = false;

                        try
                        {
                            // Up to 1000 entries per page. The do-while below follows
                            // NextPageToken until it is empty, so every child is collected before
                            // matching.
                            lastListRequest.PageSize = 1000;
                            if (folderId == ConstantsDll.BaseFolder)
                            {
                                // "'root' in parents" lists only direct children of My Drive;
                                // trashed items are excluded so a deleted folder is not matched.
                                lastListRequest.Q = string.Format("'root' in parents and trashed = false");
                            }
                            else
                            {
                                lastListRequest.Q = String.Format("'{0}'in parents and trashed = false", folderId);
                            }

                            // nextPageToken has to be in Fields or the response would omit it and
                            // paging would stop after the first page.
                            lastListRequest.Fields = "nextPageToken, files(id, name, parents,permissions,description)";
                        }
                        catch (Exception e)
                        {
                            String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                            LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR41);
                        }
                        IList<Google.Apis.Drive.v3.Data.File> lastFiles = new List<Google.Apis.Drive.v3.Data.File>();
                        do
                        {
                            // Unlike the listing for intermediate segments, this call has no try
                            // of its own. An error here reaches the outer catch and the method
                            // returns null.
                            var lastResult = lastListRequest.Execute();
                            if (lastResult.Files != null)
                            {
                                foreach (var f in lastResult.Files)
                                {
                                    lastFiles.Add(f);
                                }
                            }
                            lastListRequest.PageToken = lastResult.NextPageToken;
                        }
                        while (!string.IsNullOrEmpty(lastListRequest.PageToken));

                        try
                        {
                            if (lastFiles != null && lastFiles.Count > 0)
                            {
                                foreach (var file in lastFiles)
                                {
                                    // Matches by exact name. The query does not filter on the
                                    // folder MIME type, so the first listed child with that name
                                    // is taken.
                                    if (file.Name == folderNameDrive)
                                    {
                                        folderId = file.Id;
                                        lastFound = true;
                                        break;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                            bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR42);
                        }

                        // Found: folderId already holds the final folder's id.
                        if (lastFound)
                            break;

                        try
                        {
                            Google.Apis.Drive.v3.Data.File lastFolder = new Google.Apis.Drive.v3.Data.File();
                            lastFolder.Name = folderNameDrive;
                            if (ConstantsDll.PRODUCTROOTDIR == "22222")
                            {
                                lastFolder.Description = "MBOXSTR TalsaTix";
                            }
                            else
                            {
                                lastFolder.Description = "MBOXSTR IxviTra";
                            }

                            // This MIME type makes Drive create a folder rather than an empty
                            // file.
                            lastFolder.MimeType = "application/vnd.google-apps.folder";
                            if (folderId != ConstantsDll.BaseFolder)
                            {
                                lastFolder.Parents = new List<string>()
                                     {
                                    folderId
                                 };
                            }
                            var lastRequest = ConstantsDll.driveServiceG.Files.Create(lastFolder);

                            // Only the id is requested back, and it becomes the result. If the
                            // create throws, folderId keeps the parent's id, which is then
                            // returned.
                            lastRequest.Fields = "id";
                            folderId = lastRequest.Execute().Id;
                        }
                        catch (Exception e)
                        {
                            String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                            bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR43);
                        }
                        break;
                    }
                    // Intermediate segment: the text before the separator.
                    String foldname = folderNameDrive.Substring(0, index);

                    var listRequest = ConstantsDll.driveServiceG.Files.List();

                    Boolean found = false;
                    listRequest.PageSize = 1000;

                    try
                    {
                        if (folderId == ConstantsDll.BaseFolder)
                        {
                            listRequest.Q = string.Format("'root' in parents and trashed = false");
                        }
                        else
                        {
                            listRequest.Q = String.Format("'{0}'in parents and trashed = false", folderId);
                        }

                        listRequest.Fields = "nextPageToken, files(id, name, parents,permissions,description)";
                    }
                    catch (Exception e)
                    {
                        String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                        LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR41);
                    }

                    // A listing error here is logged and leaves found false, so the code goes on
                    // to create a new folder with this name.
                    try
                    {
                        IList<Google.Apis.Drive.v3.Data.File> files = new List<Google.Apis.Drive.v3.Data.File>();
                        do
                        {
                            var result = listRequest.Execute();
                            if (result.Files != null)
                            {
                                foreach (var f in result.Files)
                                {
                                    files.Add(f);
                                }
                            }
                            listRequest.PageToken = result.NextPageToken;
                        }
                        while (!string.IsNullOrEmpty(listRequest.PageToken));
                        if (files != null && files.Count > 0)
                        {
                            foreach (var file in files)
                            {
                                if (file.Name == foldname)
                                {
                                    folderId = file.Id;
                                    found = true;
                                    break;
                                }
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                        bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR42);
                    }

                    if (!found)
                    {
                        try
                        {

                            Google.Apis.Drive.v3.Data.File parent = new Google.Apis.Drive.v3.Data.File();
                            parent.Name = foldname;
                            if (ConstantsDll.PRODUCTROOTDIR == "22222")
                            {
                                parent.Description = "MBOXSTR TalsaTix";
                            }
                            else
                            {
                                parent.Description = "MBOXSTR IxviTra";
                            }

                            parent.MimeType = "application/vnd.google-apps.folder";
                            if (folderId != ConstantsDll.BaseFolder)
                            {
                                parent.Parents = new List<string>()
                                     {
                                    folderId
                                 };
                            }
                            var request = ConstantsDll.driveServiceG.Files.Create(parent);

                            request.Fields = "id";
                            folderId = request.Execute().Id;

                        }
                        catch (Exception e)
                        {
                            String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                            bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR43);
                        }

                    }

                    // Drops the segment and its separator so the next pass sees the rest. For
                    // example, index 4 removes five characters.
                    folderNameDrive = folderNameDrive.Remove(0, index + 1);
                }

                return folderId;


            }

            catch (Exception ex)
            {
                string strMessage = String.Format(ConstantsDll.MessageFormat1, ex);
                LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + strMessage + ConstantsDll.MBOXEXTRACTERROR44);
                return null;
            }


        }
        /// <summary>
        /// Uploads one local file into the Drive folder whose id is parent. It returns the created
        /// file's metadata, holding only its id, or null when the file does not exist or any step
        /// fails; upload treats null as failure.
        /// </summary>
        public static Google.Apis.Drive.v3.Data.File uploadFile(string uploadFile, String parent, String _descrp = "Uploaded by TalsaTix")
        {
            if (System.IO.File.Exists(uploadFile))
            {
                try
                {
                    Google.Apis.Drive.v3.Data.File body = new Google.Apis.Drive.v3.Data.File();
                    body.Name = System.IO.Path.GetFileName(uploadFile);
                    body.Description = _descrp;
                    // The MIME type comes from the file extension through the HeyRed.Mime map. The
                    // same lookup also sets the content type of the upload request.
                    body.MimeType = HeyRed.Mime.MimeTypesMap.GetMimeType(uploadFile);
                    body.Parents = new List<string>() { parent };

                    // The whole file is read into memory and sent from a MemoryStream, so memory
                    // use grows with file size.
                    Byte[] byteArray = System.IO.File.ReadAllBytes(uploadFile);
                    System.IO.MemoryStream stream = new System.IO.MemoryStream(byteArray);


                    try
                    {
                        FilesResource.CreateMediaUpload request = ConstantsDll.driveServiceG.Files.Create(body, stream, MimeTypesMap.GetMimeType(uploadFile));
                        // Allows parent to be a folder in a shared drive.
                        request.SupportsTeamDrives = true;
                        request.Fields = "id";
                        // Upload returns a progress object whose status is not inspected.
                        // ResponseBody is filled only when the server accepts the upload, so a
                        // failed upload returns null here instead of throwing.
                        var uploadResult = request.Upload();

                        return request.ResponseBody;
                    }
                    catch (Exception ex)
                    {
                        String returnError = String.Format(ConstantsDll.MessageFormat1, ex);
                        bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR45);
                        return null;
                    }


                }
                catch (Exception e)
                {
                    String returnError = String.Format(ConstantsDll.MessageFormat1, e);
                    bool didLog = LogDll.WriteErrorLog(ConstantsDll.NORMAL2LOG + returnError + ConstantsDll.MBOXEXTRACTERROR46);
                    return null;
                }

            }
            else
            {
                return null;
            }
        }


    }
}
