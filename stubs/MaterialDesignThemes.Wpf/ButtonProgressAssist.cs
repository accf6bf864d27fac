// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System.Windows;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// The implicit Button style shows a progress bar when IsIndicatorVisible or
    /// IsIndeterminate is true; Value is its progress.
    /// </summary>
    public static class ButtonProgressAssist
    {
        /// <summary>
        /// Only these three attached properties are registered in this stub. The library's
        /// ButtonProgressAssist also has Minimum, Maximum and indicator brush properties, which
        /// XAML cannot set against this stub.
        /// </summary>
        public static readonly DependencyProperty IsIndicatorVisibleProperty = DependencyProperty.RegisterAttached(
            "IsIndicatorVisible", typeof(bool), typeof(ButtonProgressAssist));

        public static readonly DependencyProperty ValueProperty = DependencyProperty.RegisterAttached(
            "Value", typeof(double), typeof(ButtonProgressAssist));

        public static readonly DependencyProperty IsIndeterminateProperty = DependencyProperty.RegisterAttached(
            "IsIndeterminate", typeof(bool), typeof(ButtonProgressAssist));

        public static bool GetIsIndicatorVisible(DependencyObject element)
        {
            return (bool)element.GetValue(IsIndicatorVisibleProperty);
        }

        public static void SetIsIndicatorVisible(DependencyObject element, bool value)
        {
            element.SetValue(IsIndicatorVisibleProperty, value);
        }

        public static double GetValue(DependencyObject element)
        {
            return (double)element.GetValue(ValueProperty);
        }

        public static void SetValue(DependencyObject element, double value)
        {
            element.SetValue(ValueProperty, value);
        }

        public static bool GetIsIndeterminate(DependencyObject element)
        {
            return (bool)element.GetValue(IsIndeterminateProperty);
        }

        public static void SetIsIndeterminate(DependencyObject element, bool value)
        {
            element.SetValue(IsIndeterminateProperty, value);
        }
    }

    /// <summary>
    /// The implicit TextBox style shows Hint while the box is empty.
    /// </summary>
    public static class HintAssist
    {
        public static readonly DependencyProperty HintProperty = DependencyProperty.RegisterAttached(
            "Hint", typeof(object), typeof(HintAssist));

        public static object GetHint(DependencyObject element)
        {
            return element.GetValue(HintProperty);
        }

        public static void SetHint(DependencyObject element, object value)
        {
            element.SetValue(HintProperty, value);
        }
    }
}
