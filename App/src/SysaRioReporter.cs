/*
 * Builds error reports for the desktop agent and delivers them without holding up the calling
 * thread. The two public entry points put the auth details and message into small argument objects
 * and queue a method of those objects on the thread pool. BuildErrorPayload combines business and
 * location fields with machine identity taken from helpers that catch every exception and return
 * empty strings, so a report can still be built when a lookup fails. TraceToDisk saves a payload
 * as indented JSON next to the executable, and InvokeAPIWithData posts it as JSON to an error
 * endpoint under the configured base URL.
 */
using System;
using System.Linq;
using System.Text;
using System.Net;
using System.Net.NetworkInformation;
using System.IO;
using System.Windows.Forms;
using System.Threading.Tasks;
using Newtonsoft.Json;
using BusinessLogic;
using Utility;

/// <summary>
/// Utility to send error/crash reports from the desktop agent to a REST endpoint.
/// </summary>
internal static partial class SysaRioReporter
{
    public static void SendAuthInBackground(DataModels.SysaRioModel.AuthDetails authInfo, string message)
    {
        // The returned task is not awaited, so this method returns at once, and the argument
        // object holds the details and message for the queued call.
        System.Threading.Tasks.Task.Run(new Action(new AuthSendArgs { Details = authInfo, Message = message }.Send));
    }

    public static void ReportAuthInBackground(DataModels.SysaRioModel.AuthDetails authInfo, string message)
    {
        // Same pattern as SendAuthInBackground, except that the queued method is Report rather
        // than Send.
        System.Threading.Tasks.Task.Run(new Action(new AuthReportArgs { Details = authInfo, Message = message }.Report));
    }

    private static string GetBusinessID(DataModels.SysaRioModel.AuthDetails authInfo)
    {
        // Returns an empty string when authInfo, its Business or the BusinessID is null.
        return authInfo?.Business?.BusinessID ?? String.Empty;
    }
    
    /// <summary>
    /// The property names of the anonymous object become the JSON keys exactly as spelled, and
    /// every string field falls back to an empty string rather than null.
    /// </summary>
    private static object BuildErrorPayload(DataModels.SysaRioModel.AuthDetails authInfo, string message)
    {
        string agentIP = GetAgentIPAddress();
        string agentMac = GetAgentMacAddress();
        // Reads the version of the assembly that holds this code, and uses "Unknown" when there is
        // no version.
        string agentVersion = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version?.ToString() ?? "Unknown";

        return new
        {
            source = "SysaRioAgent",
            BusinessId = authInfo?.Business?.BusinessID ?? String.Empty,
            BusinessName = authInfo?.Business?.BusinessName ?? String.Empty,
            LocationId = authInfo?.location?.LocationID ?? String.Empty,
            LocationName = authInfo?.location?.LocationName ?? String.Empty,
            vendor = AppBranding.GetVendor() ?? String.Empty,
            message = message ?? String.Empty,
            agentVersion = agentVersion,
            systemId = GetSystemId(),
            machineName = System.Environment.MachineName,
            agentIP = agentIP,
            agentMac = agentMac,
            osVersion = Environment.OSVersion.ToString(),
            userName = Environment.UserName,
            clientIp = String.Empty,
            utcTimestamp = DateTime.UtcNow.ToString("o")
        };
    }

    private static string GetSystemId()
    {
        try
        {
            // Any exception from the hardware lookup gives an empty id, so building the payload
            // never fails at this step.
            return HardWareInfo.GetUUID();
        }
        catch
        {
            return String.Empty;
        }
    }

    private static string GetAgentIPAddress()
    {
        try
        {
            // Resolves the local host name and keeps the first IPv4 address in list order; IPv6
            // addresses are skipped.
            var ip = Dns.GetHostEntry(Dns.GetHostName())
                        .AddressList
                        .Where(a => a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork)
                        .Select(a => a.ToString())
                        .FirstOrDefault();
            return ip ?? String.Empty;
        }
        catch
        {
            return String.Empty;
        }
    }

    private static string GetAgentMacAddress()
    {
        try
        {
            // Looks only at interfaces that are up, and splits the hex address into pairs, so
            // "001A2B3C4D5E" becomes "00:1A:2B:3C:4D:5E"; interfaces with an empty address produce
            // "" and are skipped.
            var addr = NetworkInterface.GetAllNetworkInterfaces()
                .Where(n => n.OperationalStatus == OperationalStatus.Up)
                .Select(n => String.Join(":", System.Text.RegularExpressions.Regex.Matches(n.GetPhysicalAddress()?.ToString() ?? String.Empty, ".{1,2}").Cast<System.Text.RegularExpressions.Match>().Select(m => m.Value)))
                .Where(s => !string.IsNullOrEmpty(s))
                .FirstOrDefault();
            return addr ?? String.Empty;
        }
        catch
        {
            return String.Empty;
        }
    }

    private static void TraceToDisk(object payload)
    {
        try
        {
            string exePath = System.IO.Path.GetDirectoryName(Application.ExecutablePath);
            // GetDirectoryName can return null, and the method writes nothing in that case.
            if (string.IsNullOrEmpty(exePath)) return;
            string filePath = System.IO.Path.Combine(exePath, "ErrorPayload.json");
            string json = JsonConvert.SerializeObject(payload, Formatting.Indented);
            // Overwrites the file each time, so only the most recent payload is kept.
            File.WriteAllText(filePath, json, Encoding.UTF8);
        }
        catch
        {
            // ignore disk write failures
        }
    }

    private static async Task InvokeAPIWithData(object payload, string endpoint)
    {
        // Trimming the trailing slash stops a double slash, so a base of "base/" gives
        // "base/api/error/" plus the endpoint.
        string baseUrl = IntegrationConstant.SysaRioAPIURL.TrimEnd('/');
        string apiUrl = baseUrl + "/api/error/" + endpoint;
        HttpWebRequest nwRequest = (HttpWebRequest)WebRequest.Create(apiUrl);
        nwRequest.Method = "POST";
        nwRequest.Accept = "text/plain";
        nwRequest.ContentType = "text/plain";
        // Both values are in milliseconds, which is 15 seconds each.
        nwRequest.Timeout = 15000;
        nwRequest.ReadWriteTimeout = 15000;

        var json = JsonConvert.SerializeObject(payload);
        var postData = Encoding.UTF8.GetBytes(json);
        // The length is the UTF-8 byte count, not the character count, and it is set before the
        // request stream is opened.
        nwRequest.ContentLength = postData.Length;

        // ConfigureAwait(false) keeps the continuations from returning to the Windows Forms UI
        // context.
        using (var postStream = await nwRequest.GetRequestStreamAsync().ConfigureAwait(false))
        {
            await postStream.WriteAsync(postData, 0, postData.Length).ConfigureAwait(false);
        }

        // GetResponseAsync throws a WebException for a non-success status, so a failed post
        // reaches the caller as an exception, and disposing the response releases the connection.
        using (var callResponse = (HttpWebResponse)await nwRequest.GetResponseAsync().ConfigureAwait(false))
        {
            // Response body not needed for fire-and-forget error logging
            _ = callResponse.StatusCode;
        }
    }

    private sealed partial class AuthSendArgs
    {
        /// <summary>
        /// Holds the auth details that were passed in when the work was queued.
        /// </summary>
        public DataModels.SysaRioModel.AuthDetails Details;
        public string Message;
    }

    private sealed partial class AuthReportArgs
    {
        public DataModels.SysaRioModel.AuthDetails Details;
        public string Message;
    }
}
