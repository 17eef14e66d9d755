/*
 * Uploads local files to Amazon S3 and keeps one database file per business and location along
 * with a single backup copy. Each instance holds one S3 client in US East 2, built from
 * SecureString keys through CommonAWSProvider. The upload methods build object keys from the
 * business id, the location id and the file's own name, and report errors through an out string
 * instead of throwing. ProcessAndUploadFile writes raw bytes to disk and hands the file to
 * UploadBAAFileonAmazon. UploadDatabaseFileOnAmazon copies the current Settings.db to
 * Settings_previous.db before overwriting it, and DownloadDatabaseFileFromAmazon falls back to
 * that copy when Settings.db is missing.
 */
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.S3.Transfer;
using Amazon.SQS;
using Newtonsoft.Json;
using System;
using System.Net;
using System.IO;
using System.Security;
using System.Threading.Tasks; // For async methods (optional)

namespace Utility
{
    public class S3LogUploader
    {
        private readonly AmazonS3Client _s3Client;

        /// <summary>
        /// Both keys are required before the client is built.
        /// </summary>
        public S3LogUploader(SecureString skey, SecureString sSecret)
        {
            if (skey == null || sSecret == null)
            {
                throw new ArgumentNullException("AWS keys cannot be null.");
            }

            var credentials = new CommonAWSProvider(skey, sSecret);
          
            _s3Client = new AmazonS3Client(credentials, Amazon.RegionEndpoint.USEast2);
        }
        /// <summary>
        /// Uploads a document to a fixed bucket under
        /// businessId/locationId/patientId/pmsDocumentId_fileName and returns the key through
        /// s3Key. The ids are inserted as given; only the file name is cut down to its last
        /// segment.
        /// </summary>
        public bool UploadPatientDocument(string filePath, string businessId, string locationId, string patientId, string pmsDocumentId, string fileName, out string s3Key, out string ErrorString)
        {
            s3Key = string.Empty;
            ErrorString = string.Empty;

            try
            {
                // Checked up front so that a missing source gives a clear message instead of a
                // transfer exception.
                if (string.IsNullOrEmpty(filePath) || !File.Exists(filePath))
                {
                    ErrorString = "Source file not found: " + filePath;
                    return false;
                }

                // Sanitize file name from the CRM
                string cleanFileName = Path.GetFileName(fileName);
                // Path.GetFileName drops any folder parts, so a name like "..\scans\x.pdf" becomes
                // x.pdf and cannot add path segments to the key. A null name, or one that ends in
                // a separator, falls back to the source file's own name.
                if (string.IsNullOrEmpty(cleanFileName))
                {
                    cleanFileName = Path.GetFileName(filePath);
                }

                // Structure: businessId/locationId/patientId/pmsDocumentId_fileName
                s3Key = $"{businessId}/{locationId}/{patientId}/{pmsDocumentId}_{cleanFileName}";

                // With ids B1, L2, P3, D4 and file x.pdf, the key is B1/L2/P3/D4_x.pdf. Upload
                // blocks until the transfer finishes, and the utility is disposed right after.
                using (var fileTransferUtility = new TransferUtility(_s3Client))
                {
                    var request = new TransferUtilityUploadRequest
                    {
                        BucketName = "sysariopatientdocument",
                        FilePath = filePath,
                        Key = s3Key
                    };

                    fileTransferUtility.Upload(request);
                }

                return true;
            }
            catch (AmazonS3Exception ex)
            {
                // s3Key keeps the computed key even when the upload fails, so callers must check
                // the return value.
                ErrorString = $"S3Error: StatusCode={ex.StatusCode}, ErrorCode={ex.ErrorCode}, Message={ex.Message}";
                return false;
            }
            catch (Exception ex)
            {
                ErrorString = $"{ex.GetType().Name}: {ex.Message}";
                return false;
            }
        }

        /// <summary>
        /// Uploads a log file to a fixed bucket under BusinessID/LocationID/file name, keeping only
        /// the last segment of the local path. For example, C:\logs\a.txt with B1 and L2 becomes
        /// B1/L2/a.txt. Failure shows only through ErrorString.
        /// </summary>
        public string UploadLogFileonAmazon(string BusinessID, string LocationID, string fileName, out string ErrorString)
        {
            string s3URL = "";
            ErrorString = string.Empty;

            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                string keyName = BusinessID + "/" + LocationID + "/" + fileInfo.Name;

                using (var fileTransferUtility = new TransferUtility(_s3Client))
                {
                    var fileTransferRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = "crmdatalogs",
                        FilePath = fileName,
                        Key = keyName
                    };
                    fileTransferUtility.Upload(fileTransferRequest);
                }
            }
            catch (Exception e)
            {
                ErrorString = e.Message;
            }

