using System;
using System.Collections.Generic;
using System.Configuration;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;

/// <summary>
/// Calls the health-check API: under ApiBaseUrl, healthcheck/commands lists the pending remote
/// commands, healthcheck/commands/{id} acknowledges one and healthcheck/report takes a HealthReport.
/// </summary>
internal static class WebApiClient
{
    public static string ApiBaseUrl = ConfigurationManager.AppSettings["ApiBaseUrl"] ?? "https://api.example/";
    private static readonly HttpClient http = new HttpClient() { Timeout = TimeSpan.FromSeconds(10) };

    public static async Task<bool> PostJsonAsync(object payload, string businessId, string apiKey, string locationId)
    {
        using (HttpResponseMessage response = await SendAsync(HttpMethod.Post, ApiBaseUrl, "report", businessId, locationId, apiKey, payload))
            return response.IsSuccessStatusCode;
    }

    internal static Task<HttpResponseMessage> SendAsync(HttpMethod method, string baseUrl, string path, string businessId, string locationId, string apiKey, object payload)
    {
        HttpRequestMessage request = new HttpRequestMessage(method, baseUrl.TrimEnd('/') + "/healthcheck/" + path);
        request.Headers.Add("BusinessId", businessId);
        request.Headers.Add("LocationId", locationId ?? string.Empty);
        request.Headers.Add("ApiKey", apiKey);
        if (payload != null)
            request.Content = new StringContent(JsonConvert.SerializeObject(payload), Encoding.UTF8, "application/json");
        return http.SendAsync(request);
    }
}

internal static class RemoteCommandClient
{
    public sealed class CommandRecord
    {
        public string CommandID { get; set; }
        public string Command { get; set; }
    }

    public static async Task<List<CommandRecord>> FetchCommandsAsync(string baseUrl, string businessId, string locationId, string apiKey)
    {
        using (HttpResponseMessage response = await WebApiClient.SendAsync(HttpMethod.Get, baseUrl, "commands", businessId, locationId, apiKey, null))
        {
            response.EnsureSuccessStatusCode();
            return JsonConvert.DeserializeObject<List<CommandRecord>>(await response.Content.ReadAsStringAsync()) ?? new List<CommandRecord>();
        }
    }

    public static async Task<bool> AcknowledgeCommandAsync(string baseUrl, string businessId, string locationId, string apiKey, string commandId, bool success, string details)
    {
        using (HttpResponseMessage response = await WebApiClient.SendAsync(HttpMethod.Post, baseUrl, "commands/" + Uri.EscapeDataString(commandId), businessId, locationId, apiKey, new { Success = success, Details = details }))
            return response.IsSuccessStatusCode;
    }
}
