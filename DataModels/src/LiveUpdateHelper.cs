/*
 * Checks an update server for newer application files and stages them for an external installer.
 * CheckUpdates downloads a JSON manifest into an Updates folder under the application directory.
 * It compares each listed file with the local copy, by product version first and then by MD5 hash,
 * and fills FilesToUpdate with the items that differ or are missing. MakeUpdates then downloads
 * one zip per queued item, extracts it into the same folder, counts down ten seconds and launches
 * InstallUpdate.exe with elevation; when not created from the UI it also stops the Windows service
 * and exits the process. Progress and status text go into public static fields, and steps are
 * logged through SafeLog.
 */
using AppLogger;
using Ionic.Zip;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Security.Cryptography;
using System.ServiceProcess;
using System.Threading;

namespace DataModels
{
    /// <summary>
    /// Self-update helper -- checks the update server for newer binaries and applies them.
    /// </summary>
    public class LiveUpdateHelper
    {
        /// <summary>
        /// Last download progress or outcome text, written from the WebClient progress handler and
        /// by MakeUpdates; it is static, so it is shared by every instance.
        /// </summary>
        public static string DownLoadStatus = "";
        /// <summary>
        /// Base address that manifest and file names are appended to by plain string concatenation,
        /// so it needs a trailing slash; it is static, so each new instance's constructor
        /// overwrites it for all instances.
        /// </summary>
        public static string UpdateURL = "";
        /// <summary>
        /// Running log of update decisions; CheckUpdates and MakeUpdates only append to it with
        /// newline separators and neither resets it, so text from earlier runs stays until other
        /// code clears it.
        /// </summary>
        public static string UpdateStatus = "";
        /// <summary>
        /// Percent value set only by MakeUpdates: 30 to 90 during downloads, 90 after them and 100
        /// before the installer starts.
        /// </summary>
        public static int ProgressValue = 0;
        /// <summary>
        /// Short counter text such as "Downloading 2/5", set by MakeUpdates.
        /// </summary>
        public static string CurrentStatus = "";

        /// <summary>
        /// Application base directory without its trailing backslash; local files, the Updates
        /// folder and InstallUpdate.exe are all resolved against it.
        /// </summary>
        string AppPath = AppDomain.CurrentDomain.BaseDirectory.TrimEnd('\\');
        /// <summary>
        /// Read from the appSettings key of the same name, with a built-in address used when the
        /// key is absent.
        /// </summary>
        internal readonly string ProdUpdateURL = System.Configuration.ConfigurationManager.AppSettings["ProdUpdateURL"] ?? "https://updates.example/";
        /// <summary>
        /// Used instead of ProdUpdateURL when SettingsData.isBeta is true at construction time.
        /// </summary>
        internal readonly string BetaUpdateURL = System.Configuration.ConfigurationManager.AppSettings["BetaUpdateURL"] ?? "https://updates-beta.example/";

        /// <summary>
        /// Windows service that MakeUpdates stops before exiting when the instance was not created
        /// from the UI.
        /// </summary>
        public const string SERVICE_NAME = "SysaRioIntegrationService";
        /// <summary>
        /// Chooses the exit path in MakeUpdates and is passed to the installer as its only
        /// argument, "True" or "False".
        /// </summary>
        private bool isFromUI;
        /// <summary>
        /// Manifest items that CheckUpdates judged missing or out of date; MakeUpdates downloads
        /// exactly these, so CheckUpdates must run first on the same instance or MakeUpdates
        /// returns at once.
        /// </summary>
        public List<UpdateInfoItem> FilesToUpdate;
        /// <summary>
        /// Outcome of the last DownloadFile call, reset at the start of each call.
        /// </summary>
        private bool _downloadError;
        /// <summary>
        /// Reason text for the last failed download; CheckUpdates and MakeUpdates read it after
        /// DownloadFile returns false to add detail to their logs.
        /// </summary>
        private string _downloadErrorMessage = "";
        /// <summary>
        /// Static, so CheckUpdates runs one call at a time across every instance in the process;
        /// MakeUpdates does not take this lock.
        /// </summary>
        private static readonly object updateLock = new object();

        /// <summary>
        /// Picks the production or beta server once per instance and starts with an empty update
        /// list; because UpdateURL is static, the most recently built instance decides the server
        /// for all of them.
        /// </summary>
        public LiveUpdateHelper(bool _isFromUI)
        {
            UpdateURL = ProdUpdateURL;
            isFromUI = _isFromUI;
            if (SettingsData.isBeta)
            {
                UpdateURL = BetaUpdateURL;
            }
            FilesToUpdate = new List<UpdateInfoItem>();
        }

