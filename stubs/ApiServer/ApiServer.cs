// Stand-in for the outside servers the agent calls, for tests and tries on this machine only:
// the vendor API (IntegrationConstant.SysaRioAPIURL: CloudAPIHandler, SysaRioReporter), the licence
// server (RuntimeLoader, api/GetIntegrationsKey: always refuses), the config service
// (LightDBManager, v1/GetConfig), the update server (LiveUpdateHelper) and check-ip (BaaUploadForm).
// The health-check API of HealthCheck is HealthCheckApi.cs. All state lives in the data folder and is
// read on every request. Usage: ApiServer.exe <port> <dataDir>
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

static class ApiServer
{
    static string data;
    static readonly object gate = new object();

    static void Main(string[] args)
    {
        data = Path.GetFullPath(args[1]);
        Directory.CreateDirectory(data);
        HttpListener listener = new HttpListener();
        listener.Prefixes.Add("http://127.0.0.1:" + int.Parse(args[0]) + "/");
        listener.Start();
        Console.WriteLine("ApiServer listening on 127.0.0.1:" + args[0] + ", data " + data);
        while (true)
        {
            HttpListenerContext ctx = listener.GetContext();
            ThreadPool.QueueUserWorkItem(_ => Serve(ctx));
        }
    }

    static void Serve(HttpListenerContext ctx)
    {
        try
        {
            if (HealthCheckApi.TryHandle(ctx, data)) return;
            Route(ctx);
        }
        catch (Exception ex)
        {
            try { Reply(ctx, 500, ex.Message, "text/plain"); } catch { }
        }
    }

    // Routes on the path's segments wherever they sit, so any base URL under this host works.
    static void Route(HttpListenerContext ctx)
    {
        HttpListenerRequest req = ctx.Request;
        string[] seg = req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        if (req.HttpMethod == "GET" && seg.Length > 1 && (seg[0] == "updates" || seg[0] == "updates-beta"))
        {
            UpdateFile(ctx, Path.Combine(data, seg[0]), string.Join("/", seg.Skip(1)));
            return;
        }
        if (req.HttpMethod == "GET" && seg.Length > 0 && seg[0] == "checkip")
        {
            Reply(ctx, 200, "Current IP Address: " + req.RemoteEndPoint.Address, "text/plain");
            return;
        }
        for (int i = 0; i < seg.Length; i++)
        {
            string next = i + 1 < seg.Length ? seg[i + 1] : null;
            switch (req.HttpMethod + " " + seg[i])
            {
                case "POST Auth": Auth(ctx, JObject.Parse(body)); return;
                case "POST RegisterInfo": Register(ctx, JObject.Parse(body)); return;
                case "POST UpdateCRMIntegration": Schedule(ctx, JObject.Parse(body)); return;
                case "POST Update_Writeback":
                case "POST UpdateCloudCommand":
                case "POST UpdateLocationDataRefreshTime":
                    if (Caller(ctx, null, null) == null) return;
                    Record(seg[i], Header(req, "bussiness_id", "BusinessId"), Header(req, "location_id", "LocationId"), JToken.Parse(body));
                    Reply(ctx, 200, "true");
                    return;
                case "POST GetCRMWriteBackInfo": Pending(ctx, "writebacks", next, req.QueryString["locationId"], "WritebackID", "Update_Writeback", "WritebackID"); return;
                case "POST GetPendingCloudCommands": Pending(ctx, "cloudcommands", next, req.QueryString["locationId"], "CommandID", "UpdateCloudCommand", "CommandId"); return;
                case "POST GetIntegrationsKey":
                    // The licence server never hands out a key here: the caller reads a missing key as a refusal.
                    Record(seg[i], req.Headers["BusinessId"], req.Headers["LocationId"], null);
                    Reply(ctx, 200, JsonConvert.SerializeObject(new { key = (string)null, message = "No integrations licence for this business." }));
                    return;
                case "GET GetConfig": Config(ctx); return;
                case "POST error":
                    if (i == 0 || seg[i - 1] != "api" || next == null) break;
                    Record("error_" + Safe(next), null, null, body.TrimStart().StartsWith("{") ? JToken.Parse(body) : body);
                    Reply(ctx, 200, "OK", "text/plain");
                    return;
            }
        }
        Reply(ctx, 404, "No such endpoint: " + req.HttpMethod + " " + req.Url.AbsolutePath, "text/plain");
    }

