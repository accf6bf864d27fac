// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System.Windows;
using System.Windows.Controls;

namespace MaterialDesignThemes.Wpf
{
    public enum PackIconKind
    {
        Close,
        WindowMinimize,
        DockWindow,
        LanConnect,
        Radar,
        Ethernet,
        Settings,
        InformationOutline,
        Play,
        Stop,
        ReloadAlert,
        Delete
    }

    /// <summary>
    /// The glyphs are art that is not here: the icon takes its size and draws nothing.
    /// </summary>
    public class PackIcon : Control
    {
        public static readonly DependencyProperty KindProperty = DependencyProperty.Register(
            nameof(Kind), typeof(PackIconKind), typeof(PackIcon));

        static PackIcon()
        {
            WidthProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
            HeightProperty.OverrideMetadata(typeof(PackIcon), new FrameworkPropertyMetadata(16.0));
        }

        public PackIconKind Kind
        {
            get { return (PackIconKind)GetValue(KindProperty); }
            set { SetValue(KindProperty, value); }
        }
    }
}
