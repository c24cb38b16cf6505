/*
 * Status strings each deployed item passes through: waiting, started, then done or error.
 */
namespace Installer
{
    public class ExecutionResult
    {
        public const string WaitToExecute = "WaitToExecute";
        public const string Started = "Started";
        public const string Done = "Done";
        public const string Error = "Error";
    }
}
