/*
 * Declares the window-level services the rest of the app calls: the WPF dispatcher, toasts with an
 * optional action, error display with an optional retry, confirmation dialogs, folder picking and
 * minimizing.
 */
using System.Windows;

using Dispatcher = System.Windows.Threading.Dispatcher;
using Point = System.Windows.Point;
using StackPanel = System.Windows.Controls.StackPanel;
using Style = System.Windows.Style;
using TextAlignment = System.Windows.TextAlignment;
using TextWrapping = System.Windows.TextWrapping;
using Window = System.Windows.Window;
using Application = System.Windows.Application;

namespace ZALRATEC.Next;

internal interface IShell
{
    Dispatcher Dispatcher { get; }
    void Toast(UI.ToastKind kind, string title, string? message = null, string? code = null,
        Action? action = null, string? actionLabel = null);
    void ShowError(Core.LauncherError error, Action? retry);
    /// <summary>
    /// Cancel defaults to "Annuler" and icon to UI.Icons.Download, so callers need pass only title,
    /// message and confirm text.
    /// </summary>
    Task<bool> Confirm(string title, string message, string confirm, string cancel = "Annuler",
        string? detail = null, string icon = UI.Icons.Download);
    Task<string?> PickFolder(string description);
    void SetWindowMinimized(bool minimized);
}
