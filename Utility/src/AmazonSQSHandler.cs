/*
 * Sends objects to Amazon SQS queues as JSON messages, either one at a time or in batches of ten.
 * The handler is built from keys held as SecureString, which CommonAWSProvider turns into
 * credentials for an SQS client and an S3 client in US East 2. The SQSObjectType value picks the
 * queue. Every enum member after DataSync shares its value, so all of them route to the data sync
 * queue. For FIFO grouping, each body is serialized and read back as CRMUploadModel to get
 * LocationID and TableName, which are joined with BusinessID into the message group id. The batch
 * method does this for every type and the single send only for DataSync; both log failures to the
 * console and return false.
 */
using Amazon.SQS;
using Amazon.SQS.Model;
using DataModels.CRMModels;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
namespace Utility
{
    public class AmazonSQSHandler
    {
        /// <summary>
        /// The send methods go through this client. It is unset when the parameterless constructor
        /// was used.
        /// </summary>
        public AmazonSQSClient Client { get { return _sqsClient; } }
        public Amazon.S3.AmazonS3Client S3Client { get { return _s3Client; } }

        private readonly AmazonSQSClient _sqsClient;
        private readonly Amazon.S3.AmazonS3Client _s3Client;
        private static AmazonSQSClient _client;
 
        static string LogQueueURL = "https://sqs.us-east-2.amazonaws.com/000000000000/api-logs-queue";
        static string ContactQueueURL = "";
        static string AdditionalDataQueueURL = "";
        static string DataSyncQueueURL = "https://sqs.us-east-2.amazonaws.com/000000000000/DataUploadQueue.fifo";
       
        /// <summary>
        /// Every member from SQSObjectType_MasterData on has the same value as DataSync, so
        /// switches and equality checks treat it as DataSync. For example, SQSObjectType.CRM ==
        /// SQSObjectType.DataSync is true.
        /// </summary>
        public enum SQSObjectType
        {
            Log,
            Contact,
            AdditionalData,
            DataSync,
            SQSObjectType_MasterData = DataSync,
            CRMData = DataSync,
            Integration = DataSync,
            SQSTypeCRMBulkSync = DataSync,
            BulkInsuranceCompany = DataSync,
            CRM = DataSync,
            BulkUpload = DataSync,
            CRMUploadData = DataSync,
            SyncFile = DataSync,
            FileLocationOnS3 = DataSync,
            Locations = DataSync
        }

        /// <summary>
        /// Leaves both clients unset. Sending through an instance built this way fails inside the
        /// try, and the send methods return false.
        /// </summary>
        public AmazonSQSHandler()
        {

        }

        /// <summary>
        /// Both keys are required. They are wrapped in one CommonAWSProvider, so the SQS and S3
        /// clients share the same credentials.
        /// </summary>
        public AmazonSQSHandler(SecureString sKey, SecureString sSecret)
        {
            if (sKey == null || sSecret == null)
            {
                throw new ArgumentNullException("AWS keys cannot be null.");
            }

            var credentials = new CommonAWSProvider(sKey, sSecret);
            _sqsClient = new AmazonSQSClient(credentials, Amazon.RegionEndpoint.USEast2);
            _s3Client = new Amazon.S3.AmazonS3Client(credentials, Amazon.RegionEndpoint.USEast2);
        }

