using System;
using System.Linq;

namespace MelnoTec.Common
{
    /// <summary>
    /// Provides methods for obtaining translatons of user visible strings.
    /// </summary>
    /// <remarks>
    /// All user visible string should be obtained via calls to this class. This enables
    /// translations of those strings via the user interface.
    /// </remarks>
    public static class tr
    {
        /// <summary>
        /// Holds the one translation source used by every static helper below; null means all
        /// helpers return their input text untranslated.
        /// </summary>
        private static ITranslation s_Instance;

        /// <summary>
        /// Subscribe to this event to be informed when the selected language changes.
        /// </summary>
        /// <remarks>
        /// This event is handed through from the actual translation distributed by this
        /// class via its static property <see cref="Instance"/>.
        /// </remarks>
        public static event EventHandler LanguageChanged;

        /// <summary>
        /// Provides the instance distributing translations.
        /// </summary>
        /// <remarks>
        /// This property exposes a singleton of the translation class. Currently this is where
        /// the actual translation functionality is hooked up. I.e. in order to make a translation
        /// work, the property <see cref="Instance"/> needs to be set to a valid object
        /// that translate actual strings.
        /// 
        /// This is done to cache the language implementation. This way the actual implementation
        /// needs to only be available when the program starts and setup is done. If this was not
        /// done, the code to setup the implementation would have to be called during every call
        /// to get a translation.
        /// </remarks>
        public static ITranslation Instance
        {
            get
            {
                return s_Instance;
            }
            set
            {
                // The handler is detached from the old instance first so a replaced instance can
                // no longer raise this class's event.
                if (s_Instance != null)
                {
                    // Removing a newly created delegate works because delegate equality compares
                    // target and method, not the object reference.
                    s_Instance.LanguageChanged -= new EventHandler(instance_LanguageChanged);
                }
                s_Instance = value;
                if (s_Instance != null)
                {
                    s_Instance.LanguageChanged 
                        += new EventHandler(instance_LanguageChanged);
                }
                // Raised on every assignment, including setting null, so subscribers refresh right
                // away instead of waiting for the next change in the new instance.
                instance_LanguageChanged(s_Instance, null);
            }
        }

        /// <summary>
        /// Retrieves the translation for a particular piece of text.
        /// </summary>
        /// <param name="text">Text to obtain a translation for.</param>
        /// <param name="args">
        /// Optional arguments that are passed to <see cref="String.Format(string, object[])"/>.
        /// </param>
        /// <returns>
        /// The translation or if no translation is available the same as parameter <see cref="text"/>.
        /// </returns>
        /// <remarks>
        /// If there is more than one translation that match the provided string, e.g. a translation
        /// with context and a translation without context, the one without context is returned.
        /// </remarks>
        public static string _(string text, params object[] args)
        {
            if (Instance != null)
            {
                // The untranslated text is used as the lookup key, so any change to it in code
                // breaks the link to existing translations.
                text = Instance.Translate(text);
            }
            // Formatting is skipped when no arguments are given, so a translation containing
            // literal braces such as "{x}" is returned as is and does not throw.
            if ((args != null) && (args.Length > 0))
            {
                // Placeholders are filled after translating, so the translated text must keep the
                // same "{0}", "{1}" indices; a mismatch throws FormatException.
                text = String.Format(text, args);
            }
            return text;
        }

        /// <summary>
        /// An overload of <see cref="tr._(string, object[])"/> to obtain a context sensitive translation.
        /// </summary>
        /// <param name="context">Context of this translation.</param>
        /// <param name="text">Text to obtain a translation for.</param>
        /// <param name="args">Optional arguments passed to <see cref="String.Format(string, object[])"/>.</param>
        /// <returns>
        /// The translation or if no translation is available the same as parameter <see cref="text"/>.
        /// </returns>
        /// <remarks>
        /// If the translation text corresponding to parameter <see cref="text"/> is only available
        /// with another context or without any context, and such a translation is available,
        /// it is returned.
        /// (see <see cref="tr._(string, object[])"/>).
        /// </remarks>
        public static string C_(string context, string text, params object[] args)
        {
            if (Instance != null)
            {
                text = Instance.Translate(context, text);
            }
            if ((args != null) && (args.Length > 0))
            {
                text = String.Format(text, args);
            }
            return text;
        }

