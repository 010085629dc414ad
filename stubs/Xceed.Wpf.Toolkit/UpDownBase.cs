// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit.Primitives): the common part of the up-down boxes.
// A stand-in written from 002_EvreVik's callers: a TextBox whose Value is the parsed text, kept in step both
// ways, raising ValueChanged (RoutedPropertyChangedEventHandler<object>, as the code-behind handlers take it).
// The Up/Down keys step the value (see NumericUpDown<T>); no spinner buttons are drawn.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace Xceed.Wpf.Toolkit.Primitives
{
    public abstract class UpDownBase<T> : TextBox
    {
        private bool syncing;

        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            "Value", typeof(T), typeof(UpDownBase<T>),
            new FrameworkPropertyMetadata(default(T), FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged));

        public T Value
        {
            get { return (T)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public static readonly DependencyProperty ShowButtonSpinnerProperty = DependencyProperty.Register(
            "ShowButtonSpinner", typeof(bool), typeof(UpDownBase<T>), new PropertyMetadata(true));

        public bool ShowButtonSpinner
        {
            get { return (bool)GetValue(ShowButtonSpinnerProperty); }
            set { SetValue(ShowButtonSpinnerProperty, value); }
        }

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            "ValueChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<object>), typeof(UpDownBase<T>));

        public event RoutedPropertyChangedEventHandler<object> ValueChanged
        {
            add { AddHandler(ValueChangedEvent, value); }
            remove { RemoveHandler(ValueChangedEvent, value); }
        }

        /// <summary>Text shown for a value ("" for none).</summary>
        protected abstract string ConvertValueToText(T value);

        /// <summary>Reads the typed text; false when it is no value of T.</summary>
        protected abstract bool TryConvertTextToValue(string text, out T value);

        /// <summary>The value after one step up (or down); the value itself where it can't step.</summary>
        protected virtual T Step(T value, bool up) { return value; }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var box = (UpDownBase<T>)d;
            box.ShowValue();
            box.RaiseEvent(new RoutedPropertyChangedEventArgs<object>(e.OldValue, e.NewValue, ValueChangedEvent));
        }

        /// <summary>Writes the current value into the text.</summary>
        protected void ShowValue()
        {
            if (syncing) return;
            syncing = true;
            try { Text = ConvertValueToText(Value); }
            finally { syncing = false; }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            if (syncing) return;
            T parsed;
            if (TryConvertTextToValue(Text, out parsed))
            {
                syncing = true;
                try { Value = parsed; }
                finally { syncing = false; }
            }
        }

        protected override void OnLostFocus(RoutedEventArgs e)
        {
            ShowValue();
            base.OnLostFocus(e);
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Handled || IsReadOnly) return;
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Value = Step(Value, e.Key == Key.Up);
                e.Handled = true;
            }
        }
    }
}
