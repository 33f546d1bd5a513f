// Stand-in for WPFLocalizeExtension.Engine.LocalizeDictionary (WPFLocalizeExtension library): holds the culture keys are resolved in.
using System.Globalization;

namespace WPFLocalizeExtension.Engine
{
    public class LocalizeDictionary
    {
        private CultureInfo _culture;

        public static LocalizeDictionary Instance { get; } = new LocalizeDictionary();

        // Until a culture is set, keys resolve in the current UI culture.
        public CultureInfo Culture
        {
            get { return _culture ?? CultureInfo.CurrentUICulture; }
            set { _culture = value; }
        }
    }
}
