/*
 * Tests the static tr helpers against TranslationInstance. Switching culture raises
 * LanguageChanged and changes what tr._ returns. The plural helpers choose their form by count
 * both with an instance set and with none. The tests change shared static state, so each one
 * restores what later tests rely on.
 */
using MelnoTec.Common;
using System.Linq;
using Xunit;

namespace RalroRex.Tests
{
    public class TranslationTests
    {
        [Fact]
        public void StaticHelpersFollowTheCultureSwitch()
        {
            // The static helpers translate through tr.Instance, so it must be set before any
            // lookup.
            tr.Instance = TranslationInstance.Instance;
            var english = TranslationInstance.Instance.LoadedCultures.Single(c => c.Name == "en");
            var german = TranslationInstance.Instance.LoadedCultures.Single(c => c.Name == "de");
            var changes = 0;
            // Counts LanguageChanged events; the finally block unsubscribes so later culture
            // switches do not reach this counter.
            System.EventHandler counter = (s, e) => changes++;
            tr.LanguageChanged += counter;
            try
            {
                TranslationInstance.Instance.SetCulture(english);
                Assert.Equal(1, changes);
                Assert.Equal("Summary", tr._("Zusammenfassung"));
                // Arguments are substituted into the translated format, not into the German
                // source.
                Assert.Equal("Package: RenlarelDMS Client", tr._("Paket: {0}", "RenlarelDMS Client"));

                TranslationInstance.Instance.SetCulture(german);
                Assert.Equal(2, changes);
                Assert.Equal("Zusammenfassung", tr._("Zusammenfassung"));
            }
            finally
            {
                tr.LanguageChanged -= counter;
                // Leaves German active, because other tests compare German texts.
                TranslationInstance.Instance.SetCulture(german);
            }
        }

        [Fact]
        public void PluralHelpersPickTheFormByCount()
        {
            // The null case shows that the plural choice works even when no translation instance
            // is set.
            foreach (var instance in new ITranslation[] { null, TranslationInstance.Instance })
            {
                tr.Instance = instance;
                Assert.Equal("1 Datei", tr.P_("{0} Datei", "{0} Dateien", 1, 1));
                Assert.Equal("2 Dateien", tr.P_("{0} Datei", "{0} Dateien", 2, 2));
                Assert.Equal("Datei", tr.PC_("Entpacken", "Datei", "Dateien", 1));
                // A count of 0 picks the plural form; only 1 picks the singular.
                Assert.Equal("Dateien", tr.PC_("Entpacken", "Datei", "Dateien", 0));
            }
        }
    }
}
