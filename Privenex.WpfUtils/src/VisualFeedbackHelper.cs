using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation; // Add this to ensure ColorAnimation is available

namespace Privenex.WpfUtils;

/// <summary>
/// Briefly flashes a control by animating its background from about half-transparent white to fully
/// transparent over a configurable number of seconds.
/// </summary>
public static class VisualFeedbackHelper
{
  public static void Flash(Control control, double durationSec = .75)
  {
    var animation = new ColorAnimation
    {
      From = Color.FromArgb(128, 255, 255, 255),
      To = Colors.Transparent,
      Duration = TimeSpan.FromSeconds(durationSec)
    };

    var brush = new SolidColorBrush(Colors.Transparent);
    // The control's existing Background is replaced by a fresh brush, which stays transparent
    // after the animation and is not restored.
    control.Background = brush;
    brush.BeginAnimation(SolidColorBrush.ColorProperty, animation);
  }
}
