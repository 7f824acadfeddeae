/*
 * Builds a resource dictionary from an embedded XAML string and merges it into the running
 * application's resources. Its keyless styles give every ScrollBar a slim transparent template
 * with a rounded thumb and every ToolTip dark colors. Install needs a live Application, and each
 * call parses and adds one more dictionary.
 */
using System.Windows;
using System.Windows.Markup;

namespace ZALRATEC.Next.UI;

// Styles XAML globaux merge dans Application.Resources.
internal static class Styles
{
    /// <summary>
    /// InvisibleRepeat is declared first because StaticResource references resolve while parsing,
    /// against what is already defined. The page-up and page-down buttons stay clickable over the
    /// empty track but draw nothing and take no focus. Vertical bars reverse the track so the top
    /// maps to the minimum. The horizontal trigger undoes this and swaps the 10-pixel width for a
    /// 10-pixel height. The thumb brightens on hover and turns ember-tinted while dragged.
    /// </summary>
    private const string Xaml = @"<ResourceDictionary xmlns='http://schemas.microsoft.com/winfx/2006/xaml/presentation'
                    xmlns:x='http://schemas.microsoft.com/winfx/2006/xaml'>

  <Style x:Key='InvisibleRepeat' TargetType='RepeatButton'>
    <Setter Property='Focusable' Value='False'/>
    <Setter Property='IsTabStop' Value='False'/>
    <Setter Property='Template'>
      <Setter.Value>
        <ControlTemplate TargetType='RepeatButton'><Border Background='Transparent'/></ControlTemplate>
      </Setter.Value>
    </Setter>
  </Style>

  <Style TargetType='ScrollBar'>
    <Setter Property='Background' Value='Transparent'/>
    <Setter Property='Width' Value='10'/>
    <Setter Property='MinWidth' Value='10'/>
    <Setter Property='Template'>
      <Setter.Value>
        <ControlTemplate TargetType='ScrollBar'>
          <Grid Background='Transparent' SnapsToDevicePixels='True'>
            <Track x:Name='PART_Track' IsDirectionReversed='True'>
              <Track.DecreaseRepeatButton>
                <RepeatButton Style='{StaticResource InvisibleRepeat}' Command='ScrollBar.PageUpCommand'/>
              </Track.DecreaseRepeatButton>
              <Track.IncreaseRepeatButton>
                <RepeatButton Style='{StaticResource InvisibleRepeat}' Command='ScrollBar.PageDownCommand'/>
              </Track.IncreaseRepeatButton>
              <Track.Thumb>
                <Thumb>
                  <Thumb.Template>
                    <ControlTemplate TargetType='Thumb'>
                      <Border x:Name='bar' CornerRadius='3' Background='#2effffff' Margin='3,2,3,2'/>
                      <ControlTemplate.Triggers>
                        <Trigger Property='IsMouseOver' Value='True'><Setter TargetName='bar' Property='Background' Value='#5cffffff'/></Trigger>
                        <Trigger Property='IsDragging' Value='True'><Setter TargetName='bar' Property='Background' Value='#99ff6a2b'/></Trigger>
                      </ControlTemplate.Triggers>
                    </ControlTemplate>
                  </Thumb.Template>
                </Thumb>
              </Track.Thumb>
            </Track>
          </Grid>
          <ControlTemplate.Triggers>
            <Trigger Property='Orientation' Value='Horizontal'>
              <Setter TargetName='PART_Track' Property='IsDirectionReversed' Value='False'/>
            </Trigger>
          </ControlTemplate.Triggers>
        </ControlTemplate>
      </Setter.Value>
    </Setter>
    <Style.Triggers>
      <Trigger Property='Orientation' Value='Horizontal'>
        <Setter Property='Width' Value='Auto'/>
        <Setter Property='MinWidth' Value='0'/>
        <Setter Property='Height' Value='10'/>
      </Trigger>
    </Style.Triggers>
  </Style>

  <Style TargetType='ToolTip'>
    <Setter Property='Background' Value='#1a1a20'/>
    <Setter Property='Foreground' Value='#f5f5f7'/>
    <Setter Property='BorderBrush' Value='#3a3a44'/>
    <Setter Property='Padding' Value='10,6'/>
    <Setter Property='FontSize' Value='12'/>
  </Style>
</ResourceDictionary>";

    public static void Install()
    {
        // XamlReader.Parse throws on malformed markup, and the cast requires the root element to
        // be a ResourceDictionary; neither case is caught here.
        var dict = (ResourceDictionary)XamlReader.Parse(Xaml);
        // Application.Current is null when no Application has been created, so this line would
        // then throw.
        Application.Current.Resources.MergedDictionaries.Add(dict);
    }
}
