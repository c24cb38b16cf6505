/*
 * Contract for one package entry: its winget id, a tick flag and its deploy status.
 */
using TalmetiaInstaller.Models;

namespace TalmetiaInstaller.Interfaces
{
    public interface ISoftware
    {
        string Name { get; }
        string AppId { get; }
        SoftwareType SoftwareType { get; }
        bool ToDo { get; set; }
        string Status { get; set; }
    }
}