        /// <summary>
        /// An overload of <see cref="tr._(string, object[])"/> to obtain a plural sensitive translation.
        /// </summary>
        /// <param name="text">The singular form to obtain a translation for.</param>
        /// <param name="pluralText">The plural form to obtain a translation for.</param>
        /// <param name="n">Depending on this parameter the proper translation is retrieved.</param>
        /// <param name="args">
        /// Optional list of arguments that will be passed to <see href="String.Format(String, object[])"/>.
        /// </param>
        /// <returns>
        /// If the parameter <paramref name="n"/> is 1, a translation corresponding to <paramref name="text"/>
        /// is returned, otherwise a translation corresponding to <paramref name="pluralText"/> is returned.
        /// </returns>
        /// <remarks>
        /// Because there can be translations that match multiple times, e.g. once with context and once
        /// without context, a translation corresponding to a text without context always has
        /// precedence. I.e. if there is such a text translation it will be returned, no matter what the context
        /// or whether there are singular or plural forms.
        ///</remarks>
        public static string P_(string text, string pluralText, long n,
            params object[] args)
        {
            // With an instance, choosing the form is left to it, so languages with more than two
            // plural forms can be handled there.
            if (Instance != null)
            {
                text = Instance.TranslatePluralString(text, pluralText, n);
            }
            else
            {
                // fallback: if the translation cannot be obtained
                // return one of the texts passed via parameters
                // depending on the value of n
                text = n == 1 ? text : pluralText;
            }
            // The count n is not passed to String.Format automatically; callers must include it in
            // args if the text shows it.
            if ((args != null) && (args.Length > 0))
            {
                text = String.Format(text, args);
            }
            return text;
        }

        /// <summary>
        /// An overload of <see cref="tr._(string, object[])"/> to obtain a context sensitive plural sensitive translation.
        /// </summary>
        /// <param name="context">Context of this translation.</param>
        /// <param name="text">The singular form to obtain a translation for.</param>
        /// <param name="pluralText">The plural form to obtain a translation for.</param>
        /// <param name="n">Depending on this parameter the proper translation is retrieved.</param>
        /// <param name="args">
        /// Optional list of arguments that will be passed to <see href="String.Format(String, object[])"/>.
        /// </param>
        /// <returns>
        /// If the parameter <paramref name="n"/> is 1, a translation corresponding to <paramref name="text"/>
        /// is returned, otherwise a translation corresponding to <paramref name="pluralText"/> is returned.
        /// </returns>
        /// <remarks>
        /// If the translation corresponding to the singular form is only available
        /// with another context or without any context, and such a translation is available,
        /// it is returned.
        /// (see <see cref="tr.P_(string, string, long, object[])"/>).
        /// </remarks>
        public static string PC_(string context, string text, string pluralText, long n, params object[] args)
        {
            // Same plural handling as P_, with the context added to the lookup.
            if (Instance != null)
            {
                text = Instance.TranslatePluralString(context, text, pluralText, n);
            }
            else
            {
                // fallback: if the translation cannot be obtained
                // return one of the texts passed via parameters
                // depending on the value of n
                text = n == 1 ? text : pluralText;
            }
            if ((args != null) && (args.Length > 0))
            {
                text = String.Format(text, args);
            }
            return text;
        }

        /// <summary>
        /// Place this method around strings that shall not be translated.
        /// </summary>
        /// <param name="text">The actual text to return.</param>
        /// <returns>The value of parameter <paramref name="text"/>.</returns>
        /// <remarks>
        /// The only reason why this method exists is to indicate to resgen, the resource
        /// generator utility that the string shall not be translated.
        /// </remarks>
        public static string N_(string text)
        {
            return text;
        }

        /// <summary>
        /// An extension method on <see cref="ITranslation"/> that allows a more object-oriented
        /// approach to retrieving translations.
        /// </summary>
        /// <param name="iTranslation">The object to request the translation from.</param>
        /// <param name="text">Parameter to be passed to <see cref="tr._(string, object[])"/>.</param>
        /// <param name="args">Parameter to be passed to <see cref="tr._(string, object[])"/>.</param>
        /// <returns>Return value of <see cref="tr._(string, object[])"/>.</returns>
        public static string _(this ITranslation iTranslation, string text, params object[] args)
        {
            // The receiver is ignored; the lookup always goes through the static Instance, even if
            // another ITranslation is the receiver.
            return _(text, args);
        }

