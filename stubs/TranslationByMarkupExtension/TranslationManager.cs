// Stand-in for the TranslationByMarkupExtension library, which no package registry serves: only
// the members that BrandedSetup calls, written from those calls.
using System;
using System.Globalization;
using System.Resources;
using System.Threading;

namespace TranslationByMarkupExtension
{
    /// <summary>
    /// Translates keys to texts from the string resources the program hands it, in the current
    /// language.
    /// </summary>
    public class TranslationManager
    {
        private static readonly TranslationManager _Instance = new TranslationManager();
        private CultureInfo _CurrentLanguage = Thread.CurrentThread.CurrentUICulture;

        public static TranslationManager Instance
        {
            get { return _Instance; }
        }

        public event EventHandler LanguageChanged;

        public ResourceManager ResourceManager { get; set; }

        public CultureInfo CurrentLanguage
        {
            get { return _CurrentLanguage; }
            set
            {
                if (Equals(_CurrentLanguage, value))
                    return;
                _CurrentLanguage = value;
                if (LanguageChanged != null)
                    LanguageChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// The text for key in the current language, or the key itself where there is none.
        /// </summary>
        public object Translate(string key)
        {
            var text = ResourceManager == null ? null : ResourceManager.GetString(key, CurrentLanguage);
            return text ?? key;
        }
    }
}
