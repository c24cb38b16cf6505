/*
 * A named system change with a tick flag and deploy status.
 */
namespace TalmetiaInstaller.Interfaces
{
    public interface ISystemCheck
    {
        string Name { get; }
        bool ToDo { get; set; }
        string Status { get; set; }
    }
}
