// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): TimePicker, written from 002_EvreVik's callers.
// A stand-in: a TextBox that holds a DateTime? Value and shows its time; an empty text is no value.
using System;
using System.Globalization;
using Xceed.Wpf.Toolkit.Primitives;

namespace Xceed.Wpf.Toolkit
{
    public class TimePicker : UpDownBase<DateTime?>
    {
        protected override string ConvertValueToText(DateTime? value)
        {
            return value.HasValue ? value.Value.ToString("T", CultureInfo.CurrentCulture) : string.Empty;
        }

        protected override bool TryConvertTextToValue(string text, out DateTime? value)
        {
            value = null;
            if (string.IsNullOrWhiteSpace(text)) return true;
            DateTime parsed;
            if (!DateTime.TryParse(text, CultureInfo.CurrentCulture, DateTimeStyles.None, out parsed)) return false;
            value = parsed;
            return true;
        }
    }
}
