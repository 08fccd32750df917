// Stand-in for MahApps.Metro.Controls.NumericUpDown: a text box for a number with up and down
// buttons, built from plain WPF parts. Value stays within Minimum..Maximum, the buttons step by
// Interval, and ValueChanged is raised whenever Value changes.
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace MahApps.Metro.Controls
{
    public class NumericUpDown : UserControl
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(double?), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnValueChanged, CoerceValue));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(double.MinValue, OnRangeChanged));

        /// <summary>
        /// Maximum is not coerced here, so it can be set below Minimum; in MahApps a Maximum below
        /// Minimum is raised to Minimum.
        /// </summary>
        public static readonly DependencyProperty MaximumProperty = DependencyProperty.Register(
            nameof(Maximum), typeof(double), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(double.MaxValue, OnRangeChanged));

        public static readonly DependencyProperty IntervalProperty = DependencyProperty.Register(
            nameof(Interval), typeof(double), typeof(NumericUpDown), new FrameworkPropertyMetadata(1d));

        public static readonly DependencyProperty StringFormatProperty = DependencyProperty.Register(
            nameof(StringFormat), typeof(string), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(string.Empty, (d, e) => ((NumericUpDown)d).ShowValue()));

        public static readonly DependencyProperty IsReadOnlyProperty = DependencyProperty.Register(
            nameof(IsReadOnly), typeof(bool), typeof(NumericUpDown),
            new FrameworkPropertyMetadata(false, (d, e) => ((NumericUpDown)d).OnReadOnlyChanged()));

        public static readonly RoutedEvent ValueChangedEvent = EventManager.RegisterRoutedEvent(
            nameof(ValueChanged), RoutingStrategy.Bubble, typeof(RoutedPropertyChangedEventHandler<double?>), typeof(NumericUpDown));

        private readonly TextBox text = new TextBox { VerticalContentAlignment = VerticalAlignment.Center };
        private readonly RepeatButton up = new RepeatButton { Content = "+", Width = 18 };
        private readonly RepeatButton down = new RepeatButton { Content = "-", Width = 18 };

        public NumericUpDown()
        {
            var panel = new DockPanel();
            DockPanel.SetDock(down, Dock.Right);
            DockPanel.SetDock(up, Dock.Right);
            panel.Children.Add(down);
            panel.Children.Add(up);
            panel.Children.Add(text);
            Content = panel;
            // The buttons repeat at a fixed rate here; MahApps' control speeds up the stepping
            // while a button is held (Speedup, on by default).
            up.Click += (s, e) => Step(Interval);
            down.Click += (s, e) => Step(-Interval);
            text.LostKeyboardFocus += (s, e) => ReadText();
            // Only Enter is handled here; MahApps' control by default also steps the value with
            // the Up and Down arrow keys (InterceptArrowKeys).
            text.KeyDown += (s, e) => { if (e.Key == Key.Enter) ReadText(); };
        }

        public double? Value
        {
            get => (double?)GetValue(ValueProperty);
            set => SetValue(ValueProperty, value);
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

        public double Interval
        {
            get => (double)GetValue(IntervalProperty);
            set => SetValue(IntervalProperty, value);
        }

        public string StringFormat
        {
            get => (string)GetValue(StringFormatProperty);
            set => SetValue(StringFormatProperty, value);
        }

        public bool IsReadOnly
        {
            get => (bool)GetValue(IsReadOnlyProperty);
            set => SetValue(IsReadOnlyProperty, value);
        }

        public event RoutedPropertyChangedEventHandler<double?> ValueChanged
        {
            add => AddHandler(ValueChangedEvent, value);
            remove => RemoveHandler(ValueChangedEvent, value);
        }

        public void SelectAll()
        {
            text.Focus();
            text.SelectAll();
        }

        private void Step(double delta)
        {
            if (!IsReadOnly) Value = (Value ?? 0d) + delta;
        }

        private void ReadText()
        {
            if (IsReadOnly) return;
            if (string.IsNullOrWhiteSpace(text.Text)) Value = null;
            else if (double.TryParse(text.Text, NumberStyles.Any, CultureInfo.CurrentCulture, out double v)) Value = v;
            ShowValue();
        }

        private void ShowValue()
        {
            text.Text = Value.HasValue
                ? (string.IsNullOrEmpty(StringFormat) ? Value.Value.ToString(CultureInfo.CurrentCulture) : Value.Value.ToString(StringFormat, CultureInfo.CurrentCulture))
                : string.Empty;
        }

        private void OnReadOnlyChanged()
        {
            text.IsReadOnly = IsReadOnly;
            up.IsEnabled = down.IsEnabled = !IsReadOnly;
        }

        private static object CoerceValue(DependencyObject d, object baseValue)
        {
            var n = (NumericUpDown)d;
            var v = (double?)baseValue;
            if (!v.HasValue) return null;
            return Math.Max(n.Minimum, Math.Min(n.Maximum, v.Value));
        }

        private static void OnValueChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            var n = (NumericUpDown)d;
            n.ShowValue();
            n.RaiseEvent(new RoutedPropertyChangedEventArgs<double?>((double?)e.OldValue, (double?)e.NewValue, ValueChangedEvent));
        }

        private static void OnRangeChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            d.CoerceValue(ValueProperty);
        }
    }
}
