// Stand-in for MahApps.Metro.Controls.RangeSlider: a lower and an upper bound between Minimum and
// Maximum, shown as two plain WPF sliders. LowerValueChanged and UpperValueChanged are raised
// whenever the bounds change.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace MahApps.Metro.Controls
{
    public class RangeSlider : UserControl
    {
        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(0d, OnRangeChanged));

        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(100d, OnRangeChanged));

        public static readonly DependencyProperty LowerValueProperty = DependencyProperty.Register(
            nameof(LowerValue), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(0d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnLowerChanged, CoerceBound));

        public static readonly DependencyProperty UpperValueProperty = DependencyProperty.Register(
            nameof(UpperValue), typeof(double), typeof(RangeSlider),
            new FrameworkPropertyMetadata(100d, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnUpperChanged, CoerceBound));

        public static readonly DependencyProperty TickFrequencyProperty = DependencyProperty.Register(
            nameof(TickFrequency), typeof(double), typeof(RangeSlider), new FrameworkPropertyMetadata(1d));

        public static readonly RoutedEvent LowerValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(LowerValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(RangeSlider));

        public static readonly RoutedEvent UpperValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(UpperValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double>), typeof(RangeSlider));

        public RangeSlider()
        {
            var panel = new StackPanel();
            panel.Children.Add(NewSlider(LowerValueProperty));
            panel.Children.Add(NewSlider(UpperValueProperty));
            Content = panel;
        }

        public double Minimum
        {
            get => (double)GetValue(MinimumProperty);
            set => SetValue(MinimumProperty, value);
        }

        public double Maximum
        {
            get => (double)GetValue(MaximumProperty);
            set => SetValue(MaximumProperty, value);
        }

        public double LowerValue
        {
            get => (double)GetValue(LowerValueProperty);
            set => SetValue(LowerValueProperty, value);
        }

        public double UpperValue
        {
            get => (double)GetValue(UpperValueProperty);
            set => SetValue(UpperValueProperty, value);
        }

        public double TickFrequency
        {
            get => (double)GetValue(TickFrequencyProperty);
            set => SetValue(TickFrequencyProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<double> LowerValueChanged
        {
            add => AddHandler(LowerValueChangedEvent, value);
            remove => RemoveHandler(LowerValueChangedEvent, value);
        }

        public event RoutedPropertyChangedEventHandler<double> UpperValueChanged
        {
            add => AddHandler(UpperValueChangedEvent, value);
            remove => RemoveHandler(UpperValueChangedEvent, value);
        }

        private Slider NewSlider(DependencyProperty bound)
        {
            var slider = new Slider();
            slider.SetBinding(Slider.MinimumProperty, new Binding(nameof(Minimum)) { Source = this });
            slider.SetBinding(Slider.MaximumProperty, new Binding(nameof(Maximum)) { Source = this });
            slider.SetBinding(Slider.TickFrequencyProperty, new Binding(nameof(TickFrequency)) { Source = this });
            slider.SetBinding(Slider.ValueProperty, new Binding(bound.Name) { Source = this, Mode = BindingMode.TwoWay });
            return slider;
        }

        /// <summary>
        /// Each bound is only clamped to Minimum..Maximum here, so LowerValue can pass UpperValue;
        /// MahApps' RangeSlider also keeps the lower bound at or below the upper one.
        /// </summary>
        private static object CoerceBound(DependencyObject d, object baseValue)
        {
            var r = (RangeSlider)d;
            var v = (double)baseValue;
            return v < r.Minimum ? r.Minimum : v > r.Maximum ? r.Maximum : v;
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(LowerValueProperty);
            d.CoerceValue(UpperValueProperty);
        }

        private static void OnLowerChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeSlider)d).RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, LowerValueChangedEvent));
        }

        private static void OnUpperChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((RangeSlider)d).RaiseEvent(new RoutedPropertyChangedEventArgs<double>((double)e.OldValue, (double)e.NewValue, UpperValueChangedEvent));
        }
    }
}
