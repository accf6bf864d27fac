// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;

namespace MaterialDesignThemes.Wpf
{
    public enum ShadowDepth
    {
        Depth2,
        Depth3
    }
}

namespace MaterialDesignThemes.Wpf.Converters
{
    /// <summary>
    /// Turns a ShadowDepth into the shared drop shadow kept for it.
    /// </summary>
    public class ShadowConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is ShadowDepth depth ? ShadowInfo.GetDropShadow(depth) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

    internal static class ShadowInfo
    {
        // Read and replaced by name through reflection (the app recolours the shadows).
        private static readonly IDictionary<ShadowDepth, DropShadowEffect> ShadowsDictionary = new Dictionary<ShadowDepth, DropShadowEffect>
        {
            { ShadowDepth.Depth2, new DropShadowEffect { BlurRadius = 8, ShadowDepth = 1.5, Direction = 270, Opacity = 0.4, Color = Colors.Black } },
            { ShadowDepth.Depth3, new DropShadowEffect { BlurRadius = 14, ShadowDepth = 4.5, Direction = 270, Opacity = 0.4, Color = Colors.Black } }
        };

        public static DropShadowEffect GetDropShadow(ShadowDepth depth)
        {
            return ShadowsDictionary[depth];
        }
    }
}
