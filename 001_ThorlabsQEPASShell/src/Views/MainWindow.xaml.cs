using CommonServiceLocator;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Data;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Thorlabs.QEPAS.Shared;
using Thorlabs.QEPAS.Shared.Events;
using Thorlabs.QEPAS.Shared.Localization;
using Thorlabs.QEPAS.Shell.Infrastructure;
using Thorlabs.QEPAS.Shell.Properties;
using SciChart.Charting;
using SciChart.Charting.Visuals;

namespace Thorlabs.QEPAS.Shell.Views
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : RadWindow
    {
        /// <summary>
        /// Static, so each constructed window overwrites it; OnClosing publishes through the most
        /// recently supplied aggregator.
        /// </summary>
        private static EventAggregator _eventAggregator;
        /// <summary>
        /// Static initializers run when the type is first touched, so the service locator must be
        /// configured before any MainWindow is created.
        /// </summary>
        private static LocalizationManager localizationManager = ServiceLocator.Current.GetInstance<LocalizationManager>();
        private static LocalizationService localizationService = LocalizationService.GetInstance();

        public MainWindow(EventAggregator eventAggregator)
        {
            this.InitializeComponent();

            _eventAggregator = eventAggregator;

            // Set app title
            this.Header = ThorlabsProduct.ProductShortDisplayName;
        }

        protected override bool OnClosing()
        {
            // Announces shutdown to subscribers before the window goes away.
            _eventAggregator.GetEvent<AppClosingEvent>().Publish(0);
            return true;
        }

        private void RadMenuItemExit_Click(object sender, RadRoutedEventArgs e)
        {
            Close();  
        }

        private void MenuItemTheme_Click(object sender, RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                // Matches the clicked header against the localized dark-theme name; any other
                // header, Light included, takes the light branch.
                if ((sender as RadMenuItem).Header.ToString() == localizationService.GetLocalizationString(ShellLocalizationKey.Dark))
                {
                    ApplicationTheme.SetColorStyle(1);

                    Style chart1xStyle = new Style(typeof(SciChartSurface));
                    // The Remove must come before the Add, because ResourceDictionary.Add throws
                    // on a duplicate key. Removing a key that is absent does nothing.
                    Application.Current.Resources.Remove(typeof(SciChartSurface));
                    chart1xStyle.Setters.Add(new Setter(ThemeManager.ThemeProperty, "ThorlabsDark"));
                    // Keyed by type, this style applies implicitly to every SciChartSurface that
                    // has no explicit style.
                    Application.Current.Resources.Add(typeof(SciChartSurface), chart1xStyle);

                    // Saves only on a real change, so repeated clicks do not rewrite the settings
                    // file.
                    if (Settings.Default.ColorStyle != "Dark")
                    {
                        Settings.Default.ColorStyle = "Dark";
                        Settings.Default.Save();
                    }
                }
                else
                {
                    ApplicationTheme.SetColorStyle(0);

                    Style chart1xStyle = new Style(typeof(SciChartSurface));
                    chart1xStyle.Setters.Add(new Setter(ThemeManager.ThemeProperty, "ThorlabsLight"));
                    Application.Current.Resources.Remove(typeof(SciChartSurface));
                    Application.Current.Resources.Add(typeof(SciChartSurface), chart1xStyle);

                    if (Settings.Default.ColorStyle != "Light")
                    {
                        Settings.Default.ColorStyle = "Light";
                        Settings.Default.Save();
                    }
                }
            }

            // Gives radio-like behaviour: every item with the same Tag under the same parent is
            // unchecked except the clicked one.
            RadMenuItem menuItem = (e.OriginalSource as RadMenuItem);

            if (menuItem.IsCheckable && menuItem.Tag != null)
            {
                List<RadMenuItem> siblingGroupItems = GetSiblingGroupItems(menuItem);
                if (siblingGroupItems != null)
                {
                    foreach (RadMenuItem item in siblingGroupItems)
                    {
                        if (item != menuItem)
                        {
                            item.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void RadMenuItemTheme_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem menuItem = sender as RadMenuItem;
            // Relies on the XAML order, where item 0 is Dark and item 1 is Light. Any stored value
            // other than "Dark", including an empty one, checks Light.
            if (Settings.Default.ColorStyle == "Dark")
            {
                (menuItem.Items[0] as RadMenuItem).IsChecked = true;
                (menuItem.Items[1] as RadMenuItem).IsChecked = false;
            }
            else
            {
                (menuItem.Items[1] as RadMenuItem).IsChecked = true;
                (menuItem.Items[0] as RadMenuItem).IsChecked = false;
            }
        }

        private void MenuItemLanguage_Click(object sender, RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                localizationManager.SetLanguage((sender as RadMenuItem).Header.ToString());
                // Stores the language the manager actually holds after SetLanguage, rather than
                // the raw header.
                Settings.Default.Language = localizationManager.CurrentLanguage;
                Settings.Default.Save();
            }

            RadMenuItem menuItem = (e.OriginalSource as RadMenuItem);

            if (menuItem.IsCheckable && menuItem.Tag != null)
            {
                List<RadMenuItem> siblingGroupItems = GetSiblingGroupItems(menuItem);
                if (siblingGroupItems != null)
                {
                    foreach (RadMenuItem item in siblingGroupItems)
                    {
                        if (item != menuItem)
                        {
                            item.IsChecked = false;
                        }
                    }
                }
            }
        }

        private void RadMenuItemLanguage_Loaded(object sender, RoutedEventArgs e)
        {
            foreach (RadMenuItem item in (sender as RadMenuItem).Items)
            {
                // Needs an exact text match, so if no header equals the current language, every
                // item stays unchecked.
                if (item.Header.ToString() == localizationManager.CurrentLanguage)
                {
                    item.IsChecked = true;
                }
                else
                {
                    item.IsChecked = false;
                }
            }
        }

        private List<RadMenuItem> GetSiblingGroupItems(RadMenuItem currentItem)
        {
            // Top-level items have no parent menu item, so this returns null and callers skip the
            // uncheck step.
            RadMenuItem parentItem = currentItem.ParentOfType<RadMenuItem>();
            if (parentItem == null)
            {
                return null;
            }

            List<RadMenuItem> items = new List<RadMenuItem>();

            foreach (var childItem in parentItem.Items)
            {
                // Containers that have not been generated yet come back null and are left out.
                RadMenuItem item = parentItem.ItemContainerGenerator.ContainerFromItem(childItem) as RadMenuItem;
                if (item != null && item.Tag != null && item.Tag.Equals(currentItem.Tag))
                {
                    items.Add(item);
                }
            }
            return items;
        }
    }

    public class SNAndFriendlyNameToDisplayStrConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null, empty or non-string values[0] falls back to values[1]. For example, ("",
            // "Probe") gives "Probe". The array must hold at least two entries.
            if (string.IsNullOrEmpty(values[0] as string))
                return values[1];
            else
                return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
