using MelnoTec.Common;
using NGettext;
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Reflection;

namespace RalroRex
{
    /// <summary>
    /// Translates the German source texts through the gettext catalogs embedded in the assembly,
    /// one for each language besides German.
    /// </summary>
    public class TranslationInstance : ITranslation
    {
        public static TranslationInstance Instance { get; } = new TranslationInstance();

        /// <summary>
        /// Catalogs by culture name; German, the language of the source texts, has none.
        /// </summary>
        private readonly Dictionary<string, Catalog> m_catalogs = new Dictionary<string, Catalog>();

        private TranslationInstance()
        {
            var assembly = Assembly.GetExecutingAssembly();
            // Resource names follow the folders: RalroRex.locale.<culture>.RalroRex.mo
            foreach (var name in assembly.GetManifestResourceNames().Where(n => n.EndsWith(".mo")))
            {
                var parts = name.Split('.');
                var culture = new CultureInfo(parts[parts.Length - 3]);
                using (var stream = assembly.GetManifestResourceStream(name))
                {
                    m_catalogs[culture.Name] = new Catalog(stream, culture);
                }
            }
            LoadedCultures = new[] { new CultureInfo("de") }.Concat(m_catalogs.Values.Select(c => c.CultureInfo)).ToArray();
            CurrentCulture = LoadedCultures.FirstOrDefault(c => c.TwoLetterISOLanguageName == CultureInfo.CurrentUICulture.TwoLetterISOLanguageName) ?? LoadedCultures[0];
        }

        public event EventHandler LanguageChanged;

        public CultureInfo[] LoadedCultures { get; }

        public CultureInfo CurrentCulture { get; private set; }

        public void SetCulture(CultureInfo cultureInfo)
        {
            CurrentCulture = cultureInfo;
            LanguageChanged?.Invoke(this, EventArgs.Empty);
        }

        public string Translate(string text)
        {
            return CurrentCatalog?.GetString(text) ?? text;
        }

        public string Translate(string context, string text)
        {
            return CurrentCatalog?.GetParticularString(context, text) ?? text;
        }

        public string TranslatePluralString(string text, string pluralText, long n)
        {
            return CurrentCatalog?.GetPluralString(text, pluralText, n) ?? (n == 1 ? text : pluralText);
        }

        public string TranslatePluralString(string context, string text, string pluralText, long n)
        {
            return CurrentCatalog?.GetParticularPluralString(context, text, pluralText, n) ?? (n == 1 ? text : pluralText);
        }

        private Catalog CurrentCatalog => m_catalogs.TryGetValue(CurrentCulture.Name, out var catalog) ? catalog : null;
    }
}
