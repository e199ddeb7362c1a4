/*
 * A WPF validation rule that rejects any value whose string form is empty.
 */
using System;
using System.Globalization;
using System.Windows.Controls;

namespace ClientPlugins.Timelines.GoogleCalendar
{
    public class RequiredValidationRule : ValidationRule
    {
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            var result = new ValidationResult(true, null);

            // Mapping null to an empty string lets the ToString call below run without throwing,
            // so null fails as empty. Whitespace such as " " has length 1 and passes.
            if (value == null)               
                value = String.Empty;
            
            if (value.ToString().Length == 0)
                result = new ValidationResult(false, "This field cannot be empty.");

            return result;
        }
    }
}
