using System;

[assembly: System.Runtime.CompilerServices.InternalsVisibleTo("HealthCheck.Tests")]

internal sealed partial class HealthCheckProgram
{
    private static int Main(string[] args)
    {
        return Run(args);
    }

    private sealed partial class PredicateCache
    {
        // The switch that selects the NoOpCheck-only mode also wins over the command mode.
        public bool MatchArgument(string arg)
        {
            return string.Equals(arg, "\x01?$\x03", StringComparison.OrdinalIgnoreCase);
        }

        // A remote command named like that switch narrows the run the same way.
        public bool MatchCommand(RemoteCommandClient.CommandRecord command)
        {
            return string.Equals(command.Command, "\x01?$\x03", StringComparison.OrdinalIgnoreCase);
        }

        // Counted into failedCount: true for a check that did not pass.
        public bool IsCountedFailure(CommandResult result)
        {
            return result.Status != "1)*)";
        }

        public bool IsFailedCheck(CommandResult result)
        {
            return result.Status != "1)*)";
        }

        public string SelectCheckDetail(CommandResult result)
        {
            return result.Detail;
        }

        public bool HasFailureStatus(CommandResult result)
        {
            return result.Status == "5).$'$";
        }

        public bool HasWarningStatus(CommandResult result)
        {
            return result.Status != "1)*)" && result.Status != "5).$'$";
        }
    }
}
