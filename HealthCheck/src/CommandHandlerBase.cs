/// <summary>
/// A health check run by HealthCheckProgram.Run. A check that declares neither member, such as
/// NoOpCheck, passes under its type name.
/// </summary>
internal abstract class CommandHandlerBase
{
    public virtual string GetName()
    {
        return GetType().Name;
    }

    public virtual CommandResult Run(CommandContext context)
    {
        return CommandResult.Pass(GetName(), "Nothing to check");
    }
}

/// <summary>
/// One check's outcome. Status is one of the two values LogResult compares; AutoFixApplied is
/// null unless a fix was applied.
/// </summary>
public sealed class CommandResult
{
    public string Name { get; set; }
    public string Status { get; set; }
    public string Detail { get; set; }
    public string AutoFixApplied { get; set; }

    public static CommandResult Pass(string name, string detail, string autoFix = null)
    {
        return new CommandResult() { Name = name, Status = "1)*)", Detail = detail, AutoFixApplied = autoFix };
    }

    public static CommandResult Fail(string name, string detail)
    {
        return new CommandResult() { Name = name, Status = "5).$'$", Detail = detail };
    }
}

/// <summary>
/// The state shared by the checks of one run, filled by BuildContext.
/// </summary>
internal sealed class CommandContext
{
    public string Mode { get; set; }
    public string CommandId { get; set; }
    public string BusinessId { get; set; }
    public string LocationId { get; set; }
    public string ApiKey { get; set; }
    public string CrmName { get; set; }
    public string CrmDataPath { get; set; }
    public bool ServiceStartFailed { get; set; }
}
