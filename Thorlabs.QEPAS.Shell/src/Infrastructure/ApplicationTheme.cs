using System.Windows;
using System.Windows.Media;

namespace Thorlabs.QEPAS.Shell.Infrastructure;

/// <summary>
/// Sets the application resources that the window style of App.xaml takes its font and colours
/// from.
/// </summary>
public static class ApplicationTheme
{
    public static void SetFontFamily()
    {
        Application.Current.Resources["ApplicationFontFamily"] = new FontFamily("Segoe UI");
    }

    /// <summary>
    /// 0 is the light style, 1 the dark one.
    /// </summary>
    public static void SetColorStyle(int style)
    {
        var isDark = style == 1;
        Application.Current.Resources["ApplicationBackgroundBrush"] = isDark ? new SolidColorBrush(Color.FromRgb(0x2D, 0x2D, 0x30)) : Brushes.White;
        Application.Current.Resources["ApplicationForegroundBrush"] = isDark ? Brushes.WhiteSmoke : Brushes.Black;
    }
}
