using System;
using System.Collections.Generic;
using System.Globalization;

namespace Launcher.UI.Localization
{
    /// <summary>
    /// Decides the launcher's default UI language. Spain maps to Spanish, Portugal to
    /// Portuguese, the rest of Europe to English; outside Europe we fall back to the
    /// operating system's UI language when it is one of those three, otherwise English.
    /// </summary>
    public static class LanguageDetector
    {
        // European regions. Spain and Portugal are checked before this set.
        private static readonly HashSet<string> EuropeanRegions = new(StringComparer.OrdinalIgnoreCase)
        {
            "AT", "BE", "BG", "HR", "CY", "CZ", "DK", "EE", "FI", "FR", "DE",
            "GR", "HU", "IE", "IT", "LV", "LT", "LU", "MT", "NL", "PL", "PT",
            "RO", "SK", "SI", "ES", "SE", "GB", "UK", "IS", "NO", "CH", "LI",
            "MC", "AD", "SM", "VA", "AL", "BA", "ME", "MK", "RS", "XK", "UA",
            "MD", "BY", "RU", "TR", "GE", "AM", "AZ"
        };

        /// <summary>Returns the language to use when the user has not picked one yet.</summary>
        public static AppLanguage Detect()
        {
            string region = null;
            // If the lookup throws, region stays null and only the UI-language fallback decides.
            try { region = RegionInfo.CurrentRegion.TwoLetterISORegionName; }
            catch { /* keep null */ }

            // ES and PT are also in EuropeanRegions, so these checks must stay before the set
            // lookup or both would get English.
            if (string.Equals(region, "ES", StringComparison.OrdinalIgnoreCase)) return AppLanguage.Spanish;
            if (string.Equals(region, "PT", StringComparison.OrdinalIgnoreCase)) return AppLanguage.Portuguese;
            // Regions outside the set, e.g. US or BR, fall through to the UI language.
            if (!string.IsNullOrEmpty(region) && EuropeanRegions.Contains(region)) return AppLanguage.English;

            try
            {
                // Two-letter language names drop the region, so pt-BR and es-MX still yield
                // Portuguese and Spanish.
                string uiLang = CultureInfo.CurrentUICulture.TwoLetterISOLanguageName;
                if (string.Equals(uiLang, "es", StringComparison.OrdinalIgnoreCase)) return AppLanguage.Spanish;
                if (string.Equals(uiLang, "pt", StringComparison.OrdinalIgnoreCase)) return AppLanguage.Portuguese;
            }
            catch { /* ignore */ }

            return AppLanguage.English;
        }

        /// <summary>Stable lower-case code for the language.</summary>
        public static string ToCode(AppLanguage language) => language switch
        {
            AppLanguage.Spanish => "es",
            AppLanguage.Portuguese => "pt",
            _ => "en",
        };
    }
}
