/*
 * Checks language switching in the LocalizationManager obtained from GetInstance. A known language
 * is passed to a registered listener and becomes current. An unknown one throws ArgumentException,
 * keeps the current language and reaches no listener. A recording listener stands in for a
 * localization service and stores every language it receives.
 */
using System;
using System.Collections.Generic;
using Thorlabs.QEPAS.Shared.Localization;
using Thorlabs.QEPAS.Shell.Infrastructure;
using Xunit;

namespace Thorlabs.QEPAS.Tests.Shell
{
    public class LocalizationManagerTests
    {
        /// <summary>
        /// Only SetLanguage matters to these tests, so the other members return null.
        /// </summary>
        private class RecordingListener : ILocalizationService
        {
            public List<string> Received { get; } = new List<string>();

            public IReadOnlyList<string> LanguageList => null;

            public string CurrentLanguage => null;

            public string GetLocalizationString<TLocalizationKeyEnum>(TLocalizationKeyEnum key) => null;

            public void SetLanguage(string language) => Received.Add(language);
        }

        [Fact]
        public void SetLanguage_passes_the_language_to_its_listeners()
        {
            var manager = LocalizationManager.GetInstance();
            // A fresh listener in each test keeps Received limited to that test's calls.
            var listener = new RecordingListener();
            manager.AddListener(listener);

            manager.SetLanguage(manager.Languages[0]);

            Assert.Equal(new[] { manager.Languages[0] }, listener.Received);
            Assert.Equal(manager.Languages[0], manager.CurrentLanguage);
        }

        /// <summary>
        /// The bootstrapper falls back to the first language when the saved one throws.
        /// </summary>
        [Fact]
        public void SetLanguage_throws_on_an_unknown_language_and_keeps_the_current_one()
        {
            var manager = LocalizationManager.GetInstance();
            var current = manager.CurrentLanguage;
            var listener = new RecordingListener();
            manager.AddListener(listener);

            Assert.Throws<ArgumentException>(() => manager.SetLanguage("Unknown"));

            Assert.Equal(current, manager.CurrentLanguage);
            // An empty Received shows that listeners are told only after the language has been
            // accepted.
            Assert.Empty(listener.Received);
        }
    }
}
