/*
 * Writes log entries as one JSON line each into daily files in a Logs folder beside the executing
 * assembly, can forward each entry to an SQS handler, and later ships the files to S3. AppendLog
 * builds a LogItem, writes and rotates files under a static lock, and falls back to RetryLogWrite
 * once on IO errors. UploadLogs walks the same folder, uploads each file, deletes earlier days'
 * files after a clean upload, and reports failures back through AppendLog. Failures are printed to
 * the console or swallowed instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Reflection;
using System.Security;
using System.Text;
using System.Threading;

namespace AppLogger
{
    public class FileLogger
    {
        /// <summary>
        /// Directory of the assembly's CodeBase URI with its first five characters and any leading
        /// backslashes removed, giving a local path; all log files live in its Logs subfolder.
        /// </summary>
        private static string AppPath = Path.GetDirectoryName(Assembly.GetExecutingAssembly().GetName().CodeBase).Substring(5).TrimStart('\\');
        /// <summary>
        /// Shared by every AppendLog call in the process, so one entry's folder check, write and
        /// rotation finish before the next starts; other processes are not held back by it.
        /// </summary>
        private static readonly Object _logLock = new object();

        /// <summary>
        /// The chosen member's name is stored as text in LogItem.EventType, so renaming a member
        /// changes what log lines contain.
        /// </summary>
        public enum EventType
        {
            Info,
            Error,
            Warning,
            Information,
            Debug,
            ERROR,
            InfoLog,
            Debug_Verbose,
            Exception,
            regular,
            INFO,
            ErrorLog,
            WarnLog
        }

        /// <summary>
        /// Only Sync changes behavior here: it sends file output to sync_ files, and every other
        /// value goes to app_ files.
        /// </summary>
        public enum LogCategory
        {
            Application,
            Sync,
            General,
            Information,
            GENERAL,
            cruial,
            ERROR,
            Both,
            Log,
            Entry,
            Root,
            Functionality,
            DataBridge,
            misc,
            INFO,
            Detail
        }

        /// <summary>
        /// Builds one LogItem stamped with local time and machine name, then runs two independent
        /// steps, the file write when LogInLogFiles is true and the SQS send when isUploadtoSQS is
        /// true; a failure in the first does not stop the second.
        /// </summary>
        public static void AppendLog(string BusinessID, string UserName, string ModuleName,
            string eventName, EventType objEventType, string logtext, bool LogInLogFiles = true,
            bool isUploadtoSQS = true, LogCategory logCategory = LogCategory.Application)
        {
            try
            {
                LogItem objItem = new LogItem
                {
                    EventName = eventName,
                    EventTime = DateTime.Now,
                    EventType = objEventType.ToString(),
                    Logtext = logtext,
                    ModuleName = ModuleName,
                    BusinessID = BusinessID,
                    MachineName = Environment.MachineName,
                    UserName = UserName
                };

                if (LogInLogFiles)
                {
                    // Critical section to prevent concurrent access
                    lock (_logLock)
                    {
                        try
                        {
                            // Ensure log directory exists
                            if (!Directory.Exists(Path.Combine(AppPath, "Logs")))
                            {
                                Directory.CreateDirectory(Path.Combine(AppPath, "Logs"));
                            }

                            // Use different filenames based on category
                            string logFileName;
                            // Files are per local day, e.g. a Sync entry goes to sync_yyyyMMdd.log
                            // and any other to app_yyyyMMdd.log; FileMode.Append creates a missing
                            // file, so each day starts a new one.
                            if (logCategory == LogCategory.Sync)
                            {
                                logFileName = "sync_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                            }
                            else
                            {
                                logFileName = "app_" + DateTime.Now.ToString("yyyyMMdd") + ".log";
                            }

                            string logPath = System.IO.Path.Combine(AppPath, "Logs", logFileName);

                            // Use FileStream with explicit sharing and writing modes
                            using (FileStream fs = new FileStream(
                                logPath,
                                FileMode.Append,      // Always append
                                FileAccess.Write,     // Only write access
                                FileShare.ReadWrite)) // Allow others to read/write
                            using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                            {
                                sw.WriteLine(JsonConvert.SerializeObject(objItem));
                            }

                            // Log rotation - rename if file gets too large
                            FileInfo fileInfo = new FileInfo(logPath);
                            // Size is checked after the write, so the entry that crosses
                            // 10,000,000 bytes stays in the file being archived.
                            if (fileInfo.Length > 10000000L) // 10MB
                            {
                                try
                                {
                                    // Adds the current time, e.g. app_yyyyMMdd.log becomes
                                    // app_yyyyMMdd_HHmmss.log, and the next write that day
                                    // recreates app_yyyyMMdd.log.
                                    string newName = logFileName.Replace(".log", "_" + DateTime.Now.ToString("HHmmss") + ".log");
                                    string newPath = System.IO.Path.Combine(AppPath, "Logs", newName);
                                    File.Move(logPath, newPath);
                                }
                                catch (Exception moveEx)
                                {
                                    // Log the error but continue execution
                                    Console.WriteLine("Failed to archive log: " + moveEx.Message);
                                }
                            }
                        }
                        catch (IOException ioEx)
                        {
                            // Log IO errors but don't crash the application
                            Console.WriteLine("IO Error, retrying: " + ioEx.Message);
                            // Try once more after a short delay
                            Thread.Sleep(100);
                            // Reached only for IOException, after a 100 ms pause still inside the
                            // lock, so other writers wait; the retry writes the item once without
                            // creating the folder or rotating.
                            RetryLogWrite(objItem, logCategory);
                        }
                        catch (Exception ex)
                        {
                            // Log any other exceptions but don't crash
                            Console.WriteLine("Log file error: " + ex.Message);
                        }
                    }
                }

                // Runs whether or not the file write happened or succeeded, passing the same
                // LogItem with the Log object type.
                try
                {
                    // Continue with SQS upload regardless of file logging status
                    if (isUploadtoSQS)
                    {
                        Utility.AmazonSQSHandler objAWS = new Utility.AmazonSQSHandler();
                        objAWS.SendDataToServerUsingSQS(BusinessID, Utility.AmazonSQSHandler.SQSObjectType.Log, objItem);
                    }
                }
                catch (Exception sqsEx)
                {
                    // Log SQS errors but don't crash the app
                    Console.WriteLine("SQS upload failed: " + sqsEx.Message);
                }
            }
            catch (Exception ex)
            {
                // Final fallback - make sure we don't crash the application
                Console.WriteLine("AppendLog error: " + ex.Message);
            }
        }

        // Helper method to retry log writing once
        private static void RetryLogWrite(LogItem objItem, LogCategory logCategory)
        {
            // Rebuilds the file name from the current time, so a retry just after midnight lands
            // in the next day's file; any failure ends at the console.
            try
            {
                string logFileName = logCategory == LogCategory.Sync ?
                    "sync_" + DateTime.Now.ToString("yyyyMMdd") + ".log" :
                    "app_" + DateTime.Now.ToString("yyyyMMdd") + ".log";

                string logPath = System.IO.Path.Combine(AppPath, "Logs", logFileName);

                using (FileStream fs = new FileStream(
                    logPath,
                    FileMode.Append,
                    FileAccess.Write,
                    FileShare.ReadWrite))
                using (StreamWriter sw = new StreamWriter(fs, Encoding.UTF8))
                {
                    sw.WriteLine(JsonConvert.SerializeObject(objItem));
                }
            }
            catch (Exception ex)
            {
                // Just log to console if retry fails - don't throw
                Console.WriteLine("Log retry failed: " + ex.Message);
            }
        }
        /// <summary>
        /// Uploads every file in Logs with the given credentials and removes uploaded files from
        /// earlier days; LocationID goes into AppendLog's UserName slot when a failure is reported.
        /// A missing folder or other error ends the run silently.
        /// </summary>
        public static void UploadLogs(string BusinessID, string LocationID, SecureString key, SecureString secret)
        {
            try
            {
                DirectoryInfo dir = new DirectoryInfo(Path.Combine(AppPath, "Logs"));
                // The list is taken once, so files created during the loop are not uploaded in
                // this run.
                System.IO.FileInfo[] files = dir.GetFiles();
                foreach (System.IO.FileInfo file in files)
                {
                    Utility.S3LogUploader objS3 = new Utility.S3LogUploader(key,secret);
                    string remarks = string.Empty;
                    objS3.UploadLogFileonAmazon(BusinessID, LocationID, file.FullName, out remarks);
                    // Empty remarks means the upload succeeded; the file is then deleted only if
                    // last written at or before today's local midnight, e.g. a file last written
                    // yesterday evening is deleted and one written this morning is kept.
                    if(remarks.Length == 0)
                    {
                        //using file modified date instead of curtDateTime as because.. different regions may have different times.. extreme corner case 
                        if (file.LastWriteTime <= DateTime.Now.Date)
                        {
                            try
                            {
                                // A failed delete is ignored, so the file stays and is uploaded
                                // again on the next run.
                                file.Delete();
                            }
                            catch { }
                        }
                    }
                    else
                    {
                        // The remarks become an Error entry in the app file and are sent to SQS,
                        // which can add a line to today's file while the loop runs.
                        AppendLog(BusinessID, LocationID, "UploadLogs", System.Reflection.MethodBase.GetCurrentMethod().Name,
                           FileLogger.EventType.Error, remarks, true, true, FileLogger.LogCategory.Application); //for logging remarks into logger service
                    }
                }
            }
            catch
            {

            }
        }
    }
}
