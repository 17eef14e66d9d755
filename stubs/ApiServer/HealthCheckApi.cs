// Stand-in for the health-check API of HealthCheck (`https://api.example/`, WebApiClient.ApiBaseUrl),
// under any base URL on this host. Requests carry BusinessId, LocationId and ApiKey headers.
//   GET  healthcheck             answers that the API is up (EndpointHealthCheck);
//   GET  healthcheck/commands    the remote commands an operator dropped in
//                                healthcheck/<biz>/commands/*.json ({ CommandID, Command }; the id
//                                defaults to the file name), less those acknowledged;
//   POST healthcheck/commands/ID records the acknowledgement in healthcheck/<biz>/acks/ID.json
//                                (404 for a command that was never listed);
//   POST healthcheck/report      records the HealthReport in healthcheck/<biz>/reports/.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using Newtonsoft.Json.Linq;

static class HealthCheckApi
{
    static readonly object gate = new object();

    public static bool TryHandle(HttpListenerContext ctx, string dataDir)
    {
        HttpListenerRequest req = ctx.Request;
        List<string> seg = req.Url.AbsolutePath.Split(new[] { '/' }, StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToList();
        int i = seg.IndexOf("healthcheck");
        if (i < 0) return false;
        string[] rest = seg.Skip(i + 1).ToArray();
        if (req.HttpMethod == "GET" && rest.Length == 0)
        {
            Reply(ctx, 200, "OK");
            return true;
        }
        string biz = req.Headers["BusinessId"];
        if (string.IsNullOrEmpty(biz) || string.IsNullOrEmpty(req.Headers["ApiKey"]))
        {
            Reply(ctx, 401, "BusinessId and ApiKey are required.");
            return true;
        }
        string dir = Path.Combine(dataDir, "healthcheck", Safe(biz));
        string body = new StreamReader(req.InputStream, Encoding.UTF8).ReadToEnd();
        lock (gate)
        {
            string route = req.HttpMethod + " " + string.Join("/", rest.Take(1)) + "/" + rest.Length;
            if (route == "GET commands/1")
                Reply(ctx, 200, new JArray(Commands(dir).Where(c => !File.Exists(Ack(dir, (string)c["CommandID"])))).ToString());
            else if (route == "POST commands/2" && Commands(dir).Any(c => (string)c["CommandID"] == rest[1]))
                Write(ctx, Ack(dir, rest[1]), body);
            else if (route == "POST report/1")
                Write(ctx, Path.Combine(dir, "reports", DateTime.UtcNow.Ticks + ".json"), body);
            else
                Reply(ctx, 404, "No such health-check endpoint or command: " + req.HttpMethod + " " + req.Url.AbsolutePath);
        }
        return true;
    }

    static List<JObject> Commands(string dir)
    {
        dir = Path.Combine(dir, "commands");
        List<JObject> list = new List<JObject>();
        foreach (string f in Directory.Exists(dir) ? Directory.GetFiles(dir, "*.json").OrderBy(s => s, StringComparer.Ordinal) : Enumerable.Empty<string>())
        {
            JObject c = JObject.Parse(File.ReadAllText(f));
            c["CommandID"] = c["CommandID"] ?? Path.GetFileNameWithoutExtension(f);
            list.Add(c);
        }
        return list;
    }

    static string Ack(string dir, string id)
    {
        return Path.Combine(dir, "acks", Safe(id) + ".json");
    }

    static void Write(HttpListenerContext ctx, string file, string body)
    {
        Directory.CreateDirectory(Path.GetDirectoryName(file));
        File.WriteAllText(file, JToken.Parse(body).ToString());
        Reply(ctx, 200, "true");
    }

    static string Safe(string s)
    {
        return new string(s.Select(c => char.IsLetterOrDigit(c) || c == '-' || c == '_' || c == '.' ? c : '_').ToArray()).Trim('.');
    }

    static void Reply(HttpListenerContext ctx, int code, string text)
    {
        byte[] b = Encoding.UTF8.GetBytes(text);
        ctx.Response.StatusCode = code;
        ctx.Response.ContentLength64 = b.Length;
        ctx.Response.OutputStream.Write(b, 0, b.Length);
        ctx.Response.Close();
    }
}
