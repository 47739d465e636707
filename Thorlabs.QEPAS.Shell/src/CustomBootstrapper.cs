/*
 * Builds the application's shell at startup. It applies the Telerik theme, settles the UI language
 * from the saved settings, and registers shared services and the CH4 device entry in the Unity
 * container. It then resolves and shows MainWindow and installs a SciChart surface style. All
 * registrations come before Container.Resolve<MainWindow>, so they are available when the window
 * is built. Both theme helpers read the same ColorStyle setting: only the exact string "Dark"
 * selects dark, and any other value gives light.
 */
using System;
using System.Windows;
using Unity;
using SciChart.Charting;
using SciChart.Charting.Visuals;
using Prism.Unity;
using Telerik.Windows;
using Telerik.Windows.Controls;
using Thorlabs.QEPAS.CH4;
using Thorlabs.QEPAS.Shared.Common;
using Thorlabs.QEPAS.Shared.Device;
using Thorlabs.QEPAS.Shared.Localization;
using Thorlabs.QEPAS.Shell.Infrastructure;
using Thorlabs.QEPAS.Shell.ViewModels;
using Thorlabs.QEPAS.Shell.Views;

namespace Thorlabs.QEPAS.Shell;

internal class CustomBootstrapper : UnityBootstrapper
{
    protected override DependencyObject CreateShell()
    {
        InitTelerikTheme();

        var localizationManager = LocalizationManager.GetInstance();
        localizationManager.AddListener(LocalizationService.GetInstance());

        // An empty saved language is replaced by the manager's current language and saved, so the
        // next comparison finds the two equal and skips SetLanguage.
        if (string.IsNullOrEmpty (Properties.Settings.Default.Language))
        {
            Properties.Settings.Default.Language = localizationManager.CurrentLanguage;
            Properties.Settings.Default.Save ();
        }

        if (Properties.Settings.Default.Language != localizationManager.CurrentLanguage)
        {
            // If the saved language cannot be applied, the first listed language is used instead
            // and written back to the settings, so the failing value is not tried again on the
            // next start.
            try
            {
                localizationManager.SetLanguage (Properties.Settings.Default.Language);
            }
            catch
            {
                // reset to default language
                localizationManager.SetLanguage (localizationManager.Languages[0]);
                Properties.Settings.Default.Language = localizationManager.CurrentLanguage;
                Properties.Settings.Default.Save ();
            }
        }

        Container.RegisterInstance (localizationManager);
        Container.RegisterInstance (new ThorLogger ());

        var isDebug = Properties.Settings.Default.IsDebugMode;

        var applicationEnvironmentVariable = new ApplicationEnvironmentVariable
        {
            TimeIndication = Properties.Settings.Default.TimeIndication,
            PressureUnit = Properties.Settings.Default.PressureUnit,
            FlowUnit = Properties.Settings.Default.FlowUnit,
            IsDebugMode = isDebug,
            ListTimeOut = Properties.Settings.Default.ListTimeOut
        };

        Container.RegisterInstance (applicationEnvironmentVariable);

        // The program's one device entry; MainWindow releases it on AppClosingEvent after closing
        // the open devices.
        var deviceEntry = new CH4DeviceEntry ();
        // The same isDebug value goes to the device entry and into ApplicationEnvironmentVariable,
        // so both see one debug flag.
        deviceEntry.Init (isDebug);
        Container.RegisterInstance<IDeviceEntry> (deviceEntry);

        var mainWindow = Container.Resolve<MainWindow>();

        mainWindow.Show ();

        // ParentOfType searches up from mainWindow for its hosting Window, and that Window becomes
        // Application.Current.MainWindow.
        Application.Current.MainWindow = mainWindow.ParentOfType<Window>();

        InitSciChartTheme();

          return mainWindow;
    }

    private void InitTelerikTheme()
    {
        ApplicationTheme.SetFontFamily();
        // For example, "Dark" gives 1, while "Light", "dark" or an empty string gives 0.
        var style = Properties.Settings.Default.ColorStyle == "Dark" ? 1 : 0;
        ApplicationTheme.SetColorStyle(style);
    }

    /// <summary>
    /// Registers both themes by name, then adds an implicit style keyed by the SciChartSurface
    /// type, so surfaces without their own style take the chosen theme. Resources.Add throws on a
    /// duplicate key, so this can run only once per application.
    /// </summary>
    private void InitSciChartTheme()
    {
        //setup SciChart theme
        ThemeManager.AddTheme ("ThorlabsDark", new ResourceDictionary { Source = new Uri ("./Styles/SciDarkStyle.xaml", UriKind.RelativeOrAbsolute) });
        ThemeManager.AddTheme ("ThorlabsLight", new ResourceDictionary { Source = new Uri ("./Styles/SciLightStyle.xaml", UriKind.RelativeOrAbsolute) });

        if (Properties.Settings.Default.ColorStyle == "Dark")
        {
            var styleDark = new Style
            {
                TargetType = typeof (SciChartSurface)
            };

            styleDark.Setters.Add (new Setter (ThemeManager.ThemeProperty, "ThorlabsDark"));
            Application.Current.Resources.Add (typeof (SciChartSurface), styleDark);
        }
        else
        {
            var styleLight = new Style
            {
                TargetType = typeof (SciChartSurface)
            };

            styleLight.Setters.Add (new Setter (ThemeManager.ThemeProperty, "ThorlabsLight"));
            Application.Current.Resources.Add (typeof (SciChartSurface), styleLight);
        }
    }
}
