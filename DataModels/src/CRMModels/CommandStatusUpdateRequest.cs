/*
 * Reports a command's outcome: a success flag, the update time as text, and error text.
 */
namespace DataModels.CRMModels
{
    public class CommandStatusUpdateRequest
    {
        public string CommandId { get; set; }
        public bool CommandStatus { get; set; }
        public string CommandUpdateTime { get; set; }
        public string Error { get; set; }
    }
}
