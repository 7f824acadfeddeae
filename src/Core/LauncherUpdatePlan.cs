/*
 * Carries the paths and parent process id needed to run an update.
 */
namespace ZALRATEC.Next.Core;

internal sealed record LauncherUpdatePlan(
    string ArchivePath,
    string TargetDirectory,
    string LauncherExecutable,
    int ParentProcessId,
    string UpdaterExecutable);
