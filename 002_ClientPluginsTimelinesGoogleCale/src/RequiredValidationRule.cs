/*
 * Provides a WPF validation rule that fails a value whose text form is empty and passes anything
 * else.
 */
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // Null becomes an empty string first, so a missing value fails instead of throwing; ""
            // has length 0 and fails.
            if ((value == null ? string.Empty : value).ToString().Length <= 0)
            {
                result = new ValidationResult(false, "This field is required");
            }

            return result;
        }
    }
}
