using System;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Controls;

namespace TelleRen
{
    /// <summary>
    /// Interaction logic for TelleRenHost.xaml
    /// </summary>
    public partial class TelleRenHost : Window
    {
        public TelleRenHost()
        {
            InitializeComponent();
        }

        private void Window_SourceInitialized(object sender, EventArgs e)
        {
            // The window handle only exists from SourceInitialized onward, so the hook is attached
            // here.
            var source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);

            source.AddHook(WndProc);

        }

        /// <summary>
        /// Handles messages received by Windows and process them via their defined MSGs (you can think of it as a delegate and event handler).
        /// </summary>
        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            // On NT_SHOW the main window is shown and this helper closes. The message is not
            // marked handled, so it still passes on.
            if (msg == App.NativeMethods.NT_SHOW) { ((MainWindow)Application.Current.MainWindow).ShowTelleRen(); Close(); }
            
            return IntPtr.Zero;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Hiding keeps this helper off screen while its handle still receives messages.
            this.Hide();

            this.WindowState = WindowState.Minimized;
        }
    }
}
