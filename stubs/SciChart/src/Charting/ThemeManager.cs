// Stand-in for SciChart's theme manager (SciChart is not served here): only the members this
// program calls.
using System.Collections.Generic;
using System.Windows;

namespace SciChart.Charting
{
    /// <summary>
    /// Named resource dictionaries; the attached Theme property merges the named one into the
    /// resources of the element it is set on.
    /// </summary>
    public static class ThemeManager
    {
        private static readonly Dictionary<string, ResourceDictionary> _themes = new Dictionary<string, ResourceDictionary>();

        public static readonly DependencyProperty ThemeProperty =
            DependencyProperty.RegisterAttached("Theme", typeof(string), typeof(ThemeManager),
                new PropertyMetadata(null, OnThemeChanged));

        public static void AddTheme(string name, ResourceDictionary theme)
        {
            _themes[name] = theme;
        }

        private static void OnThemeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is FrameworkElement element)
            {
                if (e.OldValue is string oldName && _themes.TryGetValue(oldName, out var oldTheme))
                {
                    element.Resources.MergedDictionaries.Remove(oldTheme);
                }
                if (e.NewValue is string newName && _themes.TryGetValue(newName, out var newTheme))
                {
                    element.Resources.MergedDictionaries.Add(newTheme);
                }
            }
        }
    }

    /// <summary>
    /// Direction in which a chart modifier acts.
    /// </summary>
    public enum XyDirection
    {
        XDirection,
        YDirection,
        XYDirection
    }
}
