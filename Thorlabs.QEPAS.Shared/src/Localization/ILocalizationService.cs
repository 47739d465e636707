/*
 * Declares a language-switching string lookup service and the key enum for shell texts. Callers
 * pass an enum value as the key. LanguageList offers the choices, SetLanguage selects one, and
 * CurrentLanguage reports the selection.
 */
using System.Collections.Generic;
using System.ComponentModel;

namespace Thorlabs.QEPAS.Shared.Localization
{
    public interface ILocalizationService
    {
        /// <summary>
        /// The key type is an open generic, so any enum, such as ShellLocalizationKey below, can
        /// serve as a key set without boxing it into a shared base type.
        /// </summary>
        string GetLocalizationString<TLocalizationKeyEnum>(TLocalizationKeyEnum key);

        void SetLanguage(string language);

        IReadOnlyList<string> LanguageList { get; }

        string CurrentLanguage { get; }
    }

    /// <summary>
    /// No member has an explicit value, so each takes its declaration position as its number.
    /// Inserting or reordering members renumbers every later one, which matters to anything that
    /// stores or compares these keys as integers.
    /// </summary>
    public enum ShellLocalizationKey
    {
        /// <summary>
        /// Being first, Empty is 0 and is therefore the value of default(ShellLocalizationKey) and
        /// of any uninitialised field of this type.
        /// </summary>
        Empty,
        ConnectRibbonButton,
        DisconnectRibbonButton,
        SettingRibbonButton,
        UpdateRibbonButton,
        SupportRibbonButton,
        HelpRibbonButton,

        Help,
        File,

        Update,
        Download,
        CheckForUpdate,
        CurrentVersion,
        LastestVersion,
        ForMoreInfomation,
        SoftwareWebpage,
        CanUpdate,
        ServerUnavailable,
        NoSoftwareAvailable,
        NoNeedToUpdate,
        ParsingError,

        Settings,
        Miscellaneous,
        About,
        Options,
        Language,
        Theme,
        Dark,
        Light,

        Version,

        Manual,
        SeeTheManual,

        ViewCPPSDK,
        ViewLabViewSDK,
        ViewPythonSDK,

        License,
        ViewLicense,

        ViewDetailInfo,
        SelectDeviceWindowTitle,
        SN,
        FriendlyName,
        Description,
        Connection,
        Refresh,
        OK,
        Cancel,
        Port,
        IPAddress,
        USB,
        Ethernet,
        ConnectionType,


        Support,
        LogInfo,
        CopyToClipboard,
        SaveToDisk,
        SupportWindowDescription1,
        SupportWindowDescription2,
        DownloadError,
        DownloadCompleted,

        Save,
        Load,
        LoadLoggedData,
        LoadData,

        Close,

        Alert,
        ConnectionLost,
        ConnectionLostContent1,
        ConnectionLostContent2,
        DeviceError,
        DeviceErrorContent1,
        DeviceErrorContent2,

        UnitSettings,
        Pressure,
        Flow,

        ChartSettings,
        TimeIndication,
        RelativeTime,
        AbsoluteTime,

        DataViewer,
        LoadData1,

        MeasurementInformation,
        DeviceInfo,
        DataCollectionRate,

        Statistics,
        Yes,
        No,
        Export,
        Min,
        Max,
        Mean,
        StdDev,
        Slope
    }
}
