/*
 * Declares the contract pages use to switch pages, open notes and reports, and confirm, plus a
 * per-frame update contract.
 */
using ZALRATEC.Next.Core;

namespace ZALRATEC.Next.UI;

internal interface INavigator
{
    void Go(Page page);
    void OpenNote(PatchNote note);
    /// <summary>
    /// Same signature and defaults as IShell.Confirm.
    /// </summary>
    Task<bool> Confirm(string title, string message, string confirm, string cancel = "Annuler",
        string? detail = null, string icon = Icons.Download);
    void ApplyMotionSetting();
    void OpenSupportReport(string errorCode = null);
    void OpenReceivedReports();
}

internal enum Page { Home, Library, Matches, Leaderboard, Settings }

internal interface IFrameUpdatable
{
    void Update(double dt);
    bool IsActive { get; }
}
