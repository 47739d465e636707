using System.Configuration;
using Thorlabs.QEPAS.Shared.Common;

namespace Thorlabs.QEPAS.Shell.Properties;

/// <summary>
/// The user's settings, kept between runs of the program.
/// </summary>
internal sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    /// <summary>
    /// Empty until the bootstrapper stores the current language on the first start.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("")]
    public string Language
    {
        get => (string)this[nameof(Language)];
        set => this[nameof(Language)] = value;
    }

    /// <summary>
    /// "Light" or "Dark".
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("Light")]
    public string ColorStyle
    {
        get => (string)this[nameof(ColorStyle)];
        set => this[nameof(ColorStyle)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("TimeSpan")]
    public TimeIndication TimeIndication
    {
        get => (TimeIndication)this[nameof(TimeIndication)];
        set => this[nameof(TimeIndication)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("Torr")]
    public PressureUnit PressureUnit
    {
        get => (PressureUnit)this[nameof(PressureUnit)];
        set => this[nameof(PressureUnit)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("sccm")]
    public FlowUnit FlowUnit
    {
        get => (FlowUnit)this[nameof(FlowUnit)];
        set => this[nameof(FlowUnit)] = value;
    }

    [UserScopedSetting]
    [DefaultSettingValue("False")]
    public bool IsDebugMode
    {
        get => (bool)this[nameof(IsDebugMode)];
        set => this[nameof(IsDebugMode)] = value;
    }

    /// <summary>
    /// Socket timeout of the device commands in milliseconds, 500 to 30000.
    /// </summary>
    [UserScopedSetting]
    [DefaultSettingValue("5000")]
    public uint ListTimeOut
    {
        get => (uint)this[nameof(ListTimeOut)];
        set => this[nameof(ListTimeOut)] = value;
    }
}
