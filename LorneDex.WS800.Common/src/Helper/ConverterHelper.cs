/*
 * Resolves a localized string by key through WPF Localize Extension and fills its format
 * placeholders.
 */
using WPFLocalizeExtension.Extensions;

namespace LorneDex.WS800.Common.Helper
{
    public class ConverterHelper
    {

        // Get the dynamic text for UI replacement
        public static string GetUIString(string key, params object[] param)
        {
            string valueToReplace;
            new LocExtension(key).ResolveLocalizedValue(out valueToReplace);
            // If the key does not resolve, the key itself becomes the format string.
            return string.Format(valueToReplace ?? key, param);
        }

    }
}
