/*
 * Declares a translation service with plain and context-qualified lookups, plural lookups chosen
 * by a count, a culture setter and a language-change event.
 */
using System;
using System.Globalization;

namespace MelnoTec.Common
{
    public interface ITranslation
    {
        event EventHandler LanguageChanged;

        string Translate(string text);
        string Translate(string context, string text);

        string TranslatePluralString(string text, string pluralText, long n);
        string TranslatePluralString(string context, string text, string pluralText, long n);

        void SetCulture(CultureInfo cultureInfo);
    }
}
