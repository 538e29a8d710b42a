/*
 * WPF validation rule that checks text input with the shared byte-range validator against a
 * maximum pulse length. The maximum is read from a Wrapper DependencyObject so that it can be
 * data-bound in XAML, because ValidationRule itself is not a DependencyObject. Until it is set,
 * the maximum defaults to int.MaxValue.
 */
using Mivivel.Shared.Validation;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;

namespace Mivivel.Windows.Client.Views
{
    public class ConfigurationMaxPulseLengthValidationRule : System.Windows.Controls.ValidationRule
    {
       public Wrapper Wrapper { get; set; }

        public override System.Windows.Controls.ValidationResult Validate(object value, CultureInfo cultureInfo)
        {
            // The value is cast to string, so the rule expects text input, and a Wrapper that is
            // still null throws here.
            var result = ValueValidation.ValidateByteValue1ToXRange((string)value, Wrapper.MaxPulseLength);

            return new System.Windows.Controls.ValidationResult(result.IsValid, result.Message);
        }


    }

    public class Wrapper : DependencyObject
    {
        public static readonly DependencyProperty MaxPulseLengthProperty = DependencyProperty.Register(
           "MaxPulseLength", typeof(int), typeof(Wrapper), new FrameworkPropertyMetadata(int.MaxValue));

        public int MaxPulseLength
        {
            get { return (int)this.GetValue(MaxPulseLengthProperty); }

            set { this.SetValue(MaxPulseLengthProperty, value); }
        }
    }
}
