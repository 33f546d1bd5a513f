/*
 * A WPF validation rule for slot names. A name must be non-empty and contain only ASCII letters,
 * digits and whitespace.
 */
using LorneDex.WS800.Translation.Properties;
using System.Globalization;
using System.Text.RegularExpressions;
using System.Windows.Controls;

namespace LorneDex.WS800.Common.Rules
{
    public class Dialog20SlotNameRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (string.IsNullOrEmpty(value as string))
            {
                return new ValidationResult(false, Resources.NameCannotBeEmpty);
            }
            // "Slot 1" passes, "Slot-1" fails with InvalidCharacter, and a whitespace-only name
            // passes. A value that is not a string counts as empty.
            Regex regex = new Regex("^[0-9A-Za-z\\s]+$");
            if (regex.IsMatch(value as string))
            {
                return ValidationResult.ValidResult;
            }
            return new ValidationResult(false, Resources.InvalidCharacter);
        }
    }
}
