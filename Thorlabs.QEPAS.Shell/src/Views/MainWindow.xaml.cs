/*
 * Hosts one tab per connected device or opened logged-data file, and lets the user pick theme,
 * language and time display from menus, storing these choices in Settings. Connect shows a
 * ConnectionWindow dialog, and AddTab then shows the device's main content in a new tab whose Tag
 * holds the device. Disconnect closes that device and removes its tab. Closing the window
 * publishes AppClosingEvent, which this window also subscribes to, so OnAppClosing closes every
 * tab's device and then releases the device entry. The three menu click handlers share
 * GetSiblingGroupItems so that checkable items with equal Tags act as one radio group.
 */
using CommonServiceLocator;
using Prism.Events;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using Microsoft.Win32;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Thorlabs.QEPAS.Shared;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Device;
using Thorlabs.QEPAS.Shared.Events;
using Thorlabs.QEPAS.Shared.Localization;
using Thorlabs.QEPAS.Shell.Infrastructure;
using Thorlabs.QEPAS.Shell.Properties;
using Thorlabs.QEPAS.Shell.ViewModels;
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
        /// Static, so it is shared by every instance; the constructor sets it, and each later
        /// instance would overwrite it.
        /// </summary>
        private static EventAggregator _eventAggregator;
        /// <summary>
        /// Static initializers run before the first MainWindow is built, so the service locator
        /// must already hold a LocalizationManager at that point.
        /// </summary>
        private static LocalizationManager localizationManager = ServiceLocator.Current.GetInstance<LocalizationManager>();
        private static LocalizationService localizationService = LocalizationService.GetInstance();
        /// <summary>
        /// The program's one device entry, registered by the bootstrapper.
        /// </summary>
        private readonly IDeviceEntry _deviceEntry = ServiceLocator.Current.GetInstance<IDeviceEntry>();

        public MainWindow(EventAggregator eventAggregator)
        {
            // Runs first so the named XAML controls, such as tabControl, exist before anything
            // uses them.
            this.InitializeComponent();

            _eventAggregator = eventAggregator;
            // Together with the Publish in OnClosing, this makes closing the window run
            // OnAppClosing.
            _eventAggregator.GetEvent<AppClosingEvent>().Subscribe(OnAppClosing);

            // Set app title
            this.Header = ThorlabsProduct.ProductShortDisplayName;
        }

        protected override bool OnClosing()
        {
            // The payload 0 carries no meaning; OnAppClosing ignores its argument.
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
                // Only a header equal to the localized "Dark" text selects the dark theme; any
                // other header falls to the light branch.
                if ((sender as RadMenuItem).Header.ToString() == localizationService.GetLocalizationString(ShellLocalizationKey.Dark))
                {
                    ApplicationTheme.SetColorStyle(1);

                    Style chartStyle = new Style(typeof(SciChartSurface));
                    // ResourceDictionary.Add throws on an existing key, so the implicit
                    // SciChartSurface style is removed before the new one is added under the same
                    // type key.
                    Application.Current.Resources.Remove(typeof(SciChartSurface));
                    chartStyle.Setters.Add(new Setter(ThemeManager.ThemeProperty, "ThorlabsDark"));
                    Application.Current.Resources.Add(typeof(SciChartSurface), chartStyle);

                    // The setting is written and saved only when the stored value actually
                    // changes.
                    if (Settings.Default.ColorStyle != "Dark")
                    {
                        Settings.Default.ColorStyle = "Dark";
                        Settings.Default.Save();
                    }
                }
                else
                {
                    ApplicationTheme.SetColorStyle(0);

                    Style chartStyle = new Style(typeof(SciChartSurface));
                    chartStyle.Setters.Add(new Setter(ThemeManager.ThemeProperty, "ThorlabsLight"));
                    Application.Current.Resources.Remove(typeof(SciChartSurface));
                    Application.Current.Resources.Add(typeof(SciChartSurface), chartStyle);

                    if (Settings.Default.ColorStyle != "Light")
                    {
                        Settings.Default.ColorStyle = "Light";
                        Settings.Default.Save();
                    }
                }
            }

            // This runs even when sender is null. It uses the clicked item from OriginalSource and
            // unchecks every other item with the same Tag, so the group acts like radio buttons.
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

        /// <summary>
        /// Depends on the XAML order, with item 0 Dark and item 1 Light. Any stored value other
        /// than "Dark", including an empty one, checks Light.
        /// </summary>
        private void RadMenuItemTheme_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem menuItem = sender as RadMenuItem;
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
                // The header text is passed as the language name, so each language item's header
                // must be a name the manager accepts.
                localizationManager.SetLanguage((sender as RadMenuItem).Header.ToString());
                // Stores the manager's resulting CurrentLanguage rather than the header, so the
                // saved value matches what was actually applied.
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
                // Only an item whose header equals CurrentLanguage is checked; if none matches,
                // every item ends up unchecked.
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

        private void MenuItemTimeIndication_Click(object sender, RadRoutedEventArgs e)
        {
            if (sender != null)
            {
                // Any header other than the localized absolute-time name takes relative time.
                var timeIndication = (sender as RadMenuItem).Header.ToString() == localizationService.GetLocalizationString(ShellLocalizationKey.AbsoluteTime)
                    ? TimeIndication.DateTime
                    : TimeIndication.TimeSpan;

                Settings.Default.TimeIndication = timeIndication;
                Settings.Default.Save();
                // The setting and the shared environment variable are both updated before the
                // event is published, so subscribers that read either one see the new mode.
                ServiceLocator.Current.GetInstance<ApplicationEnvironmentVariable>().TimeIndication = timeIndication;
                _eventAggregator.GetEvent<UpdateTimeIndicationEvent>().Publish(timeIndication);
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

        private void RadMenuItemTimeIndication_Loaded(object sender, RoutedEventArgs e)
        {
            RadMenuItem menuItem = sender as RadMenuItem;
            // Relies on the XAML order, where item 0 is relative time and item 1 absolute time.
            (menuItem.Items[0] as RadMenuItem).IsChecked = Settings.Default.TimeIndication == TimeIndication.TimeSpan;
            (menuItem.Items[1] as RadMenuItem).IsChecked = Settings.Default.TimeIndication == TimeIndication.DateTime;
        }

        private void ConnectButton_Click(object sender, RoutedEventArgs e)
        {
            var connectionWindow = new ConnectionWindow { Owner = Application.Current.MainWindow };
            // ShowDialog blocks until the dialog closes; a tab is added only when DialogResult is
            // true, so a cancelled or closed dialog adds nothing.
            connectionWindow.ShowDialog();

            if (connectionWindow.DialogResult == true)
            {
                // The connected device comes from the dialog's view model, not from the dialog
                // itself.
                IDevice device = (connectionWindow.DataContext as ConnectionWindowViewModel).Device;

                // The header shows the friendly name, or the serial number when it has none.
                var header = new TextBlock();
                // Binding order matters: the converter reads values[0] as FriendlyName and
                // values[1] as SN.
                var headerBinding = new MultiBinding { Converter = new SNAndFriendlyNameToDisplayStrConverter() };
                headerBinding.Bindings.Add(new Binding(nameof(IDevice.FriendlyName)) { Source = device });
                headerBinding.Bindings.Add(new Binding(nameof(IDevice.SN)) { Source = device });
                header.SetBinding(TextBlock.TextProperty, headerBinding);

                AddTab(header, device.GetMainContent(), device);
            }
        }

        private void DisconnectButton_Click(object sender, RoutedEventArgs e)
        {
            // Only the selected tab is disconnected; with no selection, nothing happens.
            TabItem tabItem = tabControl.SelectedItem as TabItem;
            if (tabItem == null)
            {
                return;
            }

            // A logged data tab has no device and is only removed.
            (tabItem.Tag as IDevice)?.Close();
            // The tab is removed whether or not it held a device.
            tabControl.Items.Remove(tabItem);
        }

        private void LoadLoggedDataButton_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new OpenFileDialog { Filter = "Logged data files|*.csv" };
            if (dialog.ShowDialog() != true)
            {
                return;
            }

            // A null result means loading failed. The user is alerted and no tab is added.
            Control content = _deviceEntry.OpenLoggedData(dialog.FileName);
            if (content == null)
            {
                Utils.Alert("Failed to load the logged data. You can find more error details in Support window.");
                return;
            }

            // The tab header is the bare file name. For C:\logs\run.csv it is "run.csv".
            AddTab(Path.GetFileName(dialog.FileName), content, null);
        }

        /// <summary>
        /// Adds a tab and selects it; its Tag is the device, null for logged data.
        /// </summary>
        private void AddTab(object header, Control content, IDevice device)
        {
            // The Tag is how DisconnectButton_Click and OnAppClosing find the device behind a tab.
            var tabItem = new TabItem { Header = header, Content = content, Tag = device };
            tabControl.Items.Add(tabItem);
            tabControl.SelectedItem = tabItem;
        }

        /// <summary>
        /// The open devices are closed before the device entry is released.
        /// </summary>
        private void OnAppClosing(int obj)
        {
            // Logged-data tabs have a null Tag and are skipped by the conditional call. The entry
            // is released only after every device has been closed.
            foreach (TabItem tabItem in tabControl.Items)
            {
                (tabItem.Tag as IDevice)?.Close();
            }

            _deviceEntry.Release();
        }

        private List<RadMenuItem> GetSiblingGroupItems(RadMenuItem currentItem)
        {
            // A top-level item has no parent RadMenuItem, so null is returned and the callers
            // uncheck nothing.
            RadMenuItem parentItem = currentItem.ParentOfType<RadMenuItem>();
            if (parentItem == null)
            {
                return null;
            }

            List<RadMenuItem> items = new List<RadMenuItem>();

            foreach (var childItem in parentItem.Items)
            {
                // Children without a generated container give null and are skipped. The returned
                // list also contains currentItem itself, which the callers skip.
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
            // A null, non-string or empty friendly name falls back to the serial number. For
            // example, FriendlyName "" and SN "A1" gives "A1", while FriendlyName "Cell" gives
            // "Cell".
            if (string.IsNullOrEmpty(values[0] as string))
                return values[1];
            else
                return values[0];
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            // TextBlock.Text binds one way by default, so the header binding never calls this.
            throw new NotImplementedException();
        }
    }
}
