/*
 * Declares the visual variants for buttons and the kinds of toast.
 */
using ZALRATEC.Next.Core;
using System.Windows;

namespace ZALRATEC.Next.UI;

internal enum ButtonKind { Primary, Secondary, Ghost, Danger }

internal enum ToastKind { Info, Success, Warning, Error }
