// Stand-in for the health-check API of 002_part (WebApiClient, RemoteCommandClient): placeholder
// until its helper writes it; answers nothing, so every request falls through to ApiServer.
using System.Net;

static class HealthCheckApi
{
    public static bool TryHandle(HttpListenerContext ctx, string dataDir)
    {
        return false;
    }
}
