// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): NumericUpDown<T>, DecimalUpDown, IntegerUpDown and
// CalculatorUpDown, written from 002_EvreVik's callers. A stand-in: a TextBox whose Value (decimal? / int?) is
// the parsed number, shown with FormatString, kept between Minimum and Maximum and stepped by Increment.
// CalculatorUpDown only holds IsOpen; it draws no calculator.
using System;
using System.Globalization;
using System.Windows;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public abstract class NumericUpDown<T> : UpDownBase<T>
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            "Minimum", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));

        public T Minimum
        {
            get { return (T)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            "Maximum", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));

        public T Maximum
        {
            get { return (T)GetValue(MaximumProperty); }
            set { SetValue(MaximumProperty, value); }
        }

        public static readonly DependencyProperty IncrementProperty = DependencyProperty.Register(
            "Increment", typeof(T), typeof(NumericUpDown<T>), new PropertyMetadata(default(T)));

        public T Increment
        {
            get { return (T)GetValue(IncrementProperty); }
            set { SetValue(IncrementProperty, value); }
        }

        public static readonly DependencyProperty FormatStringProperty = DependencyProperty.Register(
            "FormatString", typeof(string), typeof(NumericUpDown<T>), new PropertyMetadata(string.Empty, OnFormatStringChanged));

        public string FormatString
        {
            get { return (string)GetValue(FormatStringProperty); }
            set { SetValue(FormatStringProperty, value); }
        }

        private static void OnFormatStringChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((NumericUpDown<T>)d).ShowValue();
        }
    }

    public class DecimalUpDown : NumericUpDown<decimal?>
    {
        public DecimalUpDown()
        {
            Minimum = decimal.MinValue;
            Maximum = decimal.MaxValue;
            Increment = 1m;
        }

        protected override string ConvertValueToText(decimal? value)
        {
            return value.HasValue ? value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override bool TryConvertTextToValue(string text, out decimal? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text)) return true;
            decimal parsed;
            if (!decimal.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out parsed)) return false;
            value = Clamp(parsed);
            return true;
        }

        protected override decimal? Step(decimal? value, bool up)
        {
            decimal step = Increment ?? 1m;
            return Clamp((value ?? 0m) + (up ? step : -step));
        }

        private decimal Clamp(decimal value)
        {
            if (Minimum.HasValue && value < Minimum.Value) return Minimum.Value;
            if (Maximum.HasValue && value > Maximum.Value) return Maximum.Value;
            return value;
        }
    }

    public class CalculatorUpDown : DecimalUpDown
    {
        public static readonly DependencyProperty IsOpenProperty = DependencyProperty.Register(
            "IsOpen", typeof(bool), typeof(CalculatorUpDown), new PropertyMetadata(false));

        /// <summary>Whether the calculator is shown; the stand-in only keeps the flag.</summary>
        public bool IsOpen
        {
            get { return (bool)GetValue(IsOpenProperty); }
            set { SetValue(IsOpenProperty, value); }
        }
    }

    public class IntegerUpDown : NumericUpDown<int?>
    {
        public IntegerUpDown()
        {
            Minimum = int.MinValue;
            Maximum = int.MaxValue;
            Increment = 1;
        }

        protected override string ConvertValueToText(int? value)
        {
            return value.HasValue ? value.Value.ToString(FormatString, CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override bool TryConvertTextToValue(string text, out int? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text)) return true;
            int parsed;
            if (!int.TryParse(text, NumberStyles.Any, CultureInfo.CurrentCulture, out parsed)) return false;
            value = Clamp(parsed);
            return true;
        }

        protected override int? Step(int? value, bool up)
        {
            long step = Increment ?? 1;
            long next = (long)(value ?? 0) + (up ? step : -step);
            if (next > int.MaxValue) next = int.MaxValue;
            if (next < int.MinValue) next = int.MinValue;
            return Clamp((int)next);
        }

        private int Clamp(int value)
        {
            if (Minimum.HasValue && value < Minimum.Value) return Minimum.Value;
            if (Maximum.HasValue && value > Maximum.Value) return Maximum.Value;
            return value;
        }
    }
}