        /// <summary>
        /// Sends multiple objects to SQS using batch operations for maximum performance.
        /// Automatically splits into batches of 10 (AWS SQS limit) for optimal throughput.
        /// </summary>
        /// <param name="BusinessID">Business ID for message group</param>
        /// <param name="sQSObjectType">Type of SQS queue</param>
        /// <param name="objects">List of objects to send</param>
        /// <returns>True if all messages sent successfully</returns>
        public bool SendDataToServerUsingSQSMultipleObject(string BusinessID, SQSObjectType sQSObjectType, List<object> objects)
        {
            // A null or empty list counts as success and never touches SQS.
            if (objects == null || objects.Count == 0)
                return true;

            bool success = true;

            try
            {
                // Callers without a business id still get a fixed prefix for the message group.
                if (string.IsNullOrEmpty(BusinessID))
                {
                    BusinessID = "NotLoggedIn";
                }

                // Get queue URL once per batch operation
                string queueURL = GetQueueUrl(sQSObjectType);

                // Split objects into batches of 10 (AWS SQS limit)
                var batches = objects
                    .Select((obj, index) => new { obj, index })
                    .GroupBy(x => x.index / 10)
                    .Select(g => g.Select(x => x.obj).ToList())
                    .ToList();

                // Send all batches in parallel for maximum speed
                var tasks = new List<System.Threading.Tasks.Task<SendMessageBatchResponse>>();

                // Batches come from grouping items by index / 10. With 23 objects, indexes 0–9,
                // 10–19 and 20–22 give batches of 10, 10 and 3, and each batch becomes one
                // SendMessageBatch request.
                foreach (var batch in batches)
                {
                    var sendRequest = new SendMessageBatchRequest
                    {
                        QueueUrl = queueURL,
                        Entries = batch.Select((message, idx) =>
                        {
                            // Extract LocationID and TableName from the message itself
                            // This ensures tables with same PrimaryKey (like Document: LocationId+PmsDocumentId)
                            // go to the same message group (location_Document) and maintain FIFO order
                            string locationId = "UNKNOWN";
                            string tableName = "UNKNOWN";

                            try
                            {
                                // Serializing and then deserializing maps any message shape onto
                                // CRMUploadModel. Properties it lacks stay null and fall back to
                                // UNKNOWN, and a failure silently keeps both defaults.
                                var crmModel = Newtonsoft.Json.JsonConvert.DeserializeObject<CRMUploadModel>(
                                    Newtonsoft.Json.JsonConvert.SerializeObject(message));
                                // LocationID is used as it stands, while TableName is trimmed, so
                                // a TableName of " Document " groups as Document.
                                locationId = crmModel?.LocationID ?? "UNKNOWN";
                                if (!string.IsNullOrWhiteSpace(crmModel?.TableName))
                                {
                                    tableName = crmModel.TableName.Trim();
                                }
                            }
                            catch
                            {
                                // If deserialization fails, use UNKNOWN
                            }

                            // Each entry gets a fresh GUID as Id, which keeps ids unique within
                            // the batch, and a fresh deduplication id, so two identical bodies are
                            // not collapsed as duplicates. For BusinessID "B1", LocationID "L7"
                            // and TableName "Document" the group id is B1_L7_Document, which keeps
                            // FIFO order per business, location and table.
                            return new SendMessageBatchRequestEntry
                            {
                                Id = Guid.NewGuid().ToString(),
                                MessageBody = Newtonsoft.Json.JsonConvert.SerializeObject(message),
                                MessageGroupId = BusinessID.Trim() + "_" + locationId + "_" + tableName,
                                MessageDeduplicationId = Guid.NewGuid().ToString("N")
                            };
                        }).ToList()
                    };

                    // Requests are started back to back and run concurrently. Messages of one
                    // group that are split across batches may therefore reach the queue in any
                    // batch order.
                    tasks.Add(this.Client.SendMessageBatchAsync(sendRequest));
                }

                // Wait for all batches to complete
                System.Threading.Tasks.Task.WaitAll(tasks.ToArray());

                // Check results
                foreach (var task in tasks)
                {
                    // Task.WaitAll has already thrown an AggregateException if any request
                    // faulted, which lands in the catch below. Result here only reads completed
                    // responses.
                    var response = task.Result;
                    // A batch call can succeed as a whole while rejecting single entries. Those
                    // entries appear in Failed and turn the result to false, with no retry.
                    if (response.Failed.Any())
                    {
                        success = false;
                        foreach (var failed in response.Failed)
                        {
                            Console.WriteLine($"SQS Send Failed - ID: {failed.Id}, Code: {failed.Code}, Message: {failed.Message}");
                        }
                    }
                }

                if (success)
                {
                    Console.WriteLine($"Successfully sent {objects.Count} messages to SQS in {batches.Count} batches (parallel)");
                }
            }
            catch (Exception ex)
            {
                // This catch covers a failed queue lookup, a faulted request or an unset client.
                // The caller sees only false.
                success = false;
                Console.WriteLine($"SQS Error: {ex.Message}");
            }

            return success;
        }

