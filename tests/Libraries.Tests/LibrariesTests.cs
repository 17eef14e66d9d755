using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Amazon.S3;
using Amazon.S3.Model;
using Amazon.SQS;
using Amazon.SQS.Model;
using AppLogger;
using DataModels;
using DataModels.CRMModels;
using DataModels.LocalDB;
using Newtonsoft.Json;
using Utility;
using Xunit;

public class LibrariesTests
{
    static readonly string Logs = Path.Combine(Path.GetDirectoryName(typeof(FileLogger).Assembly.Location), "Logs");
    static readonly System.Security.SecureString Testing = new System.Net.NetworkCredential("", "testing").SecurePassword;

    static CRMUploadModel Upload(string table, string action, object record) =>
        new CRMUploadModel { TableName = table, Action = action, ObjectString = StringHelper.EncryptString(JsonConvert.SerializeObject(record)) };

    [Fact]
    public void FileLogger_WritesJsonLineIntoLogFileOfItsCategory()
    {
        string marker = Guid.NewGuid().ToString("N");
        FileLogger.AppendLog("B1", "U1", "Tests", "Sync", FileLogger.EventType.Info, marker, true, false, FileLogger.LogCategory.Sync);
        FileLogger.AppendLog("B1", "U1", "Tests", "App", FileLogger.EventType.Error, marker + "app", true, false, FileLogger.LogCategory.General);
        string day = DateTime.Now.ToString("yyyyMMdd");
        var sync = File.ReadAllLines(Path.Combine(Logs, "sync_" + day + ".log")).Select(JsonConvert.DeserializeObject<LogItem>).ToList();
        var app = File.ReadAllLines(Path.Combine(Logs, "app_" + day + ".log")).Select(JsonConvert.DeserializeObject<LogItem>).ToList();
        Assert.Contains(sync, l => l.Logtext == marker && l.BusinessID == "B1" && l.EventType == "Info");
        Assert.DoesNotContain(sync, l => l.Logtext == marker + "app");
        Assert.Contains(app, l => l.Logtext == marker + "app");
    }

    [Fact]
    public void LightDB_SavesAndLoadsSettingsModels()
    {
        var db = new LightDBManager();
        Assert.True(db.SaveScheduleSettings(new SavedScheduleModel { isMonday = true, FrequencyHourSetting = 2, StartTime = new DateTime(2026, 1, 1, 8, 0, 0) }, out string error), error);
        Assert.True(db.SaveCRMSettings(new SavedConfigurationModel { CRMName = "StandInPMS" }, out error), error);
        var schedule = db.LoadScheduleSettings(out error);
        Assert.True(schedule.isMonday);
        Assert.Equal(2, schedule.FrequencyHourSetting);
        Assert.Equal(new DateTime(2026, 1, 1, 8, 0, 0), schedule.StartTime);
        Assert.Equal("StandInPMS", db.LoadCRMSettings(out error).CRMName);
        Assert.NotEqual(DateTime.MinValue, new SavedScheduleModel().StartTime);
    }

    [Fact]
    public void LocalDataSync_ActsByTableAndAction_UnknownTableDoesNothing()
    {
        var db = new LightDBManager();
        string id = Guid.NewGuid().ToString("N");
        var patient = new CRMPatient { CRMPatientId = id, FirstName = "Ann" };
        Assert.True(db.LocalDataSync(Upload("CRMPatient", "Insert", patient), out string error), error);
        patient.FirstName = "Anna";
        Assert.True(db.LocalDataSync(Upload("CRMPatient", "Update", patient), out error), error);
        Assert.Equal("Anna", db.GetContacts(out error).Single(p => p.CRMPatientId == id).FirstName);
        Assert.False(db.LocalDataSync(Upload("patient", "Delete", patient), out error));
        Assert.Single(db.GetContacts(out error), p => p.CRMPatientId == id);
        Assert.True(db.LocalDataSync(Upload("CRMPatient", "Delete", patient), out error), error);
        Assert.DoesNotContain(db.GetContacts(out error), p => p.CRMPatientId == id);
    }

