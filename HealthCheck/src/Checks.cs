using System;
using System.Net;
using System.ServiceProcess;
using Newtonsoft.Json;

internal sealed partial class RemainingQuotaCheck
{
    // The body's fields are read as they are named, so the expiry sent by the server decides.
    [JsonObject(MemberSerialization.Fields)]
    private sealed partial class QuotaResponse
    {
        // The days sent, else the whole days left until expiresAt, else none.
        public int RemainingDays
        {
            get { return remainingDays ?? (int)((expiresAt ?? DateTime.UtcNow) - DateTime.UtcNow).TotalDays; }
        }
    }
}

/// <summary>
/// Passes when the health-check API answers its status request with a success status.
/// </summary>
internal sealed class EndpointHealthCheck : CommandHandlerBase
{
    public override string GetName()
    {
        return "EndpointHealthCheck";
    }

    public override CommandResult Run(CommandContext context)
    {
        string url = WebApiClient.ApiBaseUrl.TrimEnd('/') + "/healthcheck";
        try
        {
            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(url);
            request.Timeout = 10000;
            using (HttpWebResponse response = (HttpWebResponse)request.GetResponse())
                return CommandResult.Pass(GetName(), url + " answered " + (int)response.StatusCode);
        }
        catch (Exception ex)
        {
            return CommandResult.Fail(GetName(), url + " did not answer: " + ex.Message);
        }
    }
}

/// <summary>
/// Passes when the saved settings name a PMS and its data path (a folder, file, ODBC or SQL
/// path, so it is not looked up on disk).
/// </summary>
internal sealed class CrmPathSetter : CommandHandlerBase
{
    public override string GetName()
    {
        return "CrmPathSetter";
    }

    public override CommandResult Run(CommandContext context)
    {
        if (string.IsNullOrEmpty(context.CrmName) || string.IsNullOrEmpty(context.CrmDataPath))
            return CommandResult.Fail(GetName(), "No PMS or data path saved");
        return CommandResult.Pass(GetName(), context.CrmName + ": " + context.CrmDataPath);
    }
}

/// <summary>
/// Restarts the service when ServiceStatusCheck could not start it; otherwise there is nothing to do.
/// </summary>
internal sealed class ServiceRestartCheck : CommandHandlerBase
{
    public override string GetName()
    {
        return "ServiceRestartCheck";
    }

    public override CommandResult Run(CommandContext context)
    {
        if (!context.ServiceStartFailed)
            return CommandResult.Pass(GetName(), "No restart needed");
        try
        {
            // The same service as ServiceStatusCheck.
            using (ServiceController controller = new ServiceController("\x04-'+4!(7"))
            {
                if (controller.Status != ServiceControllerStatus.Stopped)
                {
                    controller.Stop();
                    controller.WaitForStatus(ServiceControllerStatus.Stopped, TimeSpan.FromSeconds(20));
                }
                controller.Start();
                controller.WaitForStatus(ServiceControllerStatus.Running, TimeSpan.FromSeconds(20));
                return CommandResult.Pass(GetName(), "Service restarted", "Restarted");
            }
        }
        catch (Exception ex)
        {
            return CommandResult.Fail(GetName(), "Restart failed: " + ex.Message);
        }
    }
}
