/*
 * Builds a rounded input box from a Border holding a three-column grid: a 44-pixel icon column, a
 * stretching column where a placeholder, a TextBox and a PasswordBox are stacked, and, for
 * password fields, an auto-sized reveal button. Only one editor is visible at a time, and Value,
 * FocusInput and Sync pick the active one by the same rule: the PasswordBox when the field is a
 * password field that is not revealed. One brush held in _border is the border colour, and focus,
 * error and typing all animate it through Anim.ColorTo. Enter raises Submitted. Skeleton is a
 * separate non-interactive block that pulses its opacity once loaded.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace ZALRATEC.Next.UI;

/// <summary>
/// A rounded glass text field: a leading icon, a border that animates on focus and error,
/// and an optional reveal toggle for password fields.
/// </summary>
internal sealed class FxInput : Border
{
    private readonly TextBox _text;
    private readonly PasswordBox _password;
    private readonly TextBlock _placeholder;
    private readonly bool _isPassword;
    /// <summary>
    /// Kept as a field because this same brush instance is assigned to BorderBrush and then
    /// recoloured by every focus and error animation, so the border follows it.
    /// </summary>
    private readonly SolidColorBrush _border = new(Theme.LineColor);
    private bool _revealed;
    /// <summary>
    /// Set by SetError; while true, gaining or losing focus keeps the error colour instead of the
    /// ember or line colour.
    /// </summary>
    private bool _error;

    public event System.Action? Submitted;

    public FxInput(string placeholder, string icon, bool password = false)
    {
        _isPassword = password;

        Height = 46;
        CornerRadius = new CornerRadius(11);
        Background = Theme.WithAlpha(Colors.Black, 90);
        BorderBrush = _border;
        BorderThickness = new Thickness(1);
        SnapsToDevicePixels = true;

        _text = new TextBox();
        _password = new PasswordBox();
        foreach (Control field in new Control[] { _text, _password })
        {
            field.Background = Brushes.Transparent;
            field.BorderThickness = new Thickness(0);
            field.Foreground = Theme.Ink;
            field.FontFamily = Theme.Body;
            field.FontSize = 14;
            field.VerticalContentAlignment = VerticalAlignment.Center;
            field.Padding = new Thickness(0);
            field.FocusVisualStyle = null;
            // Password fields leave only 4 pixels on the right because the reveal button column
            // follows; plain fields have no third column and get 14.
            field.Margin = new Thickness(0, 0, password ? 4 : 14, 0);
        }

        _text.CaretBrush = Brushes.White;
        _text.SelectionBrush = Theme.WithAlpha(Theme.EmberColor, 140);
        _password.CaretBrush = Brushes.White;
        _password.SelectionBrush = Theme.WithAlpha(Theme.EmberColor, 140);
        _password.PasswordChar = '•';
        _text.Visibility = password ? Visibility.Collapsed : Visibility.Visible;
        _password.Visibility = password ? Visibility.Visible : Visibility.Collapsed;

        _placeholder = Ui.Text(placeholder, 14, Theme.InkMute);
        // Not hit-testable, so clicks reach the editors stacked above it.
        _placeholder.IsHitTestVisible = false;

        Grid fieldHost = new();
        // Added first so the editors draw over it; their transparent backgrounds let it show
        // through until Sync collapses it.
        fieldHost.Children.Add(_placeholder);
        fieldHost.Children.Add(_text);
        fieldHost.Children.Add(_password);

        Grid content = Ui.Columns(Ui.Px(44), Ui.Star(1), Ui.Auto);
        Icon glyph = Icons.Make(icon, Theme.InkMute, 18, 1.7);
        Ui.Align(Ui.At(glyph, 0, 0), HorizontalAlignment.Center, VerticalAlignment.Center);
        Ui.At(fieldHost, 0, 1);
        content.Children.Add(glyph);
        content.Children.Add(fieldHost);

        if (password)
        {
            // Focusable is false so clicking the button leaves keyboard focus in the field, and
            // the parsed template replaces the default button chrome with a transparent border
            // around the centred eye icon.
            Button reveal = new()
            {
                Width = 40,
                Height = 46,
                Cursor = Cursors.Hand,
                Focusable = false,
                Background = Brushes.Transparent,
                BorderThickness = new Thickness(0),
                Content = Icons.Make(Icons.Eye, Theme.InkMute, 17, 1.7),
                ToolTip = Ui.Text("Afficher / masquer", 12),
                Template = (ControlTemplate)System.Windows.Markup.XamlReader.Parse(
                    "<ControlTemplate xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation' TargetType='Button'><Border Background='Transparent'><ContentPresenter HorizontalAlignment='Center' VerticalAlignment='Center'/></Border></ControlTemplate>"),
            };
            reveal.Click += (_, _) => ToggleReveal();
            Ui.At(reveal, 0, 2);
            content.Children.Add(reveal);
        }

        Child = content;

        // Any edit refreshes the placeholder and drops a displayed error, so the red border lasts
        // only until the user types.
        _text.TextChanged += (_, _) => { Sync(); ClearError(); };
        _password.PasswordChanged += (_, _) => { Sync(); ClearError(); };

        GotKeyboardFocus += (_, _) => Anim.ColorTo(_border, _error ? Theme.ErrColor : Theme.EmberColor, 160);
        LostKeyboardFocus += (_, _) => Anim.ColorTo(_border, _error ? Theme.ErrColor : Theme.LineColor, 220);
        // Because this runs on the Border's preview pass, Enter is marked handled before the inner
        // editor sees it and becomes a Submitted notification instead of text input.
        PreviewKeyDown += (_, e) =>
        {
            if (e.Key != Key.Enter)
            {
                return;
            }
            e.Handled = true;
            Submitted?.Invoke();
        };
        // Lets a click on the icon or the padding move focus to whichever editor is active.
        MouseLeftButtonDown += (_, _) => FocusInput();
    }

    public string Value
    {
        // Unrevealed password fields read the PasswordBox; revealed ones read the TextBox, which
        // ToggleReveal filled with the password.
        get => _isPassword && !_revealed ? _password.Password : _text.Text;
        set
        {
            // Password fields write both editors so the value is present whichever one is shown; a
            // changed value raises the change handlers, which update the placeholder and clear any
            // error.
            if (_isPassword)
            {
                _password.Password = value;
            }
            _text.Text = value;
        }
    }

    public void FocusInput() => (_isPassword && !_revealed ? (UIElement)_password : _text).Focus();

    public void SetError(bool error)
    {
        _error = error;
        // Error wins; otherwise focus decides, so SetError(false) animates a focused field to the
        // ember colour and an unfocused one to the line colour.
        Anim.ColorTo(_border, error ? Theme.ErrColor : IsKeyboardFocusWithin ? Theme.EmberColor : Theme.LineColor, 160);
    }

    public bool InputEnabled
    {
        // The setter always changes both editors together, so the TextBox alone reflects the
        // state.
        get => _text.IsEnabled;
        set
        {
            _text.IsEnabled = value;
            _password.IsEnabled = value;
            Opacity = value ? 1 : 0.6;
        }
    }

    private void ClearError()
    {
        // Skipping when no error is shown avoids restarting a border animation on every keystroke.
        if (_error)
        {
            SetError(false);
        }
    }

    /// <summary>
    /// Goes through Value, so it tests whichever editor is active.
    /// </summary>
    private void Sync() => _placeholder.Visibility = Value.Length == 0 ? Visibility.Visible : Visibility.Collapsed;

    private void ToggleReveal()
    {
        // The flag flips first so that the TextChanged handler fired by the copies below makes
        // Sync read the editor about to be shown.
        _revealed = !_revealed;
        if (_revealed)
        {
            // The password is copied into the TextBox to make it readable, and the caret is then
            // placed after the copied text.
            _text.Text = _password.Password;
            _text.Visibility = Visibility.Visible;
            _password.Visibility = Visibility.Collapsed;
            _text.Focus();
            _text.CaretIndex = _text.Text.Length;
        }
        else
        {
            // The password is restored before the TextBox is emptied: with _revealed already
            // false, Sync during the clear reads the PasswordBox and keeps the placeholder hidden
            // for a non-empty password.
            _password.Password = _text.Text;
            _text.Text = string.Empty;
            _text.Visibility = Visibility.Collapsed;
            _password.Visibility = Visibility.Visible;
            _password.Focus();
        }
    }
}

/// <summary>Loading block: a rounded glass rectangle whose opacity rolls between two values.</summary>
internal sealed class Skeleton : Border
{
    public Skeleton(double width, double height, double radius = 6)
    {
        // A NaN, zero or negative width becomes NaN, leaving the width automatic so the block can
        // stretch in its container; Skeleton(0, 14) is 14 high with no fixed width.
        Width = double.IsNaN(width) || width <= 0 ? double.NaN : width;
        Height = height;
        CornerRadius = new CornerRadius(radius);
        Background = Theme.White08;
        IsHitTestVisible = false;
        // The pulse starts only once the block is in the visual tree, moving opacity between 0.45
        // and 1.0.
        Loaded += (_, _) => Anim.Pulse(this, 0.45, 1.0, 1100);
    }
}
