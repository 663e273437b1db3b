/*
 * WPF validation rules accept a bound value when it parses as a double within an inclusive Min–Max
 * range. Otherwise they return a failed ValidationResult with a message. DoubleValidationRules is
 * a ready-made collection holding one DoubleValidationRule with default bounds.
 */
using System;
using System.Collections.ObjectModel;
using System.Globalization;
using System.Threading;
using System.Windows.Controls;

namespace Seltevik.App.ValidationRules
{
    public class DoubleValidationRules : Collection<ValidationRule>
    {
        public DoubleValidationRules() : base()
        {
            Add(new DoubleValidationRule());
        }
    }

    public class DoubleValidationRule : ValidationRule
    {
        public DoubleValidationRule()
        {
        }

        public double Min { get; set; } = 0.0;
        public double Max { get; set; } = 1000.0;
        /// <summary>
        /// This overload validates with the current thread's culture.
        /// </summary>
        public ValidationResult Validate(object value)
        {
            return Validate(value, Thread.CurrentThread.CurrentCulture);
        }
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // Null, empty or non-string values skip parsing and are checked as 0, which passes the
            // default 0–1000 range.
            double d = 0;
            if (cultureInfo == null)
                cultureInfo = Thread.CurrentThread.CurrentCulture;

            try
            {
                // Parsing follows the given culture, so "1,5" under German culture reads as 1.5.
                if (!string.IsNullOrEmpty(value as string))
                    d = Double.Parse((String)value, cultureInfo);
                
            }
            catch (Exception e)
            {
                return new ValidationResult(false, "Illegal characters or " + e.Message);
            }

            if ((d < Min) || (d > Max))
            {
                return new ValidationResult(false,
                    "Please enter an age in the range: " + Min + " - " + Max + ".");
            }

            return new ValidationResult(true, null);
        }
    }

    public class RangeValidationRule : ValidationRule
    {
        public double Min { get; set; } = -2;
        public double Max { get; set; } = 2;

        /// <summary>
        /// Unlike DoubleValidationRule, this rule ignores cultureInfo: TryParse reads
        /// value.ToString() in the current culture. The bounds are inclusive, so 2 passes and 2.01
        /// fails.
        /// </summary>
        public override ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            if (value == null || !double.TryParse(value.ToString(), out double number))
            {
                return new ValidationResult(false, "Invalid number");
            }

            if (number < Min || number > Max)
            {
                return new ValidationResult(false,
                    $"Value must be between {Min} and {Max}");
            }

            return ValidationResult.ValidResult;
        }
    }
}
