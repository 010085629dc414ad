// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): DoubleUpDown, written from 002_EvreVik's caller
// (cad_produto.11, which gives it double values). A stand-in: like DecimalUpDown, a TextBox whose Value (double?)
// is the parsed number, shown with FormatString, kept between Minimum and Maximum and stepped by Increment.
using System.Globalization;

namespace Xceed.Wpf.Toolkit
{
    public class DoubleUpDown : NumericUpDown<double?>
    {
        public DoubleUpDown()
        {
            Minimum = double.MinValue;
            Maximum = double.MaxValue;
            Increment = 1d;
        }

        protected override string ConvertValueToText(double? value)
        {
            return value.HasValue ? value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override bool TryConvertTextToValue(string text, out double? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text)) return true;
            double parsed;
            if (!double.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out parsed)) return false;
            value = Clamp(parsed);
            return true;
        }

        protected override double? Step(double? value, bool up)
        {
            double step = Increment ?? 1d;
            return Clamp((value ?? 0d) + (up ? step : -step));
        }

        private double Clamp(double value)
        {
            if (Minimum.HasValue && value < Minimum.Value) return Minimum.Value;
            if (Maximum.HasValue && value > Maximum.Value) return Maximum.Value;
            return value;
        }
    }
}
