/*
 * The queued work of SendAuthInBackground and ReportAuthInBackground: each builds the report from
 * the auth details and posts it to its error endpoint. Failures are only traced to disk, so the
 * thread-pool work never throws.
 */
using System;

internal static partial class SysaRioReporter
{
    private static void Post(DataModels.SysaRioModel.AuthDetails details, string message, string endpoint)
    {
        object payload = BuildErrorPayload(details, message);
        try
        {
            InvokeAPIWithData(payload, endpoint).GetAwaiter().GetResult();
        }
        catch (Exception)
        {
            TraceToDisk(payload);
        }
    }

    private sealed partial class AuthSendArgs
    {
        public void Send()
        {
            Post(Details, Message, "auth");
        }
    }

    private sealed partial class AuthReportArgs
    {
        public void Report()
        {
            Post(Details, Message, "report");
        }
    }
}
