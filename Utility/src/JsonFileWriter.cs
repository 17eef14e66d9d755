/*
 * Writes a list to a JSON file and reports the outcome as a bool plus a message. The list is first
 * checked by serializing up to its first 100 items one by one, stopping after five failures; any
 * failure aborts before the file is touched. The full list is then streamed into an indented file
 * with nulls omitted, reference loops skipped and ISO dates. Serializer errors in that pass are
 * recorded and skipped instead of stopping the write. On success the out message still holds text:
 * a SUCCESS line with the size, or a WARNING listing the skipped errors.
 */
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;

namespace Utility
{
    public static class JsonFileWriter
    {
        /// <summary>
        /// Writes a list of objects to a JSON file using streaming serialization with comprehensive error handling
        /// </summary>
        /// <typeparam name="T">The type of objects in the list</typeparam>
        /// <param name="data">The list of objects to write</param>
        /// <param name="fileName">The target JSON file path</param>
        /// <param name="errorMessage">Output parameter that will contain error details if the operation fails</param>
        /// <returns>True if the operation succeeds, false otherwise</returns>
        public static bool WriteToJsonFile<T>(List<T> data, string fileName, out string errorMessage)
        {
            // Set first so that every return path, including the early exits, assigns the out
            // parameter.
            errorMessage = string.Empty;

            if (data == null)
            {
                errorMessage = "Data cannot be null.";
                return false;
            }

            if (string.IsNullOrWhiteSpace(fileName))
            {
                errorMessage = "File name cannot be null or empty.";
                return false;
            }

            try
            {
                // Validate directory exists
                string directory = Path.GetDirectoryName(fileName);
                // A bare file name has no directory part, so nothing is created and the file lands
                // in the current directory.
                if (!string.IsNullOrEmpty(directory) && !Directory.Exists(directory))
                {
                    Directory.CreateDirectory(directory);

                }

                // Pre-validate sample data to catch common issues
                var validationErrors = new List<string>();
                // Only the first 100 items are sampled. Later items are checked only by the
                // streaming pass, whose errors are recorded rather than fatal.
                for (int i = 0; i < Math.Min(data.Count, 100); i++)
                {
                    try
                    {
                        // Try to validate each item can be serialized
                        JsonConvert.SerializeObject(data[i], new JsonSerializerSettings { ReferenceLoopHandling = ReferenceLoopHandling.Ignore });
                    }
                    catch (Exception ex)
                    {
                        validationErrors.Add($"Record #{i}: {ex.Message}");
                        // Five errors are enough to fail, so collecting stops there and a large
                        // bad list is not fully scanned.
                        if (validationErrors.Count >= 5)
                            break;
                    }
                }

                if (validationErrors.Count > 0)
                {
                    errorMessage = $"Data validation failed. Found {validationErrors.Count} problematic records:\n" +
                                 string.Join("\n", validationErrors);
                    return false;
                }

                // Write with streaming for memory efficiency
                using (StreamWriter sw = File.CreateText(fileName))
                using (JsonTextWriter writer = new JsonTextWriter(sw))
                {
                    writer.Formatting = Newtonsoft.Json.Formatting.Indented;

                    JsonSerializer serializer = new JsonSerializer
                    {
                        NullValueHandling = NullValueHandling.Ignore,
                        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
                        DateFormatHandling = DateFormatHandling.IsoDateFormat
                    };

                    // Track serialization errors
                    StringBuilder serializationErrors = new StringBuilder();
                    // Marking each error handled lets the serializer skip the failing member and
                    // go on. A partly serialized file is still produced, and the method can still
                    // return true.
                    serializer.Error += (sender, args) =>
                    {
                        serializationErrors.AppendLine($"Serialization error at '{args.ErrorContext.Path}': {args.ErrorContext.Error.Message}");
                        args.ErrorContext.Handled = true; // Continue on error
                    };

                    serializer.Serialize(writer, data);

                    if (serializationErrors.Length > 0)
                    {
                        errorMessage = serializationErrors.ToString();
                    }
                }

                // Verify file was written
                if (File.Exists(fileName))
                {
                    // The size uses integer division by 1024, so 1,536 bytes shows as 1 KB and any
                    // file under 1,024 bytes shows as 0 KB.
                    long fileSize = new FileInfo(fileName).Length;
                    if (string.IsNullOrEmpty(errorMessage))
                        errorMessage = $"SUCCESS: File created ({fileSize / 1024:N0} KB)";
                    else
                        errorMessage = $"WARNING: File created ({fileSize / 1024:N0} KB) but with errors:\n{errorMessage}";

                    // True covers both the clean and the warning outcome. Callers tell them apart
                    // by the SUCCESS or WARNING prefix of the message.
                    return true;
                }
                else
                {
                    errorMessage = "File was not created even though no exception was thrown.";
                    return false;
                }
            }
            catch (JsonSerializationException jsonEx)
            {
                errorMessage = $"JSON SERIALIZATION ERROR:\n" +
                              $"  Message: {jsonEx.Message}\n" +
                              $"  Path: {jsonEx.Path}\n" +
                              $"  LineNumber: {jsonEx.LineNumber}";

                if (jsonEx.InnerException != null)
                    errorMessage += $"\n  InnerException: {jsonEx.InnerException.Message}";

                return false;
            }
            catch (OutOfMemoryException)
            {
                // data is known to be non-null here, since null was rejected before the try.
                errorMessage = $"OUT OF MEMORY: {data.Count:N0} records too large. Try batching into smaller files.";
                return false;
            }
            catch (IOException ioEx)
            {
                errorMessage = $"FILE I/O ERROR:\n" +
                              $"  Message: {ioEx.Message}\n" +
                              $"  File: {fileName}\n" +
                              $"  HResult: {ioEx.HResult}";
                return false;
            }
            catch (UnauthorizedAccessException accessEx)
            {
                errorMessage = $"ACCESS DENIED: Cannot write to '{fileName}'. Check permissions.\n" +
                              $"  Details: {accessEx.Message}";
                return false;
            }
            catch (Exception ex)
            {
                errorMessage = $"UNEXPECTED ERROR ({ex.GetType().Name}):\n" +
                              $"  Message: {ex.Message}\n" +
                              $"  StackTrace: {ex.StackTrace}";
                return false;
            }
        }
    }
}