    // users.json: [{ UserName, Password, BusinessID, BusinessName, LocationID, LocationName, APIKey, isAccountLocked, isBetaAccount }]
    static List<JObject> Users()
    {
        string f = Path.Combine(data, "users.json");
        return File.Exists(f) ? JArray.Parse(File.ReadAllText(f)).OfType<JObject>().ToList() : new List<JObject>();
    }

    static void Auth(HttpListenerContext ctx, JObject q)
    {
        // AuthRequest carries the user name in ApiKey and the password in LocationId.
        string name = ((string)(q["UserName"] ?? q["ApiKey"]) ?? "").Trim();
        string pass = (string)(q["Password"] ?? q["LocationId"]);
        JObject u = Users().FirstOrDefault(x => string.Equals((string)x["UserName"], name, StringComparison.OrdinalIgnoreCase) && (string)x["Password"] == pass);
        if (u == null)
        {
            Reply(ctx, 200, JsonConvert.SerializeObject(new { Message = "Invalid user name or password.", AuthDetails = new { isAuthenticated = false, isAccountLocked = false } }));
            return;
        }
        Record("Auth", (string)u["BusinessID"], (string)u["LocationID"], new JObject { ["UserName"] = name, ["HardwareID"] = q["HardwareID"] });
        var details = new
        {
            LocationId = (string)u["LocationID"],
            ApiKey = (string)u["APIKey"],
            BusinessId = (string)u["BusinessID"],
            isAuthenticated = true,
            isAccountLocked = (bool?)u["isAccountLocked"] ?? false,
            Business = new { BusinessID = (string)u["BusinessID"], BusinessName = (string)u["BusinessName"] },
            location = new { LocationID = (string)u["LocationID"], LocationName = (string)u["LocationName"], BusinessID = (string)u["BusinessID"], APIKey = (string)u["APIKey"], isActive = true },
            isBetaAccount = (bool?)u["isBetaAccount"] ?? false
        };
        Reply(ctx, 200, JsonConvert.SerializeObject(new { Message = "Authenticated", AuthDetails = details }));
    }

    static string Header(HttpListenerRequest r, string a, string b)
    {
        return r.Headers[a] ?? r.Headers[b];
    }

    // The user whose API key the request carries, or null after answering 401/403 when the key is
    // unknown or belongs to another business or location.
    static JObject Caller(HttpListenerContext ctx, string biz, string loc)
    {
        HttpListenerRequest r = ctx.Request;
        string key = Header(r, "app_key", "ApiKey");
        JObject u = Users().FirstOrDefault(x => key != null && (string)x["APIKey"] == key);
        biz = Header(r, "bussiness_id", "BusinessId") ?? biz;
        loc = Header(r, "location_id", "LocationId") ?? loc;
        if (u == null)
            Reply(ctx, 401, "Invalid API key.", "text/plain");
        else if ((biz != null && !string.Equals(biz, (string)u["BusinessID"], StringComparison.OrdinalIgnoreCase)) || (loc != null && !string.Equals(loc, (string)u["LocationID"], StringComparison.OrdinalIgnoreCase)))
            Reply(ctx, 403, "API key does not belong to this business and location.", "text/plain");
        else
            return u;
        return null;
    }

    static void Register(HttpListenerContext ctx, JObject d)
    {
        if (Caller(ctx, (string)d["BusinessID"], (string)d["LocationID"]) == null) return;
        string id = (string)d["IntegratorID"];
        if (string.IsNullOrEmpty(id)) { Reply(ctx, 400, "IntegratorID is required.", "text/plain"); return; }
        string f = Path.Combine(data, "connectors", Safe(id) + ".json");
        string sqsFile = Path.Combine(data, "sqsurl.txt");
        string sqs = File.Exists(sqsFile) ? File.ReadAllText(sqsFile).Trim() : "https://sqs.us-east-2.amazonaws.com/000000000000/DataUploadQueue.fifo";
        lock (gate)
        {
            if (File.Exists(f) && !((bool?)d["IsOverRider"] ?? false))
            {
                JObject old = JObject.Parse(File.ReadAllText(f));
                Reply(ctx, 409, "Connector already exists for hardware id " + id + " (" + old["CRMName"] + " on " + old["MachineName"] + ").", "text/plain");
                return;
            }
            d["SQSURL"] = sqs;
            d["RegisteredOn"] = DateTime.UtcNow.ToString("o");
            Directory.CreateDirectory(Path.GetDirectoryName(f));
            File.WriteAllText(f, d.ToString());
        }
        Reply(ctx, 200, JsonConvert.SerializeObject(sqs));
    }

