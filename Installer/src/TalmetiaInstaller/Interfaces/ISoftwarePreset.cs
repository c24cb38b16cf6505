using System.Collections.Generic;

namespace TalmetiaInstaller.Interfaces
{
    /// <summary>
    /// What a PC type gets. SystemChanges entries must be the very objects in
    /// Installer.SystemChangesList to be ticked.
    /// </summary>
    public interface ISoftwarePreset
    {
        bool ForGamePC { get; }

        /// <summary>
        /// The AppIds of the streaming software that suits the headset.
        /// </summary>
        List<string> CompatibleStreamingSoft { get; }

        /// <summary>
        /// The AppIds of the software that the preset ticks.
        /// </summary>
        List<string> Software { get; }

        List<ISystemCheck> SystemChanges { get; }
    }
}
