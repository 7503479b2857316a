using System;
using System.Globalization;

namespace Rennonex.Localization
{
    /// <summary>
    /// The language of the user interface. Windows that show texts subscribe to LanguageChanged
    /// and localize themselves again.
    /// </summary>
    public class Language
    {
        public static Language Instance { get; } = new Language();

        public event EventHandler<LanguageChangedEventArgs> LanguageChanged;

        public void SetLanguage(string languageCode)
        {
            ThreadHelper.SetCultureInfoForThread(languageCode);
            CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = new CultureInfo(languageCode);

            LanguageChanged?.Invoke(this, new LanguageChangedEventArgs(languageCode));
        }
    }

    public class LanguageChangedEventArgs : EventArgs
    {
        public LanguageChangedEventArgs(string languageCode)
        {
            LanguageCode = languageCode;
        }

        public string LanguageCode { get; }
    }

    /// <summary>
    /// An entry of the language list: the culture code and the language's own name.
    /// </summary>
    public class LanguageItem
    {
        public LanguageItem(string languageCode)
        {
            LanguageCode = languageCode;
        }

        public string LanguageCode { get; }

        public string DisplayName
        {
            get
            {
                string name = new CultureInfo(LanguageCode).NativeName;
                return char.ToUpper(name[0]) + name.Substring(1);
            }
        }
    }
}
