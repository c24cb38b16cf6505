using Installer;
using System;
using System.Collections.Generic;
using TalmetiaInstaller.Interfaces;

namespace TalmetiaInstaller.Models
{
    public enum SoftwareType
    {
        Optional,
        Tools
    }

    public class WingetSetupStep
    {
        /// <summary>
        /// Set to 1 through 4 by the winget setup, and 0 before its first step.
        /// </summary>
        public int InstallationStepNumber { get; set; }
        public string InstallationStep { get; set; }
    }

    public class Software : ISoftware
    {
        public string Name { get; set; }
        public string AppId { get; set; }
        public SoftwareType SoftwareType { get; set; }
        public bool ToDo { get; set; }
        public string Status { get; set; } = ExecutionResult.WaitToExecute;
    }

    /// <summary>
    /// An inbound TCP firewall rule for a port, read when the rule is added.
    /// </summary>
    public class FirewallRule : ISystemCheck
    {
        public string Name { get; set; }
        public Func<int> Port { get; set; }
        public bool ToDo { get; set; }
        public string Status { get; set; } = ExecutionResult.WaitToExecute;
    }

    public class SoftwarePreset : ISoftwarePreset
    {
        public bool ForGamePC { get; set; }
        /// <summary>
        /// The lists start empty so that collection initializers add to them rather than replace
        /// them.
        /// </summary>
        public List<string> CompatibleStreamingSoft { get; set; } = new List<string>();
        public List<string> Software { get; set; } = new List<string>();
        public List<ISystemCheck> SystemChanges { get; set; } = new List<ISystemCheck>();
    }
}