            return s3URL;
        }

        /// <summary>
        /// Saves the bytes to a temp file and moves it into the application's base directory under
        /// FileName. It then uploads that copy through UploadBAAFileonAmazon and returns that
        /// method's result.
        /// </summary>
        public string ProcessAndUploadFile(byte[] fileBytes, string BusinessID, string LocationID, string FileName, out string ErrorString)
        {
            ErrorString = string.Empty;

            string appPath = AppDomain.CurrentDomain.BaseDirectory;
            string tempPath = Path.Combine(Path.GetTempPath(), "temp_" + FileName);
            string localPath = Path.Combine(appPath, FileName);

            try
            {
                // Write the byte array to a temporary file.
                File.WriteAllBytes(tempPath, fileBytes);

                // If a file with the same name exists in the target location, remove it first.
                if (File.Exists(localPath))
                {
                    // Read-only attributes are cleared so that Delete can remove the file. The
                    // delete is needed because File.Move throws when the destination already
                    // exists.
                    File.SetAttributes(localPath, FileAttributes.Normal);
                    File.Delete(localPath);
                }

                // Move the temp file to the final location.
                File.Move(tempPath, localPath);

                // The moved file stays in the application directory after the upload.
                return UploadBAAFileonAmazon(BusinessID, LocationID, localPath, out ErrorString);
            }
            catch (Exception ex)
            {
                ErrorString = ex.Message;
                return string.Empty;
            }
            finally
            {
                // Clean up temp file if it exists.
                if (File.Exists(tempPath))
                {
                    // After a successful move the temp path no longer exists. This only removes a
                    // temp file left behind by a failure between the write and the move.
                    File.Delete(tempPath);
                }
            }
        }


        /// <summary>
        /// Uses the same key layout as UploadLogFileonAmazon but a different fixed bucket. Any
        /// failure is reported through ErrorString.
        /// </summary>
        public string UploadBAAFileonAmazon(string BusinessID, string LocationID, string fileName, out string ErrorString)
        {           
            string s3URL = "";
            ErrorString = string.Empty;
            try
            {                 
                FileInfo fileInfo = new FileInfo(fileName);
                string keyName = BusinessID + "/" + LocationID + "/" + fileInfo.Name;
                using (var fileTransferUtility = new TransferUtility(_s3Client))
                {
                    var fileTransferRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = "crmdatabaa",
                        FilePath = fileName,
                        Key = keyName,
                    };
                    fileTransferUtility.Upload(fileTransferRequest);
                }
            }
            catch (Exception e)
            {
                ErrorString = e.Message;
            }

            return s3URL;
        }

        /// <summary>
        /// Uses the same key layout, in the bucket that also holds the database copies. Returns
        /// true only after Upload returns, and separates S3 service errors, with status and error
        /// code, from other exceptions.
        /// </summary>
        public bool UploadDataFileonAmazon(string BusinessID, string LocationID, string fileName, out string ErrorString)
        {
            bool Success = false;
            ErrorString = string.Empty;
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                string keyName = BusinessID + "/" + LocationID + "/" + fileInfo.Name;
                using (var fileTransferUtility = new TransferUtility(_s3Client))
                {
                    var fileTransferRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = "sysariointegratordata",
                        FilePath = fileName,
                        Key = keyName,
                    };
                    fileTransferUtility.Upload(fileTransferRequest);
                }
                Success = true;
            }
            catch (AmazonS3Exception ex)
            {
                ErrorString = $"S3Error: StatusCode={ex.StatusCode}, ErrorCode={ex.ErrorCode}, Message={ex.Message}";
            }
            catch (Exception ex)
            {
                ErrorString = $"{ex.GetType().Name}: {ex.Message}";
            }

            return Success;
        }

        /// <summary>
        /// Works like UploadDataFileonAmazon for another fixed bucket, but ErrorString keeps only
        /// the exception message.
        /// </summary>
        public bool UploadQueryResultFileOnAmazon(string BusinessID, string LocationID, string fileName, out string ErrorString)
        {
            bool Success = false;
            ErrorString = string.Empty;
            try
            {
                FileInfo fileInfo = new FileInfo(fileName);
                string keyName = BusinessID + "/" + LocationID + "/" + fileInfo.Name;
                using (var fileTransferUtility = new TransferUtility(_s3Client))
                {
                    var fileTransferRequest = new TransferUtilityUploadRequest
                    {
                        BucketName = "sysariointegratorqueryresult",
                        FilePath = fileName,
                        Key = keyName,
                    };
                    fileTransferUtility.Upload(fileTransferRequest);
                }
                Success = true;
            }
            catch (Exception e)
            {
                ErrorString = e.Message;
            }

            return Success;
        }

        /// <summary>
        /// Copies the current Settings.db in S3 to Settings_previous.db,
        /// then uploads the local database file as Settings.db
        /// </summary>
        public bool UploadDatabaseFileOnAmazon(string businessId, string locationId, string filePath, out string errorString)
        {
            errorString = string.Empty;
            bool success = false;

            try
            {
                // The local file must exist; otherwise nothing in S3 changes.
                if (!File.Exists(filePath))
                {
                    errorString = $"Database file not found: {filePath}";
                    return false;
                }

                // Structure: databases/{BusinessID}/{LocationID}/Settings.db
                string keyName = $"databases/{businessId}/{locationId}/Settings.db";

                // ============================================
                // STEP 1: Backup current database to _previous.db
                // ============================================
                string previousKeyName = $"databases/{businessId}/{locationId}/Settings_previous.db";

                // The backup step is best effort: any failure here is logged and the upload still
                // runs. That can leave Settings_previous.db holding an older version than the one
                // being replaced.
                try
                {
                    // Check if current database exists in S3
                    var metadataRequest = new GetObjectMetadataRequest
                    {
                        BucketName = "sysariointegratordata",
                        Key = keyName
                    };

                    // Serves as an existence check. A missing object throws a NotFound S3
                    // exception, which skips the copy and lands in the first-upload branch.
                    _s3Client.GetObjectMetadataAsync(metadataRequest).GetAwaiter().GetResult();

                    // Copy current database to _previous location
                    var copyRequest = new CopyObjectRequest
                    {
                        SourceBucket = "sysariointegratordata",
                        SourceKey = keyName,
                        DestinationBucket = "sysariointegratordata",
                        DestinationKey = previousKeyName
                    };

                    // Overwrites any earlier Settings_previous.db, so only one generation of
                    // backup exists. This step must run before the upload below, or the backup
                    // would hold the new file.
                    var copyResponse = _s3Client.CopyObjectAsync(copyRequest).Result;

                    if (copyResponse.HttpStatusCode == HttpStatusCode.OK)
                    {
                        Console.WriteLine($"Previous database backed up to {previousKeyName}");
                    }
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // No existing database to backup (first upload)
                    Console.WriteLine("First database upload - no previous version to backup");
                }
                catch (Exception ex)
                {
                    // Log but don't fail the upload if backup fails
                    Console.WriteLine($"Warning: Could not backup previous database: {ex.Message}");
                }

                // ============================================
                // STEP 2: Upload the main database file
                // ============================================
                var fileInfo = new FileInfo(filePath);
                var fileSize = fileInfo.Length;

                var transferUtility = new TransferUtility(_s3Client);
                // PartSize is 5 * 1024 * 1024 = 5,242,880 bytes, the smallest part S3 accepts in a
                // multipart upload. The metadata records the upload time in UTC, both ids and the
                // size, and the download reads the upload time back.
                var fileTransferRequest = new TransferUtilityUploadRequest
                {
                    BucketName = "sysariointegratordata",
                    Key = keyName,
                    FilePath = filePath,
                    ContentType = "application/octet-stream",
                    PartSize = 5 * 1024 * 1024,
                    Metadata =
    {
        ["UploadDate"] = DateTime.UtcNow.ToString("yyyy-MM-dd HH:mm:ss"),
        ["BusinessID"] = businessId,
        ["LocationID"] = locationId,
        ["FileSize"] = fileSize.ToString()
    }
                };

                // Blocking with GetAwaiter().GetResult surfaces the original exception to the
                // catches below.
                transferUtility.UploadAsync(fileTransferRequest).GetAwaiter().GetResult();                 

                success = true;                 
             }
            catch (AggregateException aggEx)
            {
                // Unwraps to the innermost exception so that the message names the real cause.
                var actualEx = aggEx.GetBaseException();
                errorString = $"S3 upload failed: {actualEx.GetType().Name}: {actualEx.Message}";
            }
            catch (AmazonS3Exception s3Ex)
            {
                errorString = $"S3 error {s3Ex.ErrorCode} ({s3Ex.StatusCode}): {s3Ex.Message}";
            }
            catch (Exception ex)
            {
                errorString = $"S3 upload exception: {ex.GetType().Name}: {ex.Message}";
                success = false;
            }

            return success;
        }

        /// <summary>
        /// Downloads the latest database file from S3 on server startup
        /// Falls back to _previous.db if main file doesn't exist
        /// </summary>
        public bool DownloadDatabaseFileFromAmazon(string businessId, string locationId, string localFilePath, out string errorString)
        {
            errorString = string.Empty;
            bool success = false;

            try
            {
                // Primary key: Settings.db
                string keyName = $"databases/{businessId}/{locationId}/Settings.db";

                // ============================================
                // Try to download main Settings.db first
                // ============================================
                try
                {
                    // The metadata call doubles as an existence check. NotFound switches to the
                    // previous copy, while any other error goes to the outer catch and fails the
                    // download.
                    var metadataRequest = new GetObjectMetadataRequest
                    {
                        BucketName = "sysariointegratordata",
                        Key = keyName
                    };

                    var metadataResponse = _s3Client.GetObjectMetadataAsync(metadataRequest).GetAwaiter().GetResult();

                    // Reads back the upload time written as UploadDate metadata by
                    // UploadDatabaseFileOnAmazon.
                    string uploadDate = metadataResponse.Metadata["x-amz-meta-uploaddate"] ?? "Unknown";
                    long fileSize = metadataResponse.ContentLength;

                    Console.WriteLine($"Found database backup - Size: {fileSize} bytes, Last uploaded: {uploadDate}");
                }
                catch (AmazonS3Exception ex) when (ex.StatusCode == HttpStatusCode.NotFound)
                {
                    // Main file doesn't exist - try _previous.db as fallback
                    keyName = $"databases/{businessId}/{locationId}/Settings_previous.db";

                    try
                    {
                        var fallbackMetadataRequest = new GetObjectMetadataRequest
                        {
                            BucketName = "sysariointegratordata",
                            Key = keyName
                        };

                        // Wait wraps a failure in AggregateException. The bare catch treats any
                        // failure, not only NotFound, as meaning no backup exists.
                        _s3Client.GetObjectMetadataAsync(fallbackMetadataRequest).Wait();
                        Console.WriteLine("Main database not found, using backup version");
                    }
                    catch
                    {
                        errorString = "No database backup found in S3 (neither current nor previous version)";
                        return false;
                    }
                }

                // ============================================
                // Download the file
                // ============================================
                var getObjectRequest = new GetObjectRequest
                {
                    BucketName = "sysariointegratordata",
                    Key = keyName
                };

                // Downloads into a side file first, so an interrupted transfer leaves any existing
                // local database untouched. Result wraps failures in AggregateException, so the
                // outer catch reports the wrapper's message.
                using (var response = _s3Client.GetObjectAsync(getObjectRequest).Result)
                using (var responseStream = response.ResponseStream)
                using (var fileStream = File.Create(localFilePath + ".download"))
                {
                    responseStream.CopyTo(fileStream);
                }
                // Copying with overwrite and then deleting the side file replaces the target even
                // when it already exists.
                File.Copy(localFilePath + ".download", localFilePath, true);
                File.Delete(localFilePath + ".download");

                // ============================================
                // Verify download was successful
                // ============================================
                success = File.Exists(localFilePath);

                if (!success)
                {
                    errorString = "Download completed but file not found on disk";
                }
                else
                {
                    var localFileInfo = new FileInfo(localFilePath);

                    // Verify file isn't empty
                    if (localFileInfo.Length == 0)
                    {
                        // An empty download has already replaced the local file by this point, so
                        // deleting it leaves no local database at all.
                        errorString = "Downloaded file is empty (0 bytes)";
                        File.Delete(localFilePath);
                        success = false;
                    }
                }
            }
            catch (Exception ex)
            {
                errorString = $"S3 download exception: {ex.Message}";
                success = false;
            }

            return success;
        }
    }
}