        /// <summary>
        /// An extension method on <see cref="ITranslation"/> that allows a more object-oriented
        /// approach to retrieving translations.
        /// </summary>
        /// <param name="iTranslation">The object to request the translation from.</param>
        /// <param name="context">Parameter to be passed to <see cref="tr.C_(string, string, object[])"/>.</param>
        /// <param name="text">Parameter to be passed to <see cref="tr.C_(string, string, object[])"/>.</param>
        /// <param name="args">Parameter to be passed to  <see cref="tr.C_(string, string, object[])"/>.</param>
        /// <returns>Return value of <see cref="tr.C_(string, string, object[])"/>.</returns>
        public static string C_(this ITranslation iTranslation, string context, string text, params object[] args)
        {
            // Like the other extension overloads, this ignores iTranslation and uses the static
            // Instance.
            return C_(context, text, args);
        }

        /// <summary>
        /// An extension method on <see cref="ITranslation"/> that allows a more object-oriented
        /// approach to retrieving translations.
        /// </summary>
        /// <param name="iTranslation">The object to request the translation from.</param>
        /// <param name="text">Parameter to be passed to <see cref="tr.P_(string, string, long, object[])"/>.</param>
        /// <param name="pluralText">Parameter to be passed to <see cref="tr.P_(string, string, long, object[])"/>.</param>
        /// <param name="n">Parameter to be passed to <see cref="tr.P_(string, string, long, object[])"/>.</param>
        /// <param name="args">Parameter to be passed to <see cref="tr.P_(string, string, long, object[])"/>.</param>
        /// <returns>Return value of <see cref="tr.P_(string, string, long, object[])"/>.</returns>
        public static string P_(this ITranslation iTranslation, string text, string pluralText, long n, params object[] args)
        {
            return P_(text, pluralText, n, args);
        }

        /// <summary>
        /// An extension method on <see cref="ITranslation"/> that allows a more object-oriented
        /// approach to retrieving translations.
        /// </summary>
        /// <param name="iTranslation">The object to request the translation from.</param>
        /// <param name="context">Parameter to be passed to <see cref="tr.PC_(string, string, string, long, object[])"/>.</param>
        /// <param name="text">Parameter to be passed to <see cref="tr.PC_(string, string, string, long, object[])"/>.</param>
        /// <param name="pluralText">Parameter to be passed to <see cref="tr.PC_(string, string, string, long, object[])"/>.</param>
        /// <param name="n">Parameter to be passed to <see cref="tr.PC_(string, string, string, long, object[])"/>.</param>
        /// <param name="args">Parameter to be passed to <see cref="tr.PC_(string, string, string, long, object[])"/>.</param>
        /// <returns>Return value of <see cref="tr.PC_(string, string, string, long, object[])"/>.</returns>
        public static string PC_(this ITranslation iTranslation, string context, string text, string pluralText, long n, params object[] args)
        {
            return PC_(context, text, pluralText, n, args);
        }

        /// <summary>
        /// An extension method on <see cref="ITranslation"/> that allows a more object-oriented
        /// approach to retrieving translations.
        /// </summary>
        /// <param name="iTranslation">The object to request the translation from.</param>
        /// <param name="text">Parameter to be passed to <see cref="tr.N_(string)"/>.</param>
        /// <returns>Return value of <see cref="tr.N_(string)"/>.</returns>
        public static string N_(this ITranslation iTranslation, string text)
        {
            return N_(text);
        }

        /// <summary>
        /// Forward the <see cref="ITranslation.LanguageChanged"/> event
        /// of the instance in <see cref="Instance"/> by the own 
        /// <see cref="tr.LanguageChanged"/> event.
        /// </summary>
        /// <param name="sender">This parameter is ignored.</param>
        /// <param name="e">This parameter is ignored.</param>
        private static void instance_LanguageChanged(object sender, EventArgs e)
        {
            // we need to hand through the Instance object, so that on the subscriber it
            // is typed as ITranslation. This way the users of the class
            // can obtain translations even without knowing where they come from.
            if (LanguageChanged != null) LanguageChanged(Instance, null);
        }
    }
}
