using System;

namespace ZALRATEC.Next.Core;

/// <summary>
/// What an uninstall *would* remove if called. Used by the
/// confirm-before-uninstall modal — needs to show the user what's about to
/// go away and how much disk it frees, before the destructive commit.
/// </summary>
internal sealed record UninstallPlan(
    string      Directory,
    string      Version,
    string[]    Files,
    long        Bytes);
