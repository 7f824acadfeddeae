/*
 * Declares top-level state enums; the first member of each, such as Operation.None, has value
 * zero, so an unassigned field holds it.
 */
namespace ZALRATEC.Next;

internal enum ClientState { Unknown, Checking, NotInstalled, UpdateAvailable, Ready }

internal enum LoadStatus { Idle, Loading, Ready, Failed }

internal enum Operation
{
    None,
    Installing,
    Verifying,
    Repairing,
    Launching,
    Playing,
    Uninstalling
}

internal enum StaffConsoleStatus
{
    Hidden,
    Checking,
    UpToDate,
    NeedsInstall,
    NeedsUpdate,
    Installing,
    Unavailable
}
