/*
 * Checks LocalizationService against a stub provider that records the cultures it is asked with,
 * covering the defaults used without a provider or on a null answer, and how often CultureChanged
 * fires.
 */
using System.Globalization;
using torronia.Toolkit.Localization;
using Xunit;

namespace Tests
{
    public class LocalizationTests
    {
        /// <summary>
        /// Answers null for "greeting" to stand for a missing resource and echoes any other key
        /// with "!"; it keeps only the last cultures it was asked with.
        /// </summary>
        private sealed class Provider : ILocalizationProvider
        {
            public CultureInfo AskedCulture, AskedFallbackCulture;

            public object GetString(string resourceKey, CultureInfo culture, CultureInfo fallbackCulture, object defaultValue)
            {
                AskedCulture = culture;
                AskedFallbackCulture = fallbackCulture;
                return resourceKey == "greeting" ? null : resourceKey + "!";
            }
        }

        [Fact]
        public void LocalizeAsksTheProviderAndFallsBackToTheDefault()
        {
            var service = new LocalizationService();
            Assert.Equal("default", service.Localize("key", "default"));
            // Without a provider, Localize returns the given default, or null when none is given.
            Assert.Null(service.Localize("key"));

            var provider = new Provider();
            service.LocalizationProvider = provider;
            service.CurrentCulture = new CultureInfo("de-DE");
            service.FallbackCulture = new CultureInfo("en-US");
            Assert.Equal("key!", service.Localize("key", "default"));
            Assert.Equal("de-DE", provider.AskedCulture.Name);
            Assert.Equal("en-US", provider.AskedFallbackCulture.Name);
            Assert.Equal("default", service.Localize("greeting", "default"));
        }

        [Fact]
        public void CultureChangedIsRaisedForANewCultureAndANewProvider()
        {
            var service = new LocalizationService();
            int raised = 0;
            service.CultureChanged += (s, e) => raised++;
            var culture = new CultureInfo("fr-FR");
            service.CurrentCulture = culture;
            // Assigning the same culture again raises nothing more.
            service.CurrentCulture = culture;
            Assert.Equal(1, raised);
            var provider = new Provider();
            service.LocalizationProvider = provider;
            // Setting the provider raises the event once, and setting the same one again adds
            // nothing, for a total of 2.
            service.LocalizationProvider = provider;
            Assert.Equal(2, raised);
        }
    }
}
