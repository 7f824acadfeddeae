namespace ZALRATEC.Next.Core;

/// <summary>
/// Outcome of a successful uninstall: how many files and bytes were removed.
/// </summary>
internal sealed record UninstallResult(int FilesRemoved, long BytesRemoved);
