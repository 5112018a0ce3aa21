using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace TranslationMarkupExtension
{
    /// <summary>
    /// Supplies the GUI's strings from the translation provider, in the current language.
    /// </summary>
    public interface ITranslationProvider
    {
        object Translate(string key);
        IEnumerable<CultureInfo> Languages { get; }
    }

    /// <summary>
    /// Looks up the GUI's strings through the provider App sets at start.
    /// The state is shared, so Obratia.Ico.TranslationMarkupExtension.TranslationManager reads the same.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();
        private static ITranslationProvider translationProvider;

        public static TranslationManager Instance
        {
            get { return instance; }
        }

        public CultureInfo CurrentLanguage
        {
            get { return Thread.CurrentThread.CurrentUICulture; }
            set
            {
                Thread.CurrentThread.CurrentUICulture = value;
            }
        }

        public IEnumerable<CultureInfo> Languages
        {
            get { return translationProvider.Languages; }
        }

        public ITranslationProvider TranslationProvider
        {
            get { return translationProvider; }
            set { translationProvider = value; }
        }

        /// <summary>
        /// The string under key; "!key!" when there is no provider or no such string.
        /// </summary>
        public string GetStringResource(string key)
        {
            object translated = translationProvider != null ? translationProvider.Translate(key) : null;
            return translated != null ? translated.ToString() : string.Format("!{0}!", key);
        }
    }
}

namespace Obratia.Ico.TranslationMarkupExtension
{
    /// <summary>
    /// The translation manager under Obratia.Ico's namespace; same strings, same provider.
    /// </summary>
    public class TranslationManager : global::TranslationMarkupExtension.TranslationManager
    {
        private static readonly TranslationManager instance = new TranslationManager();

        public static new TranslationManager Instance
        {
            get { return instance; }
        }
    }
}
