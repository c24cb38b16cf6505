using Xunit;

// The Updater's tests change the process's current folder, where the Launcher's startup shortcut lands on Linux.
[assembly: CollectionBehavior(DisableTestParallelization = true)]
