// Stand-in for the Xceed WPF toolkit (Xceed.Wpf.Toolkit): ColorCanvas, written from 002_EvreVik's callers.
// A stand-in: a control that holds SelectedColor (Color?) and UsingAlphaChannel and raises SelectedColorChanged
// (RoutedPropertyChangedEventHandler<Color?>) when SelectedColor changes; it draws no colour picker.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace Xceed.Wpf.Toolkit
{
    public class ColorCanvas : Control
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            "SelectedColor", typeof(Color?), typeof(ColorCanvas),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnSelectedColorChanged));

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        public static readonly DependencyProperty UsingAlphaChannelProperty = DependencyProperty.Register(
            "UsingAlphaChannel", typeof(bool), typeof(ColorCanvas), new PropertyMetadata(true));

        public bool UsingAlphaChannel
        {
            get { return (bool)GetValue(UsingAlphaChannelProperty); }
            set { SetValue(UsingAlphaChannelProperty, value); }
        }

        public static readonly RoutedEvent SelectedColorChangedEvent = EventManager.RegisterRoutedEvent(
            "SelectedColorChanged", RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<Color?>), typeof(ColorCanvas));

        public event RoutedPropertyChangedEventHandler<Color?> SelectedColorChanged
        {
            add { AddHandler(SelectedColorChangedEvent, value); }
            remove { RemoveHandler(SelectedColorChangedEvent, value); }
        }

        private static void OnSelectedColorChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((ColorCanvas)d).RaiseEvent(new RoutedPropertyChangedEventArgs<Color?>((Color?)e.OldValue, (Color?)e.NewValue, SelectedColorChangedEvent));
        }
    }
}
