using System.Configuration;

namespace Odometer.Properties;

/// <summary>
/// The user's settings, kept between starts.
/// </summary>
internal sealed class Settings : ApplicationSettingsBase
{
    public static Settings Default { get; } = (Settings)Synchronized(new Settings());

    [UserScopedSetting, DefaultSettingValue("5")]
    public byte setT { get => (byte)this[nameof(setT)]; set => this[nameof(setT)] = value; }

    [UserScopedSetting, DefaultSettingValue("90")]
    public byte setL { get => (byte)this[nameof(setL)]; set => this[nameof(setL)] = value; }

    [UserScopedSetting, DefaultSettingValue("20")]
    public byte setW { get => (byte)this[nameof(setW)]; set => this[nameof(setW)] = value; }

    [UserScopedSetting, DefaultSettingValue("6")]
    public byte setH { get => (byte)this[nameof(setH)]; set => this[nameof(setH)] = value; }

    [UserScopedSetting, DefaultSettingValue("1")]
    public byte setID { get => (byte)this[nameof(setID)]; set => this[nameof(setID)] = value; }

    [UserScopedSetting, DefaultSettingValue("False")]
    public bool setAuto { get => (bool)this[nameof(setAuto)]; set => this[nameof(setAuto)] = value; }

    [UserScopedSetting, DefaultSettingValue("True")]
    public bool setMetric { get => (bool)this[nameof(setMetric)]; set => this[nameof(setMetric)] = value; }

    [UserScopedSetting, DefaultSettingValue("127.0.0.1")]
    public string setIP { get => (string)this[nameof(setIP)]; set => this[nameof(setIP)] = value; }

    [UserScopedSetting, DefaultSettingValue("30001")]
    public string setPort { get => (string)this[nameof(setPort)]; set => this[nameof(setPort)] = value; }
}
