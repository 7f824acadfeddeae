/*
 * Declares the core layer's state enums for launch attempts, client and play progress, device
 * polling, log levels and file transfers.
 */
namespace ZALRATEC.Next.Core;

internal enum AttemptOutcome
{
    ClosedAfterGame,
    ExitedBeforeMenu,
    ClosedAtMenu,
    ExitedWhileLoading,
    StartupTimedOut,
    LoadingTimedOut,
    CrashedInGame,
    AuthenticationRejected
}

internal enum ClientStage { Starting, TitleScreen, LoadingWorld, InGame }

internal enum DevicePollStatus { Pending, Approved }

internal enum LogLevel { Debug, Info, Warn, Error }

internal enum PlayPhase
{
    CheckingServer,
    PreparingTicket,
    Starting,
    TitleScreen,
    Loading,
    InGame,
    Closed
}

/// <summary>
/// Uninstalling and Paused are declared after Done, so by underlying value they compare greater
/// than Done.
/// </summary>
internal enum TransferPhase
{
    Preparing,
    Analyzing,
    Downloading,
    Verifying,
    Extracting,
    Installing,
    Cleaning,
    Done,
    Uninstalling,
    Paused
}
