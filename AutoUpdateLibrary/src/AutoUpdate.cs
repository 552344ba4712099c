/*
 * Updates an application's files from a remote or local source in three stages that share this
 * object's state. A check downloads the server Versions.xml into an Update folder and compares it
 * with the local Versions.xml to build downloadList. A download stage then fetches each listed
 * file one after another into that folder and verifies it by CRC-32, and a replace stage backs up
 * current files, copies the new ones into place and rewrites the local Versions.xml. Each stage
 * reports through the public EventHandler fields and, when IsAutoRun is set, starts the next stage
 * itself. The plain path picks files for the thread's current language, the Default path always
 * uses English ones, and a check must run first because the later stages return at once unless its
 * flags and list are set.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Reflection;
using System.IO;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;

namespace AutoUpdateLibrary
{
    public class AutoUpdate
    {
        /// <summary>
        /// Folder that holds the installed files and the local Versions.xml; set once by the
        /// constructor and used as the target of every replace.
        /// </summary>
        public string CurrentDirectory;
        /// <summary>
        /// Staging folder, always CurrentDirectory\Update; it is assigned only by the two check
        /// methods, so the download and replace stages depend on one of them having run.
        /// </summary>
        public string UpdateDirectory;

        /// <summary>
        /// Base of every download address; the constructor swaps it for a file: address when the
        /// local update folder exists.
        /// </summary>
        private string serverLocation = "https://download.vendor.example/app/GamingOSD";
        /// <summary>
        /// Folder next to the running application; if present, updates are taken from it instead of
        /// the network.
        /// </summary>
        private string localLocation = AppDomain.CurrentDomain.BaseDirectory + "gamingcenter_localupdatefiles";
        private string serverVersionPath = "\\Versions.xml";

        /// <summary>
        /// If isAutoRun is true, the update will auto do next step, download updates and replace files
        /// </summary>
        public bool IsAutoRun;

        /// <summary>
        /// Set by the check methods once downloadList is built and non-empty; the download stage
        /// returns at once without it.
        /// </summary>
        public bool IsAppDownloadAvailable;
        public bool IsFilesDownloadAvailable;
        /// <summary>
        /// Set once every entry in downloadList has passed its CRC check; ReplaceUpdateFiles
        /// returns at once without it.
        /// </summary>
        public bool IsFilesUpdateAvailable;

        /// <summary>
        /// Each handler is invoked with the payload as the sender and null as the EventArgs: the
        /// file list for the available and completed events, a message string for the failed
        /// events, and a DownloadId for the interrupted event.
        /// </summary>
        public EventHandler OnAppDownloadAvailable;
        public EventHandler OnDefaultFilesDownloadAvailable;
        public EventHandler OnFilesDownloadAvailable;
        public EventHandler OnFilesDownloadFailed;
        public EventHandler OnFilesUpdateAvailable;
        public EventHandler OnFilesUpdateInterrupted;
        public EventHandler OnFilesUpdateFailed;
        public EventHandler OnFilesUpdateCompleted;

        /// <summary>
        /// Entries parsed from the downloaded server Versions.xml; replaced on every check.
        /// </summary>
        private List<UpdateVersion> updateVersionList;
        private UpdateVersion updateVersion;
        /// <summary>
        /// First entry of the local Versions.xml; its Name selects the matching server entry and
        /// its FileList is updated and saved as files are replaced.
        /// </summary>
        private UpdateVersion localVersion;
        /// <summary>
        /// Files chosen by the last check; the download and replace stages both walk it and mark
        /// progress on its items through DownloadCompleted.
        /// </summary>
        private List<UpdateFile> downloadList;

        /// <summary>
        /// Version read from the local Versions.xml and compared with the server file's version
        /// during a check.
        /// </summary>
        private Version currentVersion;

        /// <summary>
        /// 256-entry CRC-32 lookup table, built on first use by ComputeChecksum.
        /// </summary>
        private uint[] crcTable;

         public enum DownloadType : int
        {
            /// <summary>
            /// No any Description
            /// </summary>
            none = 0,
            /// <summary>
            /// Description of picture
            /// </summary>
            pic,
            /// <summary>
            /// Description of link to show hand cursor
            /// </summary>
            link
        }


        /// <summary>
        /// A missing, blank or nonexistent rootFolder falls back to the folder of the executing
        /// assembly.
        /// </summary>
        public AutoUpdate(string rootFolder = null)
        {
            if (Directory.Exists(localLocation))
            {
                // Makes every later download read from the local folder instead of the network.
                serverLocation = "file:\\\\" + localLocation;
            }

            //get current directory of dll
            if (string.IsNullOrWhiteSpace(rootFolder) || !Directory.Exists(rootFolder))
            {
                CurrentDirectory = Path.GetDirectoryName(Assembly.GetExecutingAssembly().CodeBase).Replace(@"file:\", "");
            }
            else
            {
                CurrentDirectory = rootFolder;
            }
        }

        /// <summary>
        /// Starts the culture-aware check; it returns before the call completes, and its result
        /// arrives only through events raised from the download callback.
        /// </summary>
        public void CheckDownloadAvailableAsync()
        {
            //Always download the server version file
            if (!checkLocalVersion())
                return;

            UpdateDirectory = CurrentDirectory + @"\Update";
            if (!Directory.Exists(UpdateDirectory))
                Directory.CreateDirectory(UpdateDirectory);

            var webClient = new WebClient();
            // Runs when the download ends; on error the partly written Versions.xml is deleted so
            // a later stage never parses a truncated file.
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    if (File.Exists(UpdateDirectory + @"\Versions.xml"))
                        File.Delete(UpdateDirectory + @"\Versions.xml");
                }
                else {
                    // On success the downloaded file is compared with the local one, and with
                    // IsAutoRun the download stage follows without any caller action.
                    var hasUpdate =checkUpdateVersion();
                    if (hasUpdate && IsAutoRun)
                        DownloadUpdateFilesAsync();
                }
            };
            webClient.DownloadFileAsync(new Uri(serverLocation + @"\" + serverVersionPath), UpdateDirectory + @"\Versions.xml");
        }

        /// <summary>
        /// Same flow as CheckDownloadAvailableAsync, but the list it builds takes English files for
        /// culture-enabled entries and it raises OnDefaultFilesDownloadAvailable.
        /// </summary>
        public void CheckDefaultDownloadAvailableAsync()
        {
            //Always download the server version file
            if (!checkLocalVersion())
                return;

            UpdateDirectory = CurrentDirectory + @"\Update";
            if (!Directory.Exists(UpdateDirectory))
                Directory.CreateDirectory(UpdateDirectory);

            var webClient = new WebClient();
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                if (e.Error != null)
                {
                    if (File.Exists(UpdateDirectory + @"\Versions.xml"))
                        File.Delete(UpdateDirectory + @"\Versions.xml");
                }
                else
                {
                    var hasUpdate = checkDefaultUpdateVersion();
                    if (hasUpdate && IsAutoRun)
                        DownloadDefaultUpdateFilesAsync();
                }
            };
            webClient.DownloadFileAsync(new Uri(serverLocation + @"\" + serverVersionPath), UpdateDirectory + @"\Versions.xml");
        }

        private bool checkLocalVersion()
        {
            // Fills currentVersion through the out parameter as a side effect; checkUpdateVersion
            // and checkDefaultUpdateVersion compare against it later.
            var versionList = UpdateVersion.GetUpdateVersions(CurrentDirectory + @"\Versions.xml", out currentVersion);
            if (versionList == null || versionList.Count == 0)
                return false;

            localVersion = versionList.First();
            return true;
        }

        /// <summary>
        /// Parses the staged server Versions.xml and builds downloadList from the first server
        /// entry whose Name matches the local entry and whose version is at least the local one; it
        /// returns true only when that list is non-empty, and later matching entries are not
        /// examined.
        /// </summary>
        private bool checkUpdateVersion()
        {
            Version serverCurrentVersion;
            updateVersionList = UpdateVersion.GetUpdateVersions(UpdateDirectory + @"\Versions.xml", out serverCurrentVersion);
            if (updateVersionList == null || updateVersionList.Count == 0)
                return false;
            if (serverCurrentVersion > currentVersion)
                return false;

            // Name matching ties the server entry to the product described by the local file;
            // entries for other names are ignored.
            foreach (var v in updateVersionList.Where(u => u.Name.Equals(localVersion.Name)))
            {
                updateVersion = v;
                if (updateVersion.version >= localVersion.version)
                {
                    // A fresh list on each matching entry, so files chosen by an earlier check
                    // never carry over.
                    downloadList = new List<UpdateFile>();
                    foreach (UpdateFile file in updateVersion.FileList)
                    {
                        if (file.EnableCulture.Equals("true"))
                        {
                            UpdateFile me = null;
                            foreach (UpdateFile f in updateVersion.FileList)
                            {
                                // The last segment of LocalDirectory names the language folder;
                                // for example a LocalDirectory of Lang\de ends in de and matches a
                                // thread culture whose two-letter code is de.
                                if (f.LocalDirectory.Split('\\').Last().Equals(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName))
                                {
                                    me = f;
                                    //add this file to the download list if not exist
                                    var hasFile = downloadList.Where(f2 => string.Equals(f2.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                                    if (hasFile.Count() == 0)
                                        downloadList.Add(me);
                                }
                            }
             
                            // No file exists for the current language, so the culture-enabled
                            // entry itself is queued.
                            if (me == null)
                            {
                                downloadList.Add(file);
                            }
                        }
                        else
                        {
                            // Ids are compared without regard to case, so ABC and abc count as one
                            // file and only the first is queued.
                            var hasFile = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                            if (hasFile.Count() == 0)
                                downloadList.Add(file);
                        }
                    }


                    if (downloadList.Count > 0)
                    {
                        foreach (var file in downloadList)
                        {
                            // A file already present under the application folder is marked
                            // complete so the download stage does not fetch it again.
                            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + file.LocalDirectory + @"\" + file.Id + file.FileName))
                            {
                                file.DownloadCompleted = true;
                            }
                        }
                        IsFilesDownloadAvailable = true;

                        // The handler receives downloadList itself as the sender, so changes it
                        // makes to the entries affect the later stages.
                        if (OnFilesDownloadAvailable != null)
                            OnFilesDownloadAvailable(downloadList, null);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Mirror of checkUpdateVersion that takes the en language folder for culture-enabled files
        /// instead of the current culture, and reports through OnDefaultFilesDownloadAvailable.
        /// </summary>
        private bool checkDefaultUpdateVersion()
        {
            Version serverCurrentVersion;
            updateVersionList = UpdateVersion.GetUpdateVersions(UpdateDirectory + @"\Versions.xml", out serverCurrentVersion);
            if (updateVersionList == null || updateVersionList.Count == 0)
                return false;

            if (serverCurrentVersion < currentVersion)
                return false;

            foreach (var v in updateVersionList.Where(u => u.Name.Equals(localVersion.Name)))
            {
                updateVersion = v;
                if (updateVersion.version >= localVersion.version)
                {
                    downloadList = new List<UpdateFile>();
                    foreach (UpdateFile file in updateVersion.FileList)
                    {
                        if (file.EnableCulture.Equals("true"))
                        {
                            UpdateFile me = null;

                            //set 'en' files as default
                            foreach (UpdateFile f in updateVersion.FileList)
                            {
                                // English files act as the default language, whatever the thread
                                // culture is.
                                if (f.LocalDirectory.Split('\\').Last().Equals("en"))
                                {
                                    me = f;

                                    //add this file to the download list if not exist
                                    var hasFile = downloadList.Where(f2 => string.Equals(f2.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                                    if (hasFile.Count() == 0){
                                        downloadList.Add(me);}
                                }
                            }

                            if (me == null)
                            {
                                downloadList.Add(file);
                            }
                        }
                        else
                        {
                            var hasFile = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                            if (hasFile.Count() == 0)
                                downloadList.Add(file);
                        }
                    }


                    if (downloadList.Count > 0)
                    {
                        foreach (var file in downloadList)
                        {
                            if (File.Exists(AppDomain.CurrentDomain.BaseDirectory + @"\" + file.LocalDirectory + @"\" + file.Id + file.FileName))
                            {
                                file.DownloadCompleted = true;
                            }
                        }

                        IsFilesDownloadAvailable = true;

                        if (OnDefaultFilesDownloadAvailable != null)
                            OnDefaultFilesDownloadAvailable(downloadList, null);

                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Starts or resumes the culture-aware download stage; only the first pending file is
        /// requested here, and each completion callback requests the next.
        /// </summary>
        public void DownloadUpdateFilesAsync()
        {
            if (!IsFilesDownloadAvailable || downloadList.Count == 0)
                return;

            // Staged files left by an earlier run that still match their CRC are reused, which
            // lets an interrupted download resume instead of starting over.
            foreach (var file in downloadList)
            {
                string current;
                if (ComputeChecksum(UpdateDirectory + @"\" + file.DownloadId, file.CRC, out current))
                    file.DownloadCompleted = true;
            }

            // Where is lazy, so this query is evaluated again on each Count and First call and
            // always reflects the current DownloadCompleted flags.
            var hasFile = downloadList.Where(f => !f.DownloadCompleted);
            if (hasFile.Count() > 0)
            {
                downloadFileLoopAsync(hasFile.First());
            }
            else
            {
                // Nothing left to fetch, so the stage completes at once without any network call.
                IsFilesUpdateAvailable = true;
                if (OnFilesUpdateAvailable != null)
                    OnFilesUpdateAvailable(downloadList, null);

                if (IsAutoRun)
                    ReplaceUpdateFiles();
            }
        }

        /// <summary>
        /// Same as DownloadUpdateFilesAsync but continues through downloadDefaultFileLoopAsync,
        /// which always fetches the en folder.
        /// </summary>
        public void DownloadDefaultUpdateFilesAsync()
        {
            if (!IsFilesDownloadAvailable || downloadList.Count == 0)
                return;

            foreach (var file in downloadList)
            {
                string current;
                if (ComputeChecksum(UpdateDirectory + @"\" + file.DownloadId, file.CRC, out current))
                    file.DownloadCompleted = true;
            }

            var hasFile = downloadList.Where(f => !f.DownloadCompleted);
            if (hasFile.Count() > 0)
            {
                downloadDefaultFileLoopAsync(hasFile.First());
            }
            else
            {
                IsFilesUpdateAvailable = true;
                if (OnFilesUpdateAvailable != null)
                    OnFilesUpdateAvailable(downloadList, null);

                if (IsAutoRun)
                    ReplaceUpdateFiles();
            }
        }

        /// <summary>
        /// Downloads one file and, from its completion callback, either starts the next pending
        /// file or finishes the stage, so files arrive strictly one at a time and the first failure
        /// stops the whole chain.
        /// </summary>
        private void downloadFileLoopAsync(UpdateFile file)
        {
            // GetFullPath resolves any .. segments, so a DownloadId such as ..\x.dll that would
            // land outside the Update folder is reported as a failure and nothing is downloaded.
            if (!isInsideFolder(UpdateDirectory, UpdateDirectory + @"\" + file.DownloadId))
            {
                if (OnFilesDownloadFailed != null)
                    OnFilesDownloadFailed(file.DownloadId + " is not a valid download name", null);
                return;
            }

            var webClient = new WebClient();
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                // Every failure in the callback, including network errors, cancellation, a missing
                // list entry and a CRC mismatch, ends in the one catch below, which raises
                // OnFilesDownloadFailed and starts no further download.
                try
                {
                    if (e.Error != null) throw e.Error;
                    if (e.Cancelled) throw new TaskCanceledException();

                    IEnumerable<UpdateFile> me = null;
                    // Looks up the list entry for the file just fetched, also matching the
                    // language folder when culture is enabled.
                    if (file.EnableCulture.Equals("true"))
                        me = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase) && f.LocalDirectory.Split('\\').Last().Equals(System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName));
                    else
                        me = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));

                    if (me.Count() == 0)
                        throw new ArgumentNullException();

                    string current;
                    // The staged copy must match the CRC from the server list before it counts as
                    // downloaded; a mismatch throws with the computed and expected values in the
                    // message.
                    if (ComputeChecksum(UpdateDirectory + @"\" + me.First().DownloadId, me.First().CRC, out current))
                        me.First().DownloadCompleted = true;
                    else 
                        throw new Exception(me.First().DownloadId + "CRC check failed:cur="+current+",pre="+me.First().CRC);

                    // Recursion through callbacks: the next pending file starts only after this
                    // one is verified, and the last one finishes the stage.
                    var hasFile = downloadList.Where(f => !f.DownloadCompleted);
                    if (hasFile.Count() > 0)
                        downloadFileLoopAsync(hasFile.First());
                    else
                    {
                        IsFilesUpdateAvailable = true;
                        if (OnFilesUpdateAvailable != null)
                            OnFilesUpdateAvailable(downloadList, null);

                        if (IsAutoRun)
                            ReplaceUpdateFiles();
                    }
                }
                catch (Exception ex)
                {
                    if (OnFilesDownloadFailed != null)
                        OnFilesDownloadFailed(ex.Message + "\r\n" + ex.StackTrace, null);
                }
            };

            // Only the name in the request is altered; the staged file keeps the original
            // DownloadId, which the CRC check and replace stage look for.
            var fid = file.DownloadId;
            if (fid.Contains("supports"))
                fid = fid.Replace("supports", "Supports");
            // The address is serverLocation, then the file Type, then a language folder, then the
            // name; culture-enabled files use the current two-letter language code and the others
            // use en.
            if (file.EnableCulture.Equals("true"))
            {
                webClient.DownloadFileAsync(new Uri(serverLocation + @"\" + file.Type + @"\" + System.Threading.Thread.CurrentThread.CurrentCulture.TwoLetterISOLanguageName + @"\" + fid), UpdateDirectory + @"\" + file.DownloadId);
            }
            else
            {
                webClient.DownloadFileAsync(new Uri(serverLocation + @"\" + file.Type + @"\en\" + fid), UpdateDirectory + @"\" + file.DownloadId);
            }
        }

        /// <summary>
        /// English-only counterpart of downloadFileLoopAsync; both request branches use the en
        /// folder and the callback matches entries by the en folder.
        /// </summary>
        private void downloadDefaultFileLoopAsync(UpdateFile file)
        {
            if (!isInsideFolder(UpdateDirectory, UpdateDirectory + @"\" + file.DownloadId))
            {
                if (OnFilesDownloadFailed != null)
                    OnFilesDownloadFailed(file.DownloadId + " is not a valid download name", null);
                return;
            }

            var webClient = new WebClient();
            webClient.DownloadFileCompleted += (sender, e) =>
            {
                try
                {
                    if (e.Error != null) throw e.Error;
                    if (e.Cancelled) throw new TaskCanceledException();

                    IEnumerable<UpdateFile> me = null;
                    if (file.EnableCulture.Equals("true"))
                        me = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase) && f.LocalDirectory.Split('\\').Last().Equals("en"));
                    else
                        me = downloadList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));

                    if (me.Count() == 0)
                        throw new ArgumentNullException();

                    string current;
                    if (ComputeChecksum(UpdateDirectory + @"\" + me.First().DownloadId, me.First().CRC, out current))
                        me.First().DownloadCompleted = true;
                    else
                        throw new Exception(me.First().DownloadId + "CRC check failed:cur=" + current + ",pre=" + me.First().CRC);

                    var hasFile = downloadList.Where(f => !f.DownloadCompleted);
                    if (hasFile.Count() > 0)
                        downloadDefaultFileLoopAsync(hasFile.First());
                    else
                    {
                        IsFilesUpdateAvailable = true;
                        if (OnFilesUpdateAvailable != null)
                            OnFilesUpdateAvailable(downloadList, null);

                        if (IsAutoRun)
                            ReplaceUpdateFiles();
                    }
                }
                catch (Exception ex)
                {
                    if (OnFilesDownloadFailed != null)
                        OnFilesDownloadFailed(ex.Message + "\r\n" + ex.StackTrace, null);
                }
            };

            var fid = file.DownloadId;
            if (fid.Contains("supports"))
                fid = fid.Replace("supports", "Supports");
            if (file.EnableCulture.Equals("true"))
            {
                webClient.DownloadFileAsync(new Uri(serverLocation + @"\" + file.Type + @"\en\" + fid), UpdateDirectory + @"\" + file.DownloadId);
            }
            else
            {
                webClient.DownloadFileAsync(new Uri(serverLocation + @"\" + file.Type + @"\en\" + fid), UpdateDirectory + @"\" + file.DownloadId);
            }
        }

        /// <summary>
        /// Replaces installed files with verified staged files, backing up each old file first and
        /// saving the local Versions.xml after every file so the manifest records each file already
        /// replaced even if a later one fails.
        /// </summary>
        public void ReplaceUpdateFiles()
        {
            if (!IsFilesUpdateAvailable || downloadList.Count == 0)
                return;

            try
            {
                // The backup folder is emptied by deleting and recreating it, so it only holds
                // files from this run.
                string backup = CurrentDirectory + @"\Backup";
                // The loop deletes again after a short pause until the folder is gone, instead of
                // assuming one delete removed it at once.
                while (Directory.Exists(backup))
                {
                    Directory.Delete(backup, true);
                    Thread.Sleep(50);
                }
                Directory.CreateDirectory(backup);
                // The local manifest is backed up before any file is touched.
                System.IO.File.Copy(CurrentDirectory + @"\Versions.xml", backup + @"\Versions.xml", true);
                foreach (var file in downloadList)
                {
                    // Entries that never passed the CRC check, or whose staged copy is gone, are
                    // skipped and left in the list.
                    if (!file.DownloadCompleted || !File.Exists(UpdateDirectory + @"\" + file.DownloadId))
                        continue;
                    // Both the staged source and the install target must stay inside their
                    // folders; an entry that would escape either is skipped.
                    if (!isInsideFolder(UpdateDirectory, UpdateDirectory + @"\" + file.DownloadId)
                        || !isInsideFolder(CurrentDirectory, CurrentDirectory + @"\" + file.LocalDirectory + @"\" + file.DownloadId + file.FileName))
                        continue;
                    // The old file may be stored under a different DownloadId; the local entry
                    // with the same Id supplies that name, and the new DownloadId is used when
                    // there is none.
                    var hasFile = localVersion.FileList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                    var lfile = hasFile.Count() > 0 ? hasFile.First().DownloadId :file.DownloadId;

                    if (File.Exists(CurrentDirectory + @"\" + file.LocalDirectory + @"\" + lfile + file.FileName))
                    {
                        // The old file is backed up under its bare DownloadId, without FileName,
                        // and a later entry with the same name overwrites it.
                        System.IO.File.Copy(CurrentDirectory + @"\" + file.LocalDirectory + @"\" + lfile + file.FileName, backup + @"\" + lfile, true);
                    }

                    // With the trailing separator, GetParent returns the LocalDirectory folder
                    // itself, so this creates the target folder when it is missing.
                    var parent = Directory.GetParent(CurrentDirectory + @"\" + file.LocalDirectory + @"\").FullName;
                    if (!Directory.Exists(parent))
                        Directory.CreateDirectory(parent);


                    try
                    {
                        // Overwrites the installed file; for a DownloadId of abc and a FileName of
                        // .dll, the target is CurrentDirectory\LocalDirectory\abc.dll.
                        System.IO.File.Copy(UpdateDirectory + @"\" + file.DownloadId, CurrentDirectory + @"\" + file.LocalDirectory + @"\" + file.DownloadId+ file.FileName, true);
                        //if copy succeded when there's a file in loclversion with same id, we need update the correspondong property of the localfile object
                        var localfiles = localVersion.FileList.Where(f => string.Equals(f.Id, file.Id, StringComparison.InvariantCultureIgnoreCase));
                        if (localfiles.Count() > 0)
                        {
                            localfiles.First().LocalDirectory = file.LocalDirectory;
                            localfiles.First().CRC = file.CRC;
                        }
                        else
                        {
                            localVersion.AppendUpdateFile(file);
                        }
                        // The staged copy is removed only after the manifest entry is updated, so
                        // a rerun does not replace the file again.
                        File.Delete(UpdateDirectory + @"\" + file.DownloadId);
                        localVersion.SaveChange(CurrentDirectory + @"\Versions.xml");
                    }
                    catch (Exception)
                    {
                        // A failure on one file stops the loop; files already replaced stay
                        // replaced and are recorded in Versions.xml, while the remaining staged
                        // files and the staged Versions.xml are left for a later run.
                        if (OnFilesUpdateInterrupted != null)
                            OnFilesUpdateInterrupted(file.DownloadId, null);
                        return;
                    }
                }

                // The staged server list is removed only after a full pass, so the next check
                // always downloads a fresh one.
                if (File.Exists(UpdateDirectory + @"\Versions.xml"))
                    File.Delete(UpdateDirectory + @"\Versions.xml");

                if (OnFilesUpdateCompleted != null)
                    OnFilesUpdateCompleted(downloadList, null);
            }
            catch (Exception error)
            {
                if (OnFilesUpdateFailed != null)
                    OnFilesUpdateFailed(error.Message + "\r\n" + error.StackTrace, null);
            }
        }

        /// <summary>
        /// Returns true only when path resolves to a location below baseFolder; any path
        /// GetFullPath rejects yields false.
        /// </summary>
        private static bool isInsideFolder(string baseFolder, string path)
        {
            try
            {
                // Appending a separator stops sibling names from matching: with a base of
                // C:\App\Update, the root C:\App\Update\ is not a prefix of C:\App\UpdateOld\x.
                var root = Path.GetFullPath(baseFolder).TrimEnd(Path.DirectorySeparatorChar) + Path.DirectorySeparatorChar;
                return Path.GetFullPath(path).StartsWith(root, StringComparison.OrdinalIgnoreCase);
            }
            catch (Exception)
            {
                return false;
            }
        }

        #region calculator file crc
        /// <summary>
        /// Precomputes the CRC of every byte value by shifting it right eight times and XORing in
        /// the reflected polynomial whenever the bit shifted out is 1.
        /// </summary>
        private void createCrcTable()
        {
            // This is the official polynomial used by
            // CRC-32 in PKZip, WinZip and Ethernet. 
            uint poly = 0xEDB88320;
            crcTable = new uint[256];
            uint temp = 0;
            for (uint i = 0; i < crcTable.Length; ++i)
            {
                temp = i;
                for (int j = 8; j > 0; --j)
                {
                    if ((temp & 1) == 1)
                    {
                        temp = (temp >> 1) ^ poly;
                    }
                    else
                    {
                        temp >>= 1;
                    }
                }
                crcTable[i] = temp;
            }
        }

        /// <summary> 
        /// get CRC value of the specified file and compare it with the expected value. 
        /// </summary> 
        /// <param name="file"></param> 
        /// <param name="expected"></param> 
        /// <param name="current"></param> 
        /// <returns></returns> 
        public bool ComputeChecksum(string file, string expected, out string current)
        {
            // An empty current value is returned whenever the file is missing or the expected
            // value short-circuits the check.
            current = "";
            if (!File.Exists(file))
                return false;

            // This expected value is accepted without reading the file; only its existence is
            // required.
            if (expected.ToLowerInvariant().Equals("0xffffffff"))
                return true;

            try
            {                
                byte[] bytes = File.ReadAllBytes(file);
                uint checksum = ComputeChecksum(bytes);
                // Formats the checksum as uppercase hexadecimal without leading zeros, for example
                // 0x0000ABCD becomes ABCD; the value is for messages only, as the comparison below
                // is numeric.
                current = checksum.ToString("X");
                // The expected string is parsed as base 16, so an unparsable value throws and is
                // reported as a mismatch by the catch.
                return checksum == Convert.ToUInt32(expected,16);
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary> 
        /// get CRC value of the specified file byte array. 
        /// </summary> 
        /// <param name="bytes"></param> 
        /// <returns></returns> 
        public uint ComputeChecksum(byte[] bytes)
        {
            // The table is built on first use and reused for every later call on this instance.
            if (crcTable == null)
                createCrcTable();

            // Standard CRC-32: start with all bits set, fold each byte in through the table, then
            // invert; the ASCII bytes of 123456789 give CBF43926.
            uint crc = 0xffffffff;
            for (int i = 0; i < bytes.Length; ++i)
            {
                byte index = (byte)((crc & 0xff) ^ bytes[i]);
                crc = (crc >> 8) ^ crcTable[index];
            }
            return ~crc; // ~ reverse all bits
        }
        #endregion


    }
}
