// Stand-in for WPFLocalizeExtension.Extensions.LocExtension (WPFLocalizeExtension library): looks one key up in the Translation resources.
using System.Resources;
using LorneDex.WS800.Translation.Properties;
using WPFLocalizeExtension.Engine;

namespace WPFLocalizeExtension.Extensions
{
    public class LocExtension
    {
        private readonly string _key;

        public LocExtension(string key)
        {
            _key = key;
        }

        // Gives the text for the key in LocalizeDictionary.Instance.Culture, or null when the key is missing.
        public bool ResolveLocalizedValue(out string value)
        {
            try
            {
                value = Resources.ResourceManager.GetString(_key, LocalizeDictionary.Instance.Culture);
            }
            catch (MissingManifestResourceException)
            {
                value = null;
            }
            return value != null;
        }
    }
}
