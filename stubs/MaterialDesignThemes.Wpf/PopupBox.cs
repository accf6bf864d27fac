// Stand-in for the MaterialDesignThemes package, which no registry here serves.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;

namespace MaterialDesignThemes.Wpf
{
    /// <summary>
    /// This stub's enum has only two of the library's placement modes; the library also has top,
    /// left and right placements. PlacePopup right-aligns the popup for BottomAndAlignRightEdges
    /// and centres it for any other value. With no default given, PlacementMode starts at
    /// BottomAndAlignRightEdges.
    /// </summary>
    public enum PopupBoxPlacementMode
    {
        BottomAndAlignRightEdges,
        BottomAndAlignCentres
    }

    /// <summary>
    /// A toggle showing ToggleContent that opens its Content in a popup below it. A click
    /// outside closes the popup; a button click inside closes it too unless StaysOpen is true.
    /// </summary>
    [TemplatePart(Name = PopupPartName, Type = typeof(Popup))]
    public class PopupBox : ContentControl
    {
        public const string PopupPartName = "PART_Popup";

        public static readonly RoutedCommand ClosePopupCommand = new RoutedCommand();

        public static readonly DependencyProperty ToggleContentProperty = DependencyProperty.Register(
            nameof(ToggleContent), typeof(object), typeof(PopupBox));

        public static readonly DependencyProperty PlacementModeProperty = DependencyProperty.Register(
            nameof(PlacementMode), typeof(PopupBoxPlacementMode), typeof(PopupBox));

        public static readonly DependencyProperty StaysOpenProperty = DependencyProperty.Register(
            nameof(StaysOpen), typeof(bool), typeof(PopupBox));

        public static readonly DependencyProperty IsPopupOpenProperty = DependencyProperty.Register(
            nameof(IsPopupOpen), typeof(bool), typeof(PopupBox),
            new FrameworkPropertyMetadata(false, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, OnIsPopupOpenChanged));

        public static readonly RoutedEvent OpenedEvent = EventManager.RegisterRoutedEvent(
            nameof(Opened), RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(PopupBox));

        private Popup _popup;

        static PopupBox()
        {
            DefaultStyleKeyProperty.OverrideMetadata(typeof(PopupBox), new FrameworkPropertyMetadata(typeof(PopupBox)));
        }

        public PopupBox()
        {
            CommandBindings.Add(new CommandBinding(ClosePopupCommand, (sender, e) => IsPopupOpen = false));
            AddHandler(ButtonBase.ClickEvent, new RoutedEventHandler(OnButtonClick), true);
            Unloaded += (sender, e) => IsPopupOpen = false;
        }

        public object ToggleContent
        {
            get { return GetValue(ToggleContentProperty); }
            set { SetValue(ToggleContentProperty, value); }
        }

        public PopupBoxPlacementMode PlacementMode
        {
            get { return (PopupBoxPlacementMode)GetValue(PlacementModeProperty); }
            set { SetValue(PlacementModeProperty, value); }
        }

        public bool StaysOpen
        {
            get { return (bool)GetValue(StaysOpenProperty); }
            set { SetValue(StaysOpenProperty, value); }
        }

        public bool IsPopupOpen
        {
            get { return (bool)GetValue(IsPopupOpenProperty); }
            set { SetValue(IsPopupOpenProperty, value); }
        }

        /// <summary>
        /// This stub raises only Opened, when IsPopupOpen turns true. The library's PopupBox also
        /// raises a Closed event, which has no counterpart here.
        /// </summary>
        public event RoutedEventHandler Opened
        {
            add { AddHandler(OpenedEvent, value); }
            remove { RemoveHandler(OpenedEvent, value); }
        }

        public override void OnApplyTemplate()
        {
            base.OnApplyTemplate();
            _popup = GetTemplateChild(PopupPartName) as Popup;
            if (_popup != null)
            {
                _popup.Placement = System.Windows.Controls.Primitives.PlacementMode.Custom;
                _popup.CustomPopupPlacementCallback = PlacePopup;
                // A press inside the popup goes no further: a Button or list item around the box
                // would take the mouse, and the popup closes when it loses the mouse.
                _popup.MouseDown += (sender, e) => e.Handled = true;
            }
        }

        private CustomPopupPlacement[] PlacePopup(Size popupSize, Size targetSize, Point offset)
        {
            double x = PlacementMode == PopupBoxPlacementMode.BottomAndAlignRightEdges
                ? targetSize.Width - popupSize.Width
                : (targetSize.Width - popupSize.Width) / 2;
            return new[] { new CustomPopupPlacement(new Point(x, targetSize.Height), PopupPrimaryAxis.Horizontal) };
        }

        private void OnButtonClick(object sender, RoutedEventArgs e)
        {
            // Only clicks inside the popup close it; the toggle's own click is left alone.
            if (!StaysOpen && _popup?.Child is Visual child && e.OriginalSource is Visual source && child.IsAncestorOf(source))
            {
                IsPopupOpen = false;
            }
        }

        private static void OnIsPopupOpenChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if ((bool)e.NewValue)
            {
                PopupBox box = (PopupBox)d;
                box.RaiseEvent(new RoutedEventArgs(OpenedEvent, box));
            }
        }
    }
}
