using System.Windows;
using System.Windows.Controls;

namespace GarteTix
{
    /// <summary>
    /// Attached property for elements on a Canvas: the element is placed so that its centre lies
    /// on CenterPoint (StatisticWindow labels its histogram this way). The position follows the
    /// element's size, so a label is still centred after it has been measured.
    /// </summary>
    public static class CenterOnPoint
    {
        public static readonly DependencyProperty CenterPointProperty =
            DependencyProperty.RegisterAttached("CenterPoint", typeof(Point), typeof(CenterOnPoint),
                new PropertyMetadata(new Point(), OnCenterPointChanged));

        public static Point GetCenterPoint(DependencyObject obj)
        {
            return (Point)obj.GetValue(CenterPointProperty);
        }

        public static void SetCenterPoint(DependencyObject obj, Point value)
        {
            obj.SetValue(CenterPointProperty, value);
        }

        private static void OnCenterPointChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            FrameworkElement element = d as FrameworkElement;
            if (element == null) return;
            // Subscribed once: removing first keeps a second change from adding the handler twice.
            element.SizeChanged -= OnSizeChanged;
            element.SizeChanged += OnSizeChanged;
            Place(element);
        }

        private static void OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            Place((FrameworkElement)sender);
        }

        private static void Place(FrameworkElement element)
        {
            Point center = GetCenterPoint(element);
            Canvas.SetLeft(element, center.X - element.ActualWidth / 2);
            Canvas.SetTop(element, center.Y - element.ActualHeight / 2);
        }
    }
}
