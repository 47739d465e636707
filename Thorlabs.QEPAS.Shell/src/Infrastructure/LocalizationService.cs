using System.Collections.Generic;
using Thorlabs.QEPAS.Shared.Localization;

namespace Thorlabs.QEPAS.Shell.Infrastructure;

/// <summary>
/// The Shell's texts in the language that LocalizationManager passes on.
/// </summary>
public class LocalizationService : ILocalizationService
{
    private static readonly LocalizationService _instance = new LocalizationService();

    /// <summary>
    /// The texts of each language, for the keys whose text the Shell's code asks for.
    /// </summary>
    private static readonly Dictionary<string, Dictionary<ShellLocalizationKey, string>> _strings =
        new Dictionary<string, Dictionary<ShellLocalizationKey, string>>
        {
            ["English"] = new Dictionary<ShellLocalizationKey, string>
            {
                [ShellLocalizationKey.Dark] = "Dark",
                [ShellLocalizationKey.Light] = "Light",
                [ShellLocalizationKey.RelativeTime] = "Relative time",
                [ShellLocalizationKey.AbsoluteTime] = "Absolute time"
            }
        };

    public static LocalizationService GetInstance()
    {
        return _instance;
    }

    public IReadOnlyList<string> LanguageList => LocalizationManager.GetInstance().Languages;

    public string CurrentLanguage { get; private set; } = "English";

    /// <summary>
    /// A key without a text in the current language gives its own name.
    /// </summary>
    public string GetLocalizationString<TLocalizationKeyEnum>(TLocalizationKeyEnum key)
    {
        if (key is ShellLocalizationKey shellKey && _strings[CurrentLanguage].TryGetValue(shellKey, out var text))
        {
            return text;
        }

        return key.ToString();
    }

    public void SetLanguage(string language)
    {
        CurrentLanguage = language;
    }
}
