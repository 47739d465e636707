using System;
using System.Collections.Generic;
using System.Linq;
using Thorlabs.QEPAS.Shared.Localization;

namespace Thorlabs.QEPAS.Shell.Infrastructure;

/// <summary>
/// Holds the program's language and passes a new one on to its listeners.
/// </summary>
public class LocalizationManager
{
    private static readonly LocalizationManager _instance = new LocalizationManager();

    private readonly List<ILocalizationService> _listeners = new List<ILocalizationService>();

    public static LocalizationManager GetInstance()
    {
        return _instance;
    }

    /// <summary>
    /// The first one is the default language.
    /// </summary>
    public IReadOnlyList<string> Languages { get; } = new[] { "English" };

    public string CurrentLanguage { get; private set; } = "English";

    public void AddListener(ILocalizationService listener)
    {
        _listeners.Add(listener);
    }

    /// <summary>
    /// Throws ArgumentException for a language that is not in Languages; the current language
    /// is kept then.
    /// </summary>
    public void SetLanguage(string language)
    {
        if (!Languages.Contains(language))
        {
            throw new ArgumentException("Unknown language: " + language, nameof(language));
        }

        CurrentLanguage = language;

        foreach (var listener in _listeners)
        {
            listener.SetLanguage(language);
        }
    }
}