    static void Schedule(HttpListenerContext ctx, JObject d)
    {
        if (Caller(ctx, (string)d["BusinessID"], (string)d["LocationID"]) == null) return;
        string f = Path.Combine(data, "connectors", Safe((string)d["IntegratorID"] ?? "") + ".json");
        lock (gate)
        {
            if (!File.Exists(f)) { Reply(ctx, 404, "Connector is not registered.", "text/plain"); return; }
            JObject c = JObject.Parse(File.ReadAllText(f));
            c["ScheduleInfo"] = d["ScheduleInfo"];
            File.WriteAllText(f, c.ToString());
        }
        Record("UpdateCRMIntegration", (string)d["BusinessID"], (string)d["LocationID"], d);
        Reply(ctx, 200, "true");
    }

    // Items an operator dropped in <kind>/<biz>/<loc>/*.json (one object or an array per file),
    // less those whose status the agent has already posted.
    static void Pending(HttpListenerContext ctx, string kind, string biz, string loc, string idField, string ackLog, string ackField)
    {
        if (Caller(ctx, biz, loc) == null) return;
        if (string.IsNullOrEmpty(biz) || string.IsNullOrEmpty(loc)) { Reply(ctx, 400, "Business and location are required.", "text/plain"); return; }
        HashSet<string> done = new HashSet<string>(Log(ackLog).Select(e => (string)e["body"]?[ackField]).Where(s => s != null));
        string dir = Path.Combine(data, kind, Safe(biz), Safe(loc));
        JArray items = new JArray();
        foreach (string f in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").OrderBy(s => s, StringComparer.Ordinal) : Enumerable.Empty<string>())
        {
            JToken t = JToken.Parse(File.ReadAllText(f));
            foreach (JObject o in t is JArray a ? a.OfType<JObject>().ToList() : new List<JObject> { (JObject)t })
            {
                o[idField] = o[idField] ?? Path.GetFileNameWithoutExtension(f);
                o["BusinessID"] = o["BusinessID"] ?? biz;
                o["LocationID"] = o["LocationID"] ?? loc;
                if (!done.Contains((string)o[idField])) items.Add(o);
            }
        }
        Reply(ctx, 200, items.ToString(Formatting.None));
    }

    // aws.json: { "AccessKeyId": "...", "SecretAccessKey": "..." }, answered encrypted the way
    // LightDBManager.DecryptBytes reads it (TripleDES-ECB, key = MD5 of its passphrase, base64).
    static void Config(HttpListenerContext ctx)
    {
        string biz = ctx.Request.Headers["BusinessID"], loc = ctx.Request.Headers["LocationId"];
        if (!Users().Any(u => string.Equals((string)u["BusinessID"], biz, StringComparison.OrdinalIgnoreCase) && string.Equals((string)u["LocationID"], loc, StringComparison.OrdinalIgnoreCase)))
        {
            Reply(ctx, 401, "Unknown business or location.", "text/plain");
            return;
        }
        string f = Path.Combine(data, "aws.json");
        if (!File.Exists(f)) { Reply(ctx, 404, "No AWS keys configured.", "text/plain"); return; }
        JObject k = JObject.Parse(File.ReadAllText(f));
        Reply(ctx, 200, JsonConvert.SerializeObject(new { ConfigKeyEncrypted = Encrypt((string)k["AccessKeyId"]), ConfigSecretEncrypted = Encrypt((string)k["SecretAccessKey"]) }));
    }

    static string Encrypt(string plain)
    {
        using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
        using (TripleDESCryptoServiceProvider tdes = new TripleDESCryptoServiceProvider())
        {
            tdes.Key = md5.ComputeHash(Encoding.UTF8.GetBytes("SECRET_KEY_PLACEHOLDER"));
            tdes.Mode = CipherMode.ECB;
            tdes.Padding = PaddingMode.PKCS7;
            byte[] b = Encoding.UTF8.GetBytes(plain ?? "");
            using (ICryptoTransform t = tdes.CreateEncryptor())
                return Convert.ToBase64String(t.TransformFinalBlock(b, 0, b.Length));
        }
    }

    // updates[-beta]/: updateinfo.json as dropped, else built from the binaries there (version,
    // time, MD5 as LiveUpdateHelper compares them); each listed name is answered as a zip holding
    // the binary (or the operator's own <name>.zip).
    static void UpdateFile(HttpListenerContext ctx, string dir, string name)
    {
        string f = Path.Combine(dir, name);
        if (name == "updateinfo.json" && !File.Exists(f))
        {
            var list = (Directory.Exists(dir) ? Directory.GetFiles(dir) : new string[0])
                .Where(p => !p.EndsWith(".zip") && Path.GetFileName(p) != "updateinfo.json").OrderBy(p => p, StringComparer.Ordinal)
                .Select(p => new { BinaryName = Path.GetFileName(p), Version = FileVersionInfo.GetVersionInfo(p).ProductVersion ?? "", LastModifiedTime = File.GetLastWriteTimeUtc(p).ToString("o"), MD5FileHash = Md5(p) });
            Reply(ctx, 200, JsonConvert.SerializeObject(list));
        }
        else if (name == "updateinfo.json" || File.Exists(f + ".zip"))
            Send(ctx, 200, File.ReadAllBytes(File.Exists(f + ".zip") ? f + ".zip" : f), name.EndsWith(".json") ? "application/json" : "application/zip");
        else if (File.Exists(f))
        {
            MemoryStream ms = new MemoryStream();
            using (ZipArchive zip = new ZipArchive(ms, ZipArchiveMode.Create, true))
            using (Stream s = zip.CreateEntry(name).Open())
            using (FileStream src = File.OpenRead(f))
                src.CopyTo(s);
            Send(ctx, 200, ms.ToArray(), "application/zip");
        }
        else
            Reply(ctx, 404, "No such update file: " + name, "text/plain");
    }

    static string Md5(string path)
    {
        using (MD5CryptoServiceProvider md5 = new MD5CryptoServiceProvider())
        using (FileStream s = File.OpenRead(path))
            return BitConverter.ToString(md5.ComputeHash(s));
    }

    // status/<name>.jsonl: one { time, businessId, locationId, body } line per call.
    static void Record(string name, string biz, string loc, JToken body)
    {
        string line = new JObject { ["time"] = DateTime.UtcNow.ToString("o"), ["businessId"] = biz, ["locationId"] = loc, ["body"] = body }.ToString(Formatting.None);
        lock (gate)
        {
            Directory.CreateDirectory(Path.Combine(data, "status"));
            File.AppendAllText(Path.Combine(data, "status", name + ".jsonl"), line + "\n");
        }
    }

    static IEnumerable<JObject> Log(string name)
    {
        string f = Path.Combine(data, "status", name + ".jsonl");
        lock (gate)
            return File.Exists(f) ? File.ReadAllLines(f).Where(l => l.Trim().Length > 0).Select(JObject.Parse).ToList() : new List<JObject>();
    }

    static string Safe(string s)
    {
        return new string(s.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_').ToArray()).Trim('.');
    }

    static void Reply(HttpListenerContext ctx, int code, string text, string type = "application/json")
    {
        Send(ctx, code, Encoding.UTF8.GetBytes(text), type);
    }

    static void Send(HttpListenerContext ctx, int code, byte[] body, string type)
    {
        ctx.Response.StatusCode = code;
        ctx.Response.ContentType = type;
        ctx.Response.ContentLength64 = body.Length;
        ctx.Response.OutputStream.Write(body, 0, body.Length);
        ctx.Response.Close();
    }
}