    [Fact]
    public void BulkLocalDataSync_InsertsUpdatesAndDeletesByAction()
    {
        var db = new LightDBManager();
        var ids = new[] { Guid.NewGuid().ToString("N"), Guid.NewGuid().ToString("N") };
        var patients = ids.Select(i => new CRMPatient { CRMPatientId = i, FirstName = "Bulk" }).ToList();
        Assert.True(db.BulkLocalDataSync(patients, "Insert", "CRMPatient", out string error), error);
        patients[0].FirstName = "Changed";
        Assert.True(db.BulkLocalDataSync(patients.Take(1).ToList(), "Update", "CRMPatient", out error), error);
        Assert.True(db.BulkLocalDataSync(patients.Skip(1).ToList(), "Delete", "CRMPatient", out error), error);
        var local = db.GetContacts(out error).Where(p => ids.Contains(p.CRMPatientId)).ToList();
        Assert.Equal("Changed", Assert.Single(local).FirstName);
    }

    [Fact]
    public void RowHash_TellsChangedRowsFromUnchanged()
    {
        var a = new CRMPatient { CRMPatientId = "1", FirstName = "Ann", LastName = "Lee" };
        var same = JsonConvert.DeserializeObject<CRMPatient>(JsonConvert.SerializeObject(a));
        Assert.Equal(a.GetRowHash(), same.GetRowHash());
        same.LastName = "Leigh";
        Assert.NotEqual(a.GetRowHash(), same.GetRowHash());
        Assert.NotEqual(new CRMVeterinaryPatient { PatientId = "1", WeightUnit = "kg" }.GetRowHash(), new CRMVeterinaryPatient { PatientId = "1", WeightUnit = "lb" }.GetRowHash());
        Assert.DoesNotContain("LocalPatientID", JsonConvert.SerializeObject(a));
    }

    [Fact]
    public void StringHelper_RoundTripsAndIsReadableByDecryptBytes()
    {
        string text = "{\"name\":\"Zoë\"}";
        string encrypted = StringHelper.EncryptString(text);
        Assert.NotEqual(text, encrypted);
        Assert.Equal(text, StringHelper.DecryptString(encrypted));
        Assert.Equal(text, System.Text.Encoding.UTF8.GetString(LightDBManager.DecryptBytes(encrypted)));
        Assert.Equal("", StringHelper.DecryptString("not encrypted"));
    }

    [Fact]
    public void JsonFileWriter_WritesItemsWithBackReference()
    {
        var parent = new Dictionary<string, object>();
        parent["child"] = new Dictionary<string, object> { ["parent"] = parent };
        string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".json");
        Assert.True(JsonFileWriter.WriteToJsonFile(new List<object> { parent }, file, out string message), message);
    }

    [Fact]
    public void SQSHandler_SendsLogMessage_FailedSendIsReported()
    {
        var sqs = new AmazonSQSClient(Amazon.RegionEndpoint.USEast2);
        string queue = sqs.CreateQueue("api-logs-queue").QueueUrl, marker = Guid.NewGuid().ToString("N");
        var handler = new AmazonSQSHandler(Testing, Testing);
        Assert.True(handler.SendDataToServerUsingSQS("B1", AmazonSQSHandler.SQSObjectType.Log, new LogItem { Logtext = marker }));
        Assert.Contains(sqs.ReceiveMessage(new ReceiveMessageRequest(queue) { MaxNumberOfMessages = 10 }).Messages, m => m.Body.Contains(marker));
        Assert.False(handler.SendDataToServerUsingSQS("B1", AmazonSQSHandler.SQSObjectType.Contact, new LogItem { Logtext = marker }));
    }

    [Fact]
    public void DatabaseDownload_FallsBackToPreviousVersion()
    {
        string location = Guid.NewGuid().ToString("N"), file = Path.GetTempFileName();
        new AmazonS3Client(Amazon.RegionEndpoint.USEast2).PutObject(new PutObjectRequest { BucketName = "sysariointegratordata", Key = "databases/B1/" + location + "/Settings_previous.db", ContentBody = "previous" });
        Assert.True(new S3LogUploader(Testing, Testing).DownloadDatabaseFileFromAmazon("B1", location, file, out string error), error);
        Assert.Equal("previous", File.ReadAllText(file));
    }
}