        // ═══════════════════════════════════════════════════════════════
        // CHECK FOR UPDATES
        // ═══════════════════════════════════════════════════════════════
        public bool CheckUpdates(out List<string> FilestoUpdate)
        {
            // Held for the whole check, including the network download, so a second caller waits
            // until the first has rebuilt FilesToUpdate.
            lock (updateLock)
            {
                // Each call rebuilds the list from scratch, so items from a previous check never
                // carry over.
                FilesToUpdate.Clear();
                FilestoUpdate = new List<string>();
                SafeLog("CheckUpdates", "Checking Updates", FileLogger.EventType.Debug);

                bool isUpdateFound = false;

                try
                {
                    // Clean up any old Updates folder FIRST
                    string updatesFolder = Path.Combine(AppPath, "Updates");
                    // The folder is deleted and recreated so stale manifests and extracted files
                    // from an earlier run cannot be mistaken for new ones; a failure here is only
                    // logged, and the check continues with whatever folder is present.
                    try
                    {
                        if (Directory.Exists(updatesFolder))
                        {
                            Directory.Delete(updatesFolder, true);
                            // Short pause so the recursive delete can finish on disk before the
                            // same path is created again.
                            Thread.Sleep(500);
                        }
                        Directory.CreateDirectory(updatesFolder);
                    }
                    catch (Exception cleanEx)
                    {
                        SafeLog("CheckUpdates", $"Warning: Could not clean Updates folder: {cleanEx.Message}", FileLogger.EventType.Warning);
                    }

                    // Download updateinfo.json
                    string updateInfoPath = Path.Combine(updatesFolder, "updateinfo.json");
                    // Plain concatenation means a base ending in "/beta/" gives
                    // ".../beta/updateinfo.json"; without the trailing slash the name would be
                    // joined onto the last path segment.
                    string updateInfoUrl = UpdateURL + "updateinfo.json";
                    
                    SafeLog("CheckUpdates", $"Downloading updateinfo.json from: {updateInfoUrl}", FileLogger.EventType.Debug);

                    // DownloadFile blocks until the file arrives, fails, or about five minutes
                    // pass, and it already rejects missing and empty files, so the existence check
                    // below only matters if the file disappears in between.
                    if (DownloadFile(updateInfoPath, updateInfoUrl))
                    {
                        // Verify file exists
                        if (!File.Exists(updateInfoPath))
                        {
                            SafeLog("CheckUpdates", $"ERROR: updateinfo.json not found at: {updateInfoPath}", FileLogger.EventType.Error);
                            return false;
                        }

                        string updateInfoJson = File.ReadAllText(updateInfoPath);
                        SafeLog("CheckUpdates", $"updateinfo.json content length: {updateInfoJson.Length} chars", FileLogger.EventType.Debug);

                        // Parse JSON
                        List<UpdateInfoItem> updateData = JsonConvert.DeserializeObject<List<UpdateInfoItem>>(updateInfoJson);

                        // An empty array and a literal null both count as no update.
                        if (updateData == null || updateData.Count == 0)
                        {
                            SafeLog("CheckUpdates", "No items in updateinfo.json", FileLogger.EventType.Warning);
                            return false;
                        }

                        SafeLog("CheckUpdates", $"Found {updateData.Count} files in updateinfo.json", FileLogger.EventType.Debug);

                        // Check each file
                        foreach (var item in updateData)
                        {
                            // BinaryName is relative to the application directory and may include
                            // subfolders; Path.Combine returns it unchanged if it is rooted, and a
                            // null name throws, which ends the whole check through the outer
                            // catch.
                            string localFilePath = Path.Combine(AppPath, item.BinaryName);

                            SafeLog("CheckUpdates", $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━", FileLogger.EventType.Debug);
                            SafeLog("CheckUpdates", $"Checking: {item.BinaryName}", FileLogger.EventType.Debug);
                            SafeLog("CheckUpdates", $"  Local path: {localFilePath}", FileLogger.EventType.Debug);
                            SafeLog("CheckUpdates", $"  File exists: {File.Exists(localFilePath)}", FileLogger.EventType.Debug);

                            // ═══════════════════════════════════════════════════════
                            // CASE 1: File exists locally - check version & hash
                            // ═══════════════════════════════════════════════════════
                            if (File.Exists(localFilePath))
                            {
                                // Decision order: versions are compared when both exist; the hash
                                // decides when versions are equal, missing or unparsable; and a
                                // failure while reading the file forces an update.
                                bool needsUpdate = false;
                                string updateReason = "";

                                try
                                {
                                    // Get local version
                                    string localVersion = FileVersionInfo.GetVersionInfo(localFilePath).ProductVersion?.Trim();
                                    
                                    // ProductVersion comes from the file's version resource and is
                                    // null for files without one, such as plain data files, which
                                    // sends them to the hash comparison.
                                    SafeLog("CheckUpdates", $"  Local version: [{localVersion ?? "NULL"}]", FileLogger.EventType.Debug);
                                    SafeLog("CheckUpdates", $"  Server version: [{item.Version ?? "NULL"}]", FileLogger.EventType.Debug);

                                    // Version comparison first
                                    if (!string.IsNullOrEmpty(localVersion) && !string.IsNullOrEmpty(item.Version))
                                    {
                                        try
                                        {
                                            // Clean version strings (remove any suffixes)
                                            string cleanLocal = CleanVersionString(localVersion);
                                            // Cleaning both sides lets "v2.1.0-beta" and "2.1.0"
                                            // compare as equal, after which the hash decides.
                                            string cleanServer = CleanVersionString(item.Version);
                                            
                                            SafeLog("CheckUpdates", $"  Clean local version: [{cleanLocal}]", FileLogger.EventType.Debug);
                                            SafeLog("CheckUpdates", $"  Clean server version: [{cleanServer}]", FileLogger.EventType.Debug);

                                            // Version needs two to four numeric parts; a cleaned
                                            // string with five or more parts, or a part beyond
                                            // Int32 range, throws here and falls back to the hash
                                            // check.
                                            Version localVer = new Version(cleanLocal);
                                            Version serverVer = new Version(cleanServer);

                                            if (serverVer > localVer)
                                            {
                                                needsUpdate = true;
                                                updateReason = $"Version upgrade: {localVersion} → {item.Version}";
                                            }
                                            else if (serverVer == localVer)
                                            {
                                                // Same version - check hash as fallback
                                                needsUpdate = CheckHashMismatch(localFilePath, item.MD5FileHash, out updateReason);
                                            }
                                            else
                                            {
                                                // Local version is NEWER than server
                                                SafeLog("CheckUpdates", $"  Local version is NEWER than server (skipping)", FileLogger.EventType.Warning);
                                            }
                                        }
                                        catch (Exception versionEx)
                                        {
                                            // Version parsing failed - use hash as fallback
                                            SafeLog("CheckUpdates", $"  Version parse error: {versionEx.Message}. Using hash check.", FileLogger.EventType.Warning);
                                            // The hash decides when the versions cannot be
                                            // compared numerically.
                                            needsUpdate = CheckHashMismatch(localFilePath, item.MD5FileHash, out updateReason);
                                        }
                                    }
                                    else
                                    {
                                        // No version info - use hash comparison
                                        SafeLog("CheckUpdates", $"  No version info, using hash comparison", FileLogger.EventType.Debug);
                                        // Used when either side has no version text, including an
                                        // empty Version in the manifest.
                                        needsUpdate = CheckHashMismatch(localFilePath, item.MD5FileHash, out updateReason);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    // Any unreadable local file is scheduled for replacement, so
                                    // an I/O problem leads to a download rather than a silent
                                    // skip.
                                    SafeLog("CheckUpdates", $"  ERROR checking file: {ex.Message}", FileLogger.EventType.Error);
                                    // On error, assume update needed to be safe
                                    needsUpdate = true;
                                    updateReason = "File check error: " + ex.Message;
                                }

                                // Add to update list if needed
                                if (needsUpdate)
                                {
                                    // The manifest item itself is kept so MakeUpdates can build
                                    // the download URL and zip name from its BinaryName.
                                    FilesToUpdate.Add(item);
                                    SafeLog("CheckUpdates", $"  ⚠️ UPDATE NEEDED: {updateReason}", FileLogger.EventType.Warning);
                                    UpdateStatus += "\nUpdate needed: " + item.BinaryName + " - " + updateReason;
                                }
                                else
                                {
                                    SafeLog("CheckUpdates", $"  ✓ File is up to date", FileLogger.EventType.Debug);
                                }
                            }
                            // ═══════════════════════════════════════════════════════
                            // CASE 2: File doesn't exist locally - must download
                            // ═══════════════════════════════════════════════════════
                            else
                            {
                                // Files missing locally are always queued, with no version or hash
                                // check.
                                FilesToUpdate.Add(item);
                                SafeLog("CheckUpdates", $"  📥 NEW FILE (will download)", FileLogger.EventType.Debug);
                                UpdateStatus += "\nNew file: " + item.BinaryName;
                            }
                        }

                        SafeLog("CheckUpdates", $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━", FileLogger.EventType.Debug);

                        // Summary
                        if (FilesToUpdate.Count > 0)
                        {
                            // True only when at least one item was queued; the out list repeats
                            // FilesToUpdate by name for callers that only need the names.
                            isUpdateFound = true;
                            foreach (var item in FilesToUpdate)
                            {
                                FilestoUpdate.Add(item.BinaryName);
                            }
                            SafeLog("CheckUpdates", $"✅ {FilesToUpdate.Count} update(s) available", FileLogger.EventType.Debug);
                        }
                        else
                        {
                            SafeLog("CheckUpdates", $"✅ All files are up to date", FileLogger.EventType.Debug);
                        }
                    }
                    else
                    {
                        // The failure text from DownloadFile is read straight after the call,
                        // before any other download can reset it.
                        SafeLog("CheckUpdates", $"ERROR: Failed to download updateinfo.json", FileLogger.EventType.Error);
                        if (!string.IsNullOrEmpty(_downloadErrorMessage))
                        {
                            SafeLog("CheckUpdates", $"Download error: {_downloadErrorMessage}", FileLogger.EventType.Error);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception after some items were queued leaves them in FilesToUpdate,
                    // while the method still returns false because isUpdateFound is only set in
                    // the summary step.
                    SafeLog("CheckUpdates", $"ERROR: {ex.Message}\nStackTrace: {ex.StackTrace}", FileLogger.EventType.Error);
                }

                SafeLog("CheckUpdates", $"CheckUpdates complete. Files to update: {FilesToUpdate.Count}", FileLogger.EventType.Debug);
                return isUpdateFound;
            }
        }

        // ═══════════════════════════════════════════════════════════════
        // HELPER: Clean version string (remove non-numeric suffixes)
        // ═══════════════════════════════════════════════════════════════
        private string CleanVersionString(string version)
        {
            if (string.IsNullOrEmpty(version))
                return "0.0.0.0";

            // Remove leading 'v' or 'V'
            version = version.TrimStart('v', 'V');

            // Extract only numeric version parts (e.g., "1.2.3.4" from "1.2.3.4-beta")
            int dashIndex = version.IndexOf('-');
            // Only a dash after the first character cuts the string, so "1.2.3-rc1" keeps "1.2.3";
            // a leading dash is left in place, and its part later drops out for lacking leading
            // digits.
            if (dashIndex > 0)
            {
                version = version.Substring(0, dashIndex);
            }

            // Split by '.' and keep only numeric parts
            string[] parts = version.Split('.');
            List<string> cleanParts = new List<string>();

            foreach (string part in parts)
            {
                string numericPart = "";
                // Keeps the leading digits of each part and stops at the first other character, so
                // "3b" becomes "3" and "x4" contributes nothing.
                foreach (char c in part)
                {
                    if (char.IsDigit(c))
                        numericPart += c;
                    else
                        break;
                }
                // Parts with no leading digit are dropped rather than replaced with zero, which
                // shifts later parts left: "1.x.5" becomes "1.5".
                if (!string.IsNullOrEmpty(numericPart))
                    cleanParts.Add(numericPart);
            }

            // Ensure we have at least 2 parts (major.minor)
            while (cleanParts.Count < 2)
                cleanParts.Add("0");

            // Padding makes a bare "7" into "7.0", the fewest parts Version accepts; no upper
            // limit on the part count is applied here.
            return string.Join(".", cleanParts);
        }

        // ═══════════════════════════════════════════════════════════════
        // HELPER: Check hash mismatch
        // ═══════════════════════════════════════════════════════════════
        private bool CheckHashMismatch(string localFilePath, string serverHash, out string reason)
        {
            reason = "";

            try
            {
                // The local hash arrives as uppercase hex pairs joined by dashes, such as
                // "AB-CD-EF...", while the manifest may use any case or separator.
                string localHash = GetMD5FileHash(localFilePath);

                // Normalising both sides reduces them to bare lowercase hex, so formatting
                // differences never count as a mismatch.
                string localNormalised = NormaliseHash(localHash);
                string serverNormalised = NormaliseHash(serverHash);

                // An empty normalised hash never matches, so a manifest entry with no usable hash
                // always schedules a download when this check is reached.
                bool match = string.Equals(localNormalised, serverNormalised, StringComparison.Ordinal)
                             && localNormalised.Length > 0;

                SafeLog("CheckHashMismatch", $"  Hash comparison:", FileLogger.EventType.Debug);
                SafeLog("CheckHashMismatch", $"    Local Hash:  [{localHash}]", FileLogger.EventType.Debug);
                SafeLog("CheckHashMismatch", $"    Server Hash: [{serverHash}]", FileLogger.EventType.Debug);
                SafeLog("CheckHashMismatch", $"    Match: {match}", FileLogger.EventType.Debug);

                if (!match)
                {
                    // The reason shows only the first eight raw characters; for the dashed local
                    // form that covers three bytes, as in "AB-CD-EF".
                    string localShort = localHash?.Length >= 8 ? localHash.Substring(0, 8) : localHash ?? "";
                    string serverShort = serverHash?.Length >= 8 ? serverHash.Substring(0, 8) : serverHash ?? "";
                    reason = $"Hash mismatch: local={localShort}... server={serverShort}...";
                    return true;
                }

                return false;
            }
            catch (Exception ex)
            {
                reason = $"Hash check error: {ex.Message}";
                SafeLog("CheckHashMismatch", $"  ERROR: {ex.Message}", FileLogger.EventType.Error);
                // Read failures, such as the file being held open for writing by another process,
                // return true so the file gets replaced.
                return true; // If we can't check, update to be safe
            }
        }

        // ═══════════════════════════════════════════════════════════════
        // HELPER: Normalise hash (keep hex digits only, lowercase)
        // ═══════════════════════════════════════════════════════════════
        private static string NormaliseHash(string h)
        {
            // Null, empty or whitespace-only input gives an empty string, which CheckHashMismatch
            // treats as never matching.
            if (string.IsNullOrWhiteSpace(h)) return "";
            var sb = new System.Text.StringBuilder(h.Length);
            foreach (char c in h)
            {
                // Only ASCII hex characters survive, and adding 32 turns 'A' to 'F' into 'a' to
                // 'f': "AB-cd ef" becomes "abcdef", while letters past f, dashes and spaces are
                // dropped; no length check happens here.
                if ((c >= '0' && c <= '9') || (c >= 'a' && c <= 'f'))
                    sb.Append(c);
                else if (c >= 'A' && c <= 'F')
                    sb.Append((char)(c + 32)); // lowercase
                // all other characters are skipped
            }
            return sb.ToString();
        }


        // ═══════════════════════════════════════════════════════════════
        // MAKE UPDATES
        // ═══════════════════════════════════════════════════════════════
        public void MakeUpdates()
        {
            // The whole run is wrapped so an unexpected exception ends up in UpdateStatus and
            // DownLoadStatus instead of escaping; the calling thread is blocked for the downloads,
            // a ten-second countdown and a three-second wait.
            try
            {
                SafeLog("MakeUpdates", "========== STARTING UPDATE PROCESS ==========", FileLogger.EventType.Debug);
                SafeLog("MakeUpdates", $"Files to update: {FilesToUpdate.Count}", FileLogger.EventType.Debug);
                SafeLog("MakeUpdates", $"AppPath: {AppPath}", FileLogger.EventType.Debug);
                SafeLog("MakeUpdates", $"IsFromUI: {isFromUI}", FileLogger.EventType.Debug);
                SafeLog("MakeUpdates", $"UpdateURL: {UpdateURL}", FileLogger.EventType.Debug);

                // An empty list means CheckUpdates was not run on this instance or found nothing.
                if (FilesToUpdate.Count == 0)
                {
                    SafeLog("MakeUpdates", "No files to update. Exiting.", FileLogger.EventType.Warning);
                    return;
                }

                // Ensure Updates folder exists
                string updateDir = Path.Combine(AppPath, "Updates");
                // Created only if missing, because CheckUpdates already rebuilt it and its
                // contents from this run must stay.
                if (!Directory.Exists(updateDir))
                {
                    Directory.CreateDirectory(updateDir);
                }

                // Cleared by any failed item, but the loop still attempts every remaining item
                // before the run is aborted.
                bool downloadSuccess = true;
                int totalFiles = FilesToUpdate.Count;
                CurrentStatus = $"Total Updates: {totalFiles}";

                // ═══════════════════════════════════════════════════════════════
                // DOWNLOAD PHASE (30% - 90% Progress)
                // ═══════════════════════════════════════════════════════════════
                int fileIndex = 1;
                foreach (UpdateInfoItem item in FilesToUpdate)
                {
                    try
                    {
                        SafeLog("MakeUpdates", $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━", FileLogger.EventType.Debug);
                        SafeLog("MakeUpdates", $"Processing [{fileIndex}/{totalFiles}]: {item.BinaryName}", FileLogger.EventType.Debug);

                        UpdateStatus += $"\nDownloading: {item.BinaryName}";
                        CurrentStatus = $"Downloading {fileIndex}/{totalFiles}";
                        // Multiplying before the integer division keeps precision: with 3 files
                        // the steps are 50, 70 and 90, and each value is set before that file's
                        // download starts.
                        ProgressValue = 30 + 60 * fileIndex / totalFiles;

                        // Construct zip filename
                        string mainPath = item.BinaryName;
                        // The file is fetched from UpdateURL plus the bare BinaryName but stored
                        // locally as BinaryName plus ".zip", so the server copy is expected to be
                        // a zip archive under the binary's own name.
                        string zipFileName = mainPath + ".zip";
                        string tempFullPath = Path.Combine(updateDir, zipFileName);
                        string downloadUrl = UpdateURL + mainPath;

                        SafeLog("MakeUpdates", $"  Download URL: {downloadUrl}", FileLogger.EventType.Debug);
                        SafeLog("MakeUpdates", $"  Save to: {tempFullPath}", FileLogger.EventType.Debug);

                        _downloadError = false;
                        _downloadErrorMessage = "";

                        if (DownloadFile(tempFullPath, downloadUrl))
                        {
                            // Verify download
                            if (!File.Exists(tempFullPath))
                            {
                                SafeLog("MakeUpdates", $"  ERROR: Download reported success but file not found!", FileLogger.EventType.Error);
                                downloadSuccess = false;
                                continue;
                            }

                            FileInfo downloadedFile = new FileInfo(tempFullPath);
                            SafeLog("MakeUpdates", $"  Downloaded: {downloadedFile.Length:N0} bytes", FileLogger.EventType.Debug);

                            if (downloadedFile.Length == 0)
                            {
                                SafeLog("MakeUpdates", $"  ERROR: Downloaded file is empty!", FileLogger.EventType.Error);
                                downloadSuccess = false;
                                continue;
                            }

                            // Extract the zip file
                            try
                            {
                                SafeLog("MakeUpdates", $"  Extracting...", FileLogger.EventType.Debug);
                                
                                // Each archive is read with Ionic.Zip and all its entries are
                                // written under the Updates folder with their stored relative
                                // paths, silently replacing same-named files from earlier items.
                                using (ZipFile zip = ZipFile.Read(tempFullPath))
                                {
                                    SafeLog("MakeUpdates", $"  Zip contains {zip.Count} file(s)", FileLogger.EventType.Debug);
                                    
                                    foreach (ZipEntry entry in zip)
                                    {
                                        SafeLog("MakeUpdates", $"    Extracting: {entry.FileName} ({entry.UncompressedSize:N0} bytes)", FileLogger.EventType.Debug);
                                        entry.Extract(updateDir, ExtractExistingFileAction.OverwriteSilently);
                                    }
                                }

                                // The zip is deleted only after a full extraction; after an
                                // extraction error it stays in Updates.
                                SafeLog("MakeUpdates", $"  ✓ Extracted successfully", FileLogger.EventType.Debug);

                                // Delete zip after extraction
                                File.Delete(tempFullPath);
                            }
                            catch (Exception zipEx)
                            {
                                SafeLog("MakeUpdates", $"  ERROR extracting: {zipEx.Message}", FileLogger.EventType.Error);
                                downloadSuccess = false;
                            }
                        }
                        else
                        {
                            SafeLog("MakeUpdates", $"  ERROR: Download failed", FileLogger.EventType.Error);
                            if (!string.IsNullOrEmpty(_downloadErrorMessage))
                            {
                                SafeLog("MakeUpdates", $"  Error details: {_downloadErrorMessage}", FileLogger.EventType.Error);
                            }
                            downloadSuccess = false;
                        }
                    }
                    catch (Exception fileEx)
                    {
                        // Errors for one item are contained here so the loop moves on to the next
                        // item.
                        SafeLog("MakeUpdates", $"  ERROR processing {item.BinaryName}: {fileEx.Message}", FileLogger.EventType.Error);
                        downloadSuccess = false;
                    }

                    fileIndex++;
                }

                SafeLog("MakeUpdates", $"━━━━━━━━━━━━━━━━━━━━━━━━━━━━━━", FileLogger.EventType.Debug);
                // Set after the loop whatever the outcome, so 90 shows even when the run is about
                // to abort.
                ProgressValue = 90;

                // ═══════════════════════════════════════════════════════════════
                // VERIFY DOWNLOADS & FIND INSTALLER (90% - 100% Progress)
                // ═══════════════════════════════════════════════════════════════
                SafeLog("MakeUpdates", $"Download phase complete. Success: {downloadSuccess}", FileLogger.EventType.Debug);

                // A single failed item blocks the installer entirely and leaves the extracted
                // files of the other items in Updates.
                if (!downloadSuccess)
                {
                    UpdateStatus = UpdateStatus + "\nSome downloads failed. Aborting update.";
                    DownLoadStatus = "Update download failed.";
                    SafeLog("MakeUpdates", "Aborting update due to download failures.", FileLogger.EventType.Error);
                    return;
                }

                // Find InstallUpdate.exe
                string installExePath = Path.Combine(AppPath, "InstallUpdate.exe");
                // The installer may already sit beside the application or may arrive among this
                // update's extracted files.
                string updateInstallPath = Path.Combine(updateDir, "InstallUpdate.exe");

                SafeLog("MakeUpdates", $"Checking for InstallUpdate.exe...", FileLogger.EventType.Debug);
                SafeLog("MakeUpdates", $"  Main location: {installExePath} (exists: {File.Exists(installExePath)})", FileLogger.EventType.Debug);
                SafeLog("MakeUpdates", $"  Update location: {updateInstallPath} (exists: {File.Exists(updateInstallPath)})", FileLogger.EventType.Debug);

                if (!File.Exists(installExePath) && !File.Exists(updateInstallPath))
                {
                    SafeLog("MakeUpdates", "CRITICAL: InstallUpdate.exe not found!", FileLogger.EventType.Error);
                    UpdateStatus += "\nERROR: Update installer missing.";
                    DownLoadStatus = "ERROR: Installer not found.";
                    return;
                }

                // When both copies exist, the one beside the application is used and the copy in
                // Updates is ignored.
                string installerToRun = File.Exists(installExePath) ? installExePath : updateInstallPath;
                SafeLog("MakeUpdates", $"Using installer: {installerToRun}", FileLogger.EventType.Debug);

                // ═══════════════════════════════════════════════════════════════
                // COUNTDOWN BEFORE EXIT (100% Progress)
                // ═══════════════════════════════════════════════════════════════
                UpdateStatus += "\nApplying updates. Application will close in 10 seconds.";
                DownLoadStatus = "Applying updates...";
                ProgressValue = 100;

                // Ten one-second steps give status readers a visible count of the seconds left
                // before the installer starts.
                for (int i = 10; i > 0; i--)
                {
                    DownLoadStatus = $"Applying updates. Closing in {i} seconds.";
                    SafeLog("MakeUpdates", $"Countdown: {i}", FileLogger.EventType.Debug);
                    Thread.Sleep(1000);
                }

                // ═══════════════════════════════════════════════════════════════
                // LAUNCH INSTALLER & EXIT
                // ═══════════════════════════════════════════════════════════════
                try
                {
                    // bool.ToString gives "True" or "False", telling the installer which mode
                    // launched it.
                    string arguments = isFromUI.ToString();
                    
                    SafeLog("MakeUpdates", $"Starting InstallUpdate.exe", FileLogger.EventType.Debug);
                    SafeLog("MakeUpdates", $"  Path: {installerToRun}", FileLogger.EventType.Debug);
                    SafeLog("MakeUpdates", $"  Parameters: {arguments}", FileLogger.EventType.Debug);

                    // UseShellExecute must be true for the runas verb to show a Windows elevation
                    // prompt; if the user declines, Process.Start throws and the catch below
                    // records the error.
                    var startInfo = new ProcessStartInfo
                    {
                        FileName = installerToRun,
                        Arguments = arguments,
                        UseShellExecute = true,
                        CreateNoWindow = false,
                        WorkingDirectory = AppPath,
                        Verb = "runas"  // Request admin elevation
                    };

                    var process = Process.Start(startInfo);

                    // With shell execution Process.Start can return null when no new process is
                    // created; the method then returns without stopping the service or exiting.
                    if (process == null)
                    {
                        SafeLog("MakeUpdates", "ERROR: Failed to start InstallUpdate.exe", FileLogger.EventType.Error);
                        return;
                    }

                    SafeLog("MakeUpdates", $"InstallUpdate.exe started (PID: {process.Id})", FileLogger.EventType.Debug);
                    // The pause happens before the service stop or the exit below.
                    Thread.Sleep(3000); // Give installer time to start

                    // Exit application
                    SafeLog("MakeUpdates", "Exiting application for update...", FileLogger.EventType.Debug);

                    // From the UI this method only logs and returns, and the process keeps running
                    // here.
                    if (isFromUI)
                    {
                        SafeLog("MakeUpdates", "Closing UI", FileLogger.EventType.Debug);
                    }
                    else
                    {
                        // Stop the service
                        SafeLog("MakeUpdates", $"Stopping service: {SERVICE_NAME}", FileLogger.EventType.Debug);
                        try
                        {
                            using (ServiceController sc = new ServiceController(SERVICE_NAME))
                            {
                                // A stop is requested only in the running or starting states; any
                                // other state goes straight to the exit.
                                if (sc.Status == ServiceControllerStatus.Running || sc.Status == ServiceControllerStatus.StartPending)
                                {
                                    sc.Stop();
                                    // Waits up to 30 seconds; if the service has not stopped by
                                    // then, WaitForStatus throws, the catch logs a warning, and
                                    // the exit still happens.
                                    sc.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(30));
                                    SafeLog("MakeUpdates", "Service stopped successfully", FileLogger.EventType.Debug);
                                }
                            }
                        }
                        catch (Exception svcEx)
                        {
                            SafeLog("MakeUpdates", $"Could not stop service: {svcEx.Message}", FileLogger.EventType.Warning);
                        }

                        // Ends the process with code 0 whether or not the service stopped.
                        Environment.Exit(0);
                    }
                }
                catch (Exception exeEx)
                {
                    // Launch failures are only reported; the staged files stay in Updates and the
                    // process keeps running.
                    SafeLog("MakeUpdates", $"ERROR starting installer: {exeEx.Message}\nStackTrace: {exeEx.StackTrace}", FileLogger.EventType.Error);
                    UpdateStatus += $"\nERROR: {exeEx.Message}";
                    DownLoadStatus = "ERROR: Failed to start installer.";
                }
            }
            catch (Exception ex)
            {
                SafeLog("MakeUpdates", $"CRITICAL ERROR: {ex.Message}\nStackTrace: {ex.StackTrace}", FileLogger.EventType.Error);
                UpdateStatus += $"\nCRITICAL ERROR: {ex.Message}";
                DownLoadStatus = $"Update failed: {ex.Message}";
            }
        }

        // ═══════════════════════════════════════════════════════════════
        // DOWNLOAD FILE (WITH TIMEOUT & ERROR DETAILS)
        // ═══════════════════════════════════════════════════════════════
        private bool DownloadFile(string localPath, string url)
        {
            // The error fields are reset on each call so callers see only this download's failure
            // text.
            _downloadError = false;
            _downloadErrorMessage = "";

            try
            {
                SafeLog("DownloadFile", $"Downloading: {url}", FileLogger.EventType.Debug);

                // An async download followed by polling lets this method set its own overall time
                // limit while still blocking its caller.
                using (var client = new WebClient())
                {
                    // This is a process-wide setting: it changes the connection limit for later
                    // HTTP requests across the application, not just for this client.
                    ServicePointManager.DefaultConnectionLimit = 10;

                    client.DownloadProgressChanged += (sender, e) =>
                    {
                        try
                        {
                            // TotalBytesToReceive is -1 when the server sends no length, which
                            // FormatSize shows as "-1.0 Bytes"; formatting errors are swallowed so
                            // progress reporting cannot break the download.
                            DownLoadStatus = $"Received {FormatSize(e.BytesReceived)} / {FormatSize(e.TotalBytesToReceive)}";
                        }
                        catch { }
                    };

                    // Captured by the completion handler; the polling loop below reads it to know
                    // when to stop waiting.
                    bool downloadComplete = false;
                    Exception downloadException = null;

                    client.DownloadFileCompleted += (sender, e) =>
                    {
                        // Transfer failures arrive through this event rather than as exceptions,
                        // so the catch blocks below never see them and no HTTP status is added to
                        // their text.
                        if (e.Error != null)
                        {
                            downloadException = e.Error;
                            _downloadError = true;
                            _downloadErrorMessage = e.Error.Message;
                        }
                        else if (e.Cancelled)
                        {
                            _downloadError = true;
                            _downloadErrorMessage = "Download cancelled";
                        }
                        // Set on every completion path, success or not, so the wait loop ends once
                        // the event fires.
                        downloadComplete = true;
                    };

                    // Start async download
                    client.DownloadFileAsync(new Uri(url), localPath);

                    // Wait for completion with 5 minute timeout
                    int timeoutSeconds = 300;
                    int elapsed = 0;
                    // Polls once per second, so a finished download is noticed up to a second
                    // late, and the limit of 300 checks comes to roughly five minutes.
                    while (!downloadComplete && elapsed < timeoutSeconds)
                    {
                        Thread.Sleep(1000);
                        elapsed++;
                    }

                    if (!downloadComplete)
                    {
                        // Cancellation is requested but not awaited, and the method returns false
                        // at once.
                        client.CancelAsync();
                        _downloadError = true;
                        _downloadErrorMessage = "Download timeout (5 minutes)";
                        SafeLog("DownloadFile", $"ERROR: {_downloadErrorMessage}", FileLogger.EventType.Error);
                        return false;
                    }

                    if (downloadException != null)
                    {
                        SafeLog("DownloadFile", $"ERROR: {downloadException.Message}", FileLogger.EventType.Error);
                        return false;
                    }

                    if (_downloadError)
                    {
                        SafeLog("DownloadFile", $"ERROR: {_downloadErrorMessage}", FileLogger.EventType.Error);
                        return false;
                    }

                    // Verify file exists and has content
                    if (!File.Exists(localPath))
                    {
                        _downloadError = true;
                        _downloadErrorMessage = "File not created after download";
                        SafeLog("DownloadFile", $"ERROR: {_downloadErrorMessage}", FileLogger.EventType.Error);
                        return false;
                    }

                    // Rejecting zero-length files stops an empty server response from being parsed
                    // as a manifest or opened as a zip.
                    FileInfo info = new FileInfo(localPath);
                    if (info.Length == 0)
                    {
                        _downloadError = true;
                        _downloadErrorMessage = "Downloaded file is empty (0 bytes)";
                        SafeLog("DownloadFile", $"ERROR: {_downloadErrorMessage}", FileLogger.EventType.Error);
                        return false;
                    }

                    SafeLog("DownloadFile", $"✓ Downloaded: {FormatSize(info.Length)}", FileLogger.EventType.Debug);
                    return true;
                }
            }
            catch (WebException webEx)
            {
                // Reached only when DownloadFileAsync itself throws; failures during the transfer
                // come through the completion event instead.
                _downloadError = true;
                _downloadErrorMessage = $"Web error: {webEx.Message}";
                
                // Get HTTP status code if available
                if (webEx.Response is HttpWebResponse httpResp)
                {
                    // For example, a missing file on the server adds " (HTTP 404: Not Found)" to
                    // the message.
                    _downloadErrorMessage += $" (HTTP {(int)httpResp.StatusCode}: {httpResp.StatusDescription})";
                }
                
                SafeLog("DownloadFile", $"ERROR: {_downloadErrorMessage}", FileLogger.EventType.Error);
                return false;
            }
            catch (Exception ex)
            {
                // Other exceptions land here, such as a UriFormatException from an ill-formed URL.
                _downloadError = true;
                _downloadErrorMessage = ex.Message;
                SafeLog("DownloadFile", $"ERROR: {ex.Message}", FileLogger.EventType.Error);
                return false;
            }
        }

        // ═══════════════════════════════════════════════════════════════
        // HELPER: Get MD5 File Hash
        // ═══════════════════════════════════════════════════════════════
        private static string GetMD5FileHash(string filePath)
        {
            // The file is opened read-only with FileShare.Read, so opening fails if another
            // process holds it open for writing, which CheckHashMismatch turns into an update.
            using (var md5Provider = new MD5CryptoServiceProvider())
            using (var stream = new FileStream(filePath, FileMode.Open, FileAccess.Read, FileShare.Read, 4096))
            {
                byte[] hashBytes = md5Provider.ComputeHash(stream);
                // BitConverter produces 47 characters for the 16-byte digest, uppercase hex pairs
                // separated by dashes, which are normalised later before comparison.
                return BitConverter.ToString(hashBytes);
            }
        }

        // ═══════════════════════════════════════════════════════════════
        // HELPER: Format File Size
        // ═══════════════════════════════════════════════════════════════
        static readonly string[] suffixes = { "Bytes", "KB", "MB", "GB", "TB", "PB" };
        /// <summary>
        /// Divides by 1024 while the rounded quotient is at least 1, stopping at PB; Math.Round on
        /// decimal rounds halves to even, so 512 stays "512.0 Bytes", 513 becomes "0.5 KB" and 1536
        /// becomes "1.5 KB".
        /// </summary>
        public static string FormatSize(Int64 bytes)
        {
            int counter = 0;
            decimal number = bytes;
            while (Math.Round(number / 1024) >= 1 && counter < suffixes.Length - 1)
            {
                number /= 1024;
                counter++;
            }
            // The n1 format follows the current culture, so group and decimal separators depend on
            // machine settings.
            return string.Format("{0:n1} {1}", number, suffixes[counter]);
        }

        // ═══════════════════════════════════════════════════════════════
        // SAFE LOGGING FUNCTION
        // ═══════════════════════════════════════════════════════════════
        private void SafeLog(string methodName, string message, FileLogger.EventType eventType)
        {
            // Any logging failure is swallowed, so a broken log never interrupts an update step.
            try
            {
                // Debug entries are dropped unless the global debug flag is on; warnings and
                // errors always pass through.
                if (eventType == FileLogger.EventType.Debug && !Utility.DebugFlag.Enabled)
                    return;

                // Null settings objects fall back to "UNKNOWN", so logging still works before
                // business or user data is loaded.
                string businessId = SettingsData.sysaRioBusiness?.BusinessID ?? "UNKNOWN";
                string UserID = SettingsData.crmBirdgeUser?.UserID ?? "UNKNOWN";

                FileLogger.AppendLog(
                    businessId,
                    UserID,
                    "LiveUpdateHelper",
                    methodName,
                    eventType,
                    message,
                    true,
                    true,
                    FileLogger.LogCategory.General);
            }
            catch { }
        }
    }

    // ═══════════════════════════════════════════════════════════════
    // UPDATE INFO ITEM MODEL
    // ═══════════════════════════════════════════════════════════════
    public class UpdateInfoItem
    {
        /// <summary>
        /// Relative path of the file under the application directory, and also the name appended to
        /// UpdateURL for the zip download.
        /// </summary>
        public string BinaryName { get; set; } = "";
        /// <summary>
        /// Compared with the local file's ProductVersion after both are reduced to numeric parts.
        /// </summary>
        public string Version { get; set; } = "";
        public string LastModifiedTime { get; set; } = "";
        /// <summary>
        /// Hex digest compared with the local MD5, ignoring case and separators, when the versions
        /// do not decide.
        /// </summary>
        public string MD5FileHash { get; set; } = "";
    }
}