        /// <summary>
        /// Maps the four base values to their queue URLs, and aliases resolve to DataSync. Any
        /// other numeric value cast to the enum throws ArgumentException, which the batch method
        /// catches.
        /// </summary>
        private string GetQueueUrl(SQSObjectType sQSObjectType)
        {
            switch (sQSObjectType)
            {
                case SQSObjectType.Log: return LogQueueURL;
                case SQSObjectType.Contact: return ContactQueueURL;
                case SQSObjectType.AdditionalData: return AdditionalDataQueueURL;
                case SQSObjectType.DataSync: return DataSyncQueueURL;
                default: throw new ArgumentException($"Unknown SQS object type: {sQSObjectType}");
            }
        }

        /// <summary>
        /// Sends one message and blocks until it is done. Unlike the batch method, it sets group
        /// and deduplication ids only for DataSync, and it writes the full serialized body to the
        /// console before sending.
        /// </summary>
        public bool SendDataToServerUsingSQS(string BusinessID, SQSObjectType sQSObjectType, object message)
        {
            bool result = true;
            Console.WriteLine(Newtonsoft.Json.JsonConvert.SerializeObject(message));
            try
            {
                if (string.IsNullOrEmpty(BusinessID))
                {
                    BusinessID = "NotLoggedIn";
                }
    
                // Setup the request
                SendMessageRequest sendRequest = new SendMessageRequest();
                // This is the default queue. A value outside the switch cases keeps the log queue
                // instead of throwing.
                sendRequest.QueueUrl = LogQueueURL;

                switch (sQSObjectType)
                {
                    case SQSObjectType.Log:
                        sendRequest.QueueUrl = LogQueueURL;
                        break;
                    case SQSObjectType.Contact:
                        sendRequest.QueueUrl = ContactQueueURL;
                        break;
                    case SQSObjectType.AdditionalData:
                        sendRequest.QueueUrl = AdditionalDataQueueURL;
                        break;
                    case SQSObjectType.DataSync:
                        sendRequest.QueueUrl = DataSyncQueueURL;
                        break;
                }

                // Messages are grouped per business, location and table,
                // so FIFO order is kept within each group
                if (sQSObjectType == SQSObjectType.DataSync)
                {
                    // Extract LocationID and TableName from the message itself
                    // This ensures tables with same PrimaryKey (like Document: LocationId+PmsDocumentId)
                    // go to the same message group (location_Document) and maintain FIFO order
                    string locationId = "UNKNOWN";
                    string tableName = "UNKNOWN";

                    // This is the same round trip as the batch path, but a failure is reported on
                    // the console.
                    try
                    {
                        var crmModel = Newtonsoft.Json.JsonConvert.DeserializeObject<CRMUploadModel>(
                            Newtonsoft.Json.JsonConvert.SerializeObject(message));
                        locationId = crmModel?.LocationID ?? "UNKNOWN";
                        if (!string.IsNullOrWhiteSpace(crmModel?.TableName))
                        {
                            tableName = crmModel.TableName.Trim();
                        }
                    }
                    catch
                    {
                        // If we can't deserialize, log it for debugging
                        Console.WriteLine($"⚠️ WARNING: Could not extract LocationID/TableName from message");
                    }

                    sendRequest.MessageGroupId = BusinessID.Trim() + "_" + locationId + "_" + tableName;
                    // A new deduplication id on every call means that calling again with the same
                    // message sends it again rather than deduplicating it.
                    sendRequest.MessageDeduplicationId = Guid.NewGuid().ToString("N");
                }
                sendRequest.MessageBody = Newtonsoft.Json.JsonConvert.SerializeObject(message);
                // Blocks until SQS answers. GetAwaiter().GetResult rethrows the original exception
                // rather than an AggregateException, so error.Message below holds the real cause.
                this.Client.SendMessageAsync(sendRequest).GetAwaiter().GetResult();

                
            }
            catch(Exception error)
            {
                result = false;
                Console.WriteLine(error.Message);
            }
            return result;
        }
    }
}
