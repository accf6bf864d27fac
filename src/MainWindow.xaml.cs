/*
 * Hosts the main window. It builds the four ping slot panels and the pages that swap in and out of
 * GridMain, and runs a tray icon with a context menu and balloon notifications. Window placement
 * goes through Init_location and Set_Position, and each page swap calls Change_pos_OnWidthChange
 * so right-aligned and centred positions follow the new width. Blur uses DWM calls on Windows 7
 * and SetWindowCompositionAttribute on Windows 10, chosen by winVer. Slots and pages are driven
 * through reflection by method name, so those public method names must stay as written. WPF raises
 * startup events in the order SourceInitialized, Loaded, ContentRendered, and flags record how far
 * startup has got.
 */
#pragma warning disable IDE1006 // Naming Styles
using System;
using System.IO;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Resources;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using System.Net.Http;
using System.Threading.Tasks;
using System.Linq;
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using Microsoft.Win32;
using Microsoft.VisualBasic.Devices;
using System.Runtime.CompilerServices;

namespace TelleRen {
    public partial class MainWindow : Window {
        #region DWM blur in Windows 7

        /// <summary>
        /// Windows sends this message to top-level windows when desktop composition is turned on or
        /// off; WndProc reapplies the blur when it arrives.
        /// </summary>
        private const int WM_DWMCOMPOSITIONCHANGED = 0x031E;
        /// <summary>
        /// Flag for DWM_BLURBEHIND.dwFlags telling DwmEnableBlurBehindWindow that the fEnable field
        /// is meant to be read.
        /// </summary>
        private const int DWM_BB_ENABLE = 0x00000001;

        /// <summary>
        /// Mirrors the native blur-behind structure field by field; sequential layout keeps the
        /// field order the native call reads, and the bool fields marshal as 4-byte Win32 BOOL
        /// values by default.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct DWM_BLURBEHIND {
            public int dwFlags;
            public bool fEnable;
            public IntPtr hRgnBlur;
            public bool fTransitionOnMaximized;
        }

        /// <summary>
        /// Frame margins in the order left, right, top, bottom, matching the native MARGINS layout.
        /// </summary>
        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS {
            public int cxLeftWidth, cxRightWidth, cyTopHeight, cyBottomHeight;
        }

        /// <summary>
        /// With PreserveSig false, a failing HRESULT is raised as an exception instead of being
        /// returned.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        static extern void DwmEnableBlurBehindWindow(IntPtr hwnd, ref DWM_BLURBEHIND blurBehind);

        [DllImport("dwmapi.dll")]
        static extern int DwmExtendFrameIntoClientArea(IntPtr hWnd, ref MARGINS pMargins);

        [DllImport("dwmapi.dll")]
        static extern int DwmSetWindowAttribute(IntPtr hwnd, int attr, ref int attrValue, int attrSize);

        /// <summary>
        /// PreserveSig false turns a failing HRESULT into an exception and makes the native out
        /// parameter the bool return value.
        /// </summary>
        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        /// <summary>
        /// Receives the accent data that ActivateBlur builds for blur on Windows 10.
        /// </summary>
        [DllImport("user32.dll")]
        internal static extern int SetWindowCompositionAttribute(IntPtr hwnd, ref WindowCompositionAttributeData data);
        #endregion

        /// <summary>
        /// Pages are created once and kept for the life of the window. Switching pages only changes
        /// which one is GridMain's single child, so each page keeps its state between visits.
        /// </summary>
        private UserControl UC_Ping;
        private UserControl UC_Settings;
        private UserControl UC_IPConfig;
        private UserControl UC_About;
        private UserControl UC_NetworkScanner;

        // IP Picker
        private UserControl UC_IPPicker;

        // PANELS
        public UserControl Panel_1;
        public UserControl Panel_2;
        public UserControl Panel_3;
        public UserControl Panel_4;

        /// <summary>
        /// Copied from App.winVer in the constructor. Only 7 and 10 select a blur path in
        /// ActivateBlur, while 8 and 81 only turn on AllowsTransparency.
        /// </summary>
        public int winVer = 7; // 10=Win10, 8=Win8+, 81=Win8.1+, 7=Win7, 6=Win Vista
        /// <summary>
        /// Set at the end of ActivateBlur. On Windows 7 it keeps its value when composition is off
        /// or the window source is not yet initialized, because that branch returns early.
        /// </summary>
        public bool BlurActivated = false;

        // When window loaded and Source has been initialized
        public bool SourceInitialize_Completed = false;

        /// <summary>
        /// Set only when /Minimized was passed and App.isRestarting is false; SourceInitialized and
        /// Window_Loaded read it to keep the window in the tray at startup.
        /// </summary>
        public bool StartMinimized = false;
        /// <summary>
        /// Becomes true in ContentRendered. Until then, Window_LocationChanged does not save the
        /// position, ShowTelleRen does not redock, and Request_RefreshSettings does nothing.
        /// </summary>
        public bool Startup_Completed = false;
        /// <summary>
        /// Count of active panels, filled only by Check_Online_Slots. A value of 4 makes
        /// Btn_Minimize and ShowTelleRen take their separate paths.
        /// </summary>
        public int Online_Slot_Count;
        /// <summary>
        /// While true, ListViewMenu_SelectionChanged only closes the drawer and ignores the
        /// selection, so code can set SelectedIndex without swapping pages.
        /// </summary>
        bool DisableMenu = true;

        /// <summary>
        /// Set by Set_Position and Window_LocationChanged, and polled by Btn_Minimize to know the
        /// window has reached its docked place before it is hidden.
        /// </summary>
        bool Set_Pos_Completed = false;
        /// <summary>
        /// Mirrors the start/stop button. Request_RefreshSettings and AddressPicker_Result pass it
        /// to the slots so they keep the current running state.
        /// </summary>
        bool StartPing = true;

        /// <summary>
        /// Ticks once a minute while pinging is on and calls Clean_PingBox on each slot.
        /// </summary>
        DispatcherTimer PingBox_Trimmer_Timer = new DispatcherTimer();
        public MainWindow() {
            winVer = App.winVer;
            // AllowsTransparency must be set before the window is shown. On Windows 7 it stays
            // false, and the blur there comes from DWM behind a transparent composition background
            // instead.
            if (winVer == 10) {
                AllowsTransparency = true;
            } else if (winVer == 8) {
                AllowsTransparency = true;
            } else if (winVer == 81) {
                AllowsTransparency = true;
            }

            // Start args - Only start minimized when the user startup with Window.
            // No matter what to do with the args it'll still be passed, when the app is restart, we need to distinguish between the two.
            string[] CommandLineArgs = Environment.GetCommandLineArgs();
            // Every argument is checked, so /Minimized anywhere on the command line counts; the
            // match is exact and case-sensitive.
            for (int i = 0; i != CommandLineArgs.Length; i++) {
                if (CommandLineArgs[i] == "/Minimized") {
                    if (App.isRestarting == false) {
                        StartMinimized = true;
                    }
                }
            }

            // While a resize border is held, Resize_Timer polls the cursor about every 15 ms.
            Resize_Timer.Interval = TimeSpan.FromMilliseconds(15);
            Resize_Timer.Tick += new EventHandler(Resize_Timer_TICK);

            // A WinForms ContextMenu shows an item with the text "-" as a separator line. The
            // handlers for the other entries select ListViewMenu items by index, so their targets
            // depend on the item order in that list.
            notifyIcon_ContextMenu.MenuItems.Add("Show Pings", new EventHandler(NotifyIcon_OPEN_Pings));
            notifyIcon_ContextMenu.MenuItems.Add("Show Network Scanner", new EventHandler(NotifyIcon_OPEN_NetworkScanner));
            notifyIcon_ContextMenu.MenuItems.Add("-");
            notifyIcon_ContextMenu.MenuItems.Add("Settings", new EventHandler(NotifyIcon_SETTINGS));
            notifyIcon_ContextMenu.MenuItems.Add("Check For Update", new EventHandler(NotifyIcon_CheckForUpdate));
            notifyIcon_ContextMenu.MenuItems.Add("-");
            notifyIcon_ContextMenu.MenuItems.Add("Exit", new EventHandler(NotifyIcon_Exit));

            notifyIcon.Icon = new System.Drawing.Icon(Application.GetResourceStream(new Uri("pack://application:,,,/Resources/APP_ICON.ico")).Stream);
            notifyIcon.Visible = true;
            // A single click on the tray icon restores the window, just like the Show Pings entry.
            notifyIcon.Click += new EventHandler(NotifyIcon_OPEN_Pings);
            notifyIcon.BalloonTipIcon = System.Windows.Forms.ToolTipIcon.Info;
            notifyIcon.ContextMenu = notifyIcon_ContextMenu;

            // The slots get IDs 1 to 4 and are built before Ping_Page, which receives all four.
            // Broadcast_All and AddressPicker_Result later reach them through reflection.
            Panel_1 = new TelleRen.Pages.Ping_Slot(1);
            Panel_2 = new TelleRen.Pages.Ping_Slot(2);
            Panel_3 = new TelleRen.Pages.Ping_Slot(3);
            Panel_4 = new TelleRen.Pages.Ping_Slot(4);
            UC_Ping = new Ping_Page(Panel_1, Panel_2, Panel_3, Panel_4);


            PingBox_Trimmer_Timer.Interval = TimeSpan.FromMinutes(1);
            PingBox_Trimmer_Timer.Tick += new EventHandler(Trim_Timer_Tick);
            ContentRendered += new EventHandler(MainWindow_ContentRendered);
            SourceInitialized += new EventHandler(MainWindow_SourceInitialized);
            InitializeComponent();
            Style = (Style)FindResource(typeof(Window));

            UC_Settings = new Settings_Page();
            UC_IPConfig = new Pages.IPconfig_Page();
            UC_NetworkScanner = new Pages.Network_Scanner();
            UC_IPPicker = new Pages.AddressBook();
            UC_About = new Pages.About();
            // Places the window from the saved settings before it is first shown. The same call
            // runs again in SourceInitialized and, on Windows 10, in Loaded.
            Init_location();
            GridMain.Children.Clear();
            GridMain.Children.Add(UC_Ping);
            // DisableMenu stops ListViewMenu_SelectionChanged from swapping pages or starting
            // Change_pos_OnWidthChange while the first item is selected in code.
            DisableMenu = true;
            ListViewMenu.SelectedIndex = 0;
            DisableMenu = false;
            // When this changes the value, Btn_StartStop_Checked runs: it starts the trim timer
            // and tells every slot to start pinging.
            btn_StartStop.IsChecked = true;
        }

        #region Window_functions

        private void MainWindow_SourceInitialized(object sender, EventArgs e) {
            Console.WriteLine("===================================================== SourceInitialized");
            SourceInitialize_Completed = true;
            Init_location();
            HwndSource mainWindowSrc = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
            // The hook routes the external show message and composition changes to WndProc.
            mainWindowSrc.AddHook(new HwndSourceHook(WndProc));
            if (winVer == 7 && Properties.Settings.Default.window_blur == true) {
                HwndSource source = HwndSource.FromHwnd(new WindowInteropHelper(this).Handle);
                // A transparent composition background lets the DWM blur show through the window's
                // client area.
                source.CompositionTarget.BackgroundColor = System.Windows.Media.Colors.Transparent;
                source.AddHook(new HwndSourceHook(WndProc));
                ActivateBlur();
                // Both branches show and activate the window once the blur is applied.
                // Window_Loaded then minimizes and hides it when StartMinimized is true.
                if (StartMinimized == true) {
                    this.Hide();
                    WindowState = WindowState.Minimized;
                    Show();
                    WindowState = WindowState.Normal;
                    Activate();
                    // Making the window topmost for a moment lifts it above other windows;
                    // clearing the flag again leaves it an ordinary window.
                    Topmost = true;
                    ShowInTaskbar = true;
                    Topmost = false;
                    this.Focus();
                } else {
                    Show();
                    WindowState = WindowState.Normal;
                    Activate();
                    Topmost = true; // important
                    Topmost = false; // important
                    this.Focus();
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e) {
            Console.WriteLine("===================================================== Loaded");
            // On Windows 10 the blur is applied here rather than in SourceInitialized, and
            // ActivateBlur waits 300 ms before its native call.
            if (winVer == 10) {
                Init_location();
                if (StartMinimized == true) {
                    // On a minimized start on Windows 10, the taskbar button is removed here.
                    ShowInTaskbar = false;
                }
                if (Properties.Settings.Default.window_blur) {
                    ActivateBlur();
                }
            }
            // MainWindow_SourceInitialized shows the window on Windows 7 with blur; a /Minimized
            // start then sends it back to the tray here.
            if (winVer == 7 && Properties.Settings.Default.window_blur && StartMinimized) {
                WindowState = WindowState.Minimized;
                this.Hide();
            }
        }

        private void MainWindow_ContentRendered(object sender, EventArgs e) {
            Console.WriteLine("===================================================== ContentRendered");
            Startup_Completed = true;

            // Calls the settings page's public Startup_Announcer with true through reflection. If
            // the method were missing, GetMethod would return null and this line would throw.
            UC_Settings.GetType().GetMethod("Startup_Announcer").Invoke(UC_Settings, new object[] { true });

            Activate();
            Topmost = true;
            Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// This is async void, so callers go on at once. On Windows 10 the blur and the
        /// BlurActivated flag arrive about 300 ms later.
        /// </summary>
        public async void ActivateBlur() {
            if (winVer == 10) {
                await Task.Delay(300);
                IntPtr hwnd = new WindowInteropHelper(this).Handle;
                var accent = new AccentPolicy();
                accent.AccentState = AccentState.ACCENT_ENABLE_BLURBEHIND;

                var accentStructSize = Marshal.SizeOf(accent);

                // The accent policy is copied into unmanaged memory because the native call takes
                // a pointer plus a size. The block is freed as soon as that call returns.
                var accentPtr = Marshal.AllocHGlobal(accentStructSize);
                Marshal.StructureToPtr(accent, accentPtr, false);

                var data = new WindowCompositionAttributeData();
                data.Attribute = WindowCompositionAttribute.WCA_ACCENT_POLICY;
                data.SizeOfData = accentStructSize;
                data.Data = accentPtr;

                SetWindowCompositionAttribute(hwnd, ref data);

                Marshal.FreeHGlobal(accentPtr);
            }
            if (winVer == 7) {
                IntPtr hwnd = new WindowInteropHelper(this).Handle;

                // Blur is applied only when composition is on and SourceInitialized has already
                // run, so a window handle exists.
                if (DwmIsCompositionEnabled() && SourceInitialize_Completed) {
                    DWM_BLURBEHIND bb = new DWM_BLURBEHIND();
                    bb.fEnable = true;
                    bb.dwFlags = DWM_BB_ENABLE;
                    DwmEnableBlurBehindWindow(hwnd, ref bb);
                    int nRenderDisable = 2;
                    DwmSetWindowAttribute(hwnd, 2, ref nRenderDisable, Marshal.SizeOf(nRenderDisable));
                } else {
                    return;
                }
            }
            BlurActivated = true;
        }

        public IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled) {
            if (msg == App.NativeMethods.NT_SHOW) // received wake up call from some other app
            {
                ShowTelleRen();
            }
            if (msg == WM_DWMCOMPOSITIONCHANGED) {
                ActivateBlur();
                // handled stays false so WPF still processes the composition message itself.
                handled = false;
                // After the blur is reapplied, the window goes through minimized, hidden and shown
                // states, then is restored and raised as in ShowTelleRen.
                WindowState = WindowState.Minimized;
                this.Hide();
                this.Show();
                WindowState = WindowState.Normal;
                Activate();
                ShowInTaskbar = true;
                Topmost = true; // important
                Topmost = false; // important
                this.Focus();
            }
            // Returns zero in every case.
            return IntPtr.Zero;
        }

        public void ShowTelleRen() {
            Show();
            // Show brings back a window hidden to the tray, and setting WindowState to Normal
            // undoes a minimize.
            WindowState = WindowState.Normal;
            // When Online_Slot_Count is 4, the saved docked position is applied again each time
            // the window is shown, but only after the first render.
            if (Online_Slot_Count == 4) {
                // NOTE: Position 4 for opening transition bug
                if (Startup_Completed == true) {
                    Set_Position(Properties.Settings.Default.Window_Position);
                }
            }
            Activate();
            ShowInTaskbar = true;
            Topmost = true; // important
            Topmost = false; // important
            this.Focus();
        }

        /// <summary>
        /// For Pos_Free, the saved height, Left and Top are restored exactly. Any other saved value
        /// goes to Set_Position, which picks its own height and ignores the saved Left and Top.
        /// </summary>
        public void Init_location() {
            double Left_loc = Properties.Settings.Default.Window_Left;
            double Top_Loc = Properties.Settings.Default.Window_Top;
            double Window_Height = Properties.Settings.Default.Window_Height;
            if (Properties.Settings.Default.Window_Position == "Pos_Free") {
                Height = Window_Height;
                Left = Left_loc;
                Top = Top_Loc;
            } else {
                Set_Position(Properties.Settings.Default.Window_Position);
            }
        }

        DispatcherTimer Resize_Timer = new DispatcherTimer();
        private void Resize_Timer_TICK(object sender, EventArgs e) {
            // Height follows the cursor's screen Y minus the window's Top, kept at MinHeight or
            // more. Example: Top 100 with cursor Y 700 gives Height 600; cursor Y 300 with
            // MinHeight 400 gives 400.
            Point cursor_loc = PointToScreen(System.Windows.Input.Mouse.GetPosition(this));
            double New_Height = cursor_loc.Y - Top;
            if (New_Height < MinHeight) {
                Height = MinHeight;
            } else {
                Height = New_Height;
            }
        }
        #endregion

        #region WindowChrome

        /// <summary>
        /// Drag_Timer serves only as a flag: IsEnabled marks that DragMove is running, and
        /// Window_LocationChanged reads it to switch the saved position to Pos_Free.
        /// </summary>
        DispatcherTimer Drag_Timer = new DispatcherTimer();
        bool CanDrag = true;
        private void Window_MouseDown(object sender, MouseButtonEventArgs e) {
            // CanDrag is false while a resize border holds the mouse, so a resize never starts a
            // window drag.
            if (CanDrag == true) {
                if (e.ChangedButton == MouseButton.Left) {
                    Drag_Timer.IsEnabled = true;
                    // DragMove blocks until the mouse button is released, and only then does
                    // control return here, so the drag has ended even if no MouseUp follows.
                    DragMove();
                    Drag_Timer.IsEnabled = false;
                }
            }
        }

        private void Window_MouseUp(object sender, MouseButtonEventArgs e) {
            Drag_Timer.IsEnabled = false;
        }

        private void Popup_position_Opened(object sender, RoutedEventArgs e) {
            string current_position = Properties.Settings.Default.Window_Position;
            foreach (Button button in Pos_btn_container.Children) {
                // Every child of Pos_btn_container must be a Button with a Tag, because the
                // foreach cast throws on anything else. The saved position gets a border twice as
                // thick.
                if (button.Tag.ToString() == current_position) {
                    button.BorderThickness = new Thickness(2, 2, 2, 2);
                } else {
                    button.BorderThickness = new Thickness(1, 1, 1, 1);
                }
            }
        }

        private void Border_Resize_MouseDown(object sender, MouseButtonEventArgs e) {
            CanDrag = false;
            Resize_Timer.Start();
            Border C = sender as Border;
            // sender must be a Border. Capturing the mouse makes that border receive MouseUp even
            // after the cursor leaves it, which stops the resize timer.
            C.CaptureMouse();
        }

        private void Border_Resize_MouseUp(object sender, MouseButtonEventArgs e) {
            CanDrag = true;
            Resize_Timer.Stop();
            Border C = sender as Border;
            C.ReleaseMouseCapture();
        }
        #endregion

        #region Window Buttons
        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e) {
            // Disposing the NotifyIcon removes the tray icon when the window closes.
            notifyIcon.Dispose();
        }

        private async void Btn_Exit_Click(object sender, RoutedEventArgs e) {
            // DialogHost.Show returns the dialog result as an object. Only a boolean true shuts
            // the application down; cancelling or closing the dialog leaves it running.
            if (await DialogHost.Show(new Dialogs.Dialog_Confirm(new Dialogs.TextInputDialogViewModel() { AffirmativeButtonText = "EXIT", NegativeButtonText = "CANCEL", Message = "Are you sure you want to Exit?" }), "MainDialogHost") is bool confirmResult && confirmResult) {
                Application.Current.Shutdown();
            }
        }

        private async void Btn_Minimize(object sender, RoutedEventArgs e) {

            // Index 0 is the ping page. When it is already shown, the window is minimized and
            // hidden at once, leaving only the tray icon.
            if (ListViewMenu.SelectedIndex == 0) {
                WindowState = WindowState.Minimized;
                Hide();
            } else {
                Console.WriteLine("Online_Slot_Count: " + Online_Slot_Count.ToString());
                // With all four slots active, the window is not redocked here. It shows the ping
                // page, waits 400 ms with the menu locked, then hides.
                if (Online_Slot_Count == 4) {
                    // NOTE: Position 4 for opening transition bug
                    GridMain.Children.Clear();
                    GridMain.Children.Add(UC_Ping);
                    DisableMenu = true;
                    ListViewMenu.SelectedIndex = 0;
                    await Task.Delay(400);
                    DisableMenu = false;
                    WindowState = WindowState.Minimized;
                    Hide();
                } else {
                    // The old width lets Change_pos_OnWidthChange notice when the ping page
                    // changes the width and redock the window. Set_Pos_Completed is cleared first
                    // so the poll below waits for that redock.
                    double old_width = Width;
                    GridMain.Children.Clear();
                    GridMain.Children.Add(UC_Ping);
                    DisableMenu = true;
                    ListViewMenu.SelectedIndex = 0;
                    Set_Pos_Completed = false;
                    Change_pos_OnWidthChange(old_width);
                    DisableMenu = false;

                    // Polls on a thread-pool thread through up to 1500 delays of at least 1 ms
                    // each. Once the flag is set, the hide is posted back to the dispatcher
                    // because window members must be used on the UI thread, and it waits a further
                    // 200 ms there first.
                    await Task.Run(async () => {

                        for (int i = 0; i < 1500; i++) {
                            await Task.Delay(1);
                            if (Set_Pos_Completed == true) {
                                this.Dispatcher.BeginInvoke(new System.Action(async () => {
                                    await Task.Delay(200);
                                    WindowState = WindowState.Minimized;
                                    this.Hide();
                                }));
                                break;
                            }
                        }
                    });
                }
            }
        }

        private async void Button_SelectPosition_Click(object sender, RoutedEventArgs e) {
            string Tag = (sender as Button).Tag.ToString();
            // On Windows 7 the window moves in place. On other versions it is hidden for 100 ms
            // while it moves, then shown again. Either way the chosen Tag is saved as
            // Window_Position.
            if (winVer == 7) {
                Set_Position(Tag);
                Properties.Settings.Default.Window_Position = Tag;
                Properties.Settings.Default.Save();
            } else {
                Visibility = Visibility.Hidden;
                await Task.Delay(100);
                Set_Position(Tag);
                Visibility = Visibility.Visible;
                Properties.Settings.Default.Window_Position = Tag;
                Properties.Settings.Default.Save();
            }
        }

        /// <summary>
        /// Online_Slot_Count is a count of active panels from 0 to 4, not a panel index.
        /// </summary>
        public void Check_Online_Slots() {
            // 0 - Nothing, 1 - Panel1, 2 - Panel2, 3 - Panel3, 4 - Panel4
            Online_Slot_Count = 0;
            if (Properties.Settings.Default.Panel_1_Active == true) { Online_Slot_Count++; }
            if (Properties.Settings.Default.Panel_2_Active == true) { Online_Slot_Count++; }
            if (Properties.Settings.Default.Panel_3_Active == true) { Online_Slot_Count++; }
            if (Properties.Settings.Default.Panel_4_Active == true) { Online_Slot_Count++; }
        }

        /// <summary>
        /// Tag is one of the position buttons' Tag values; an unknown Tag changes nothing. Docked
        /// cases measure from 0,0 with the WorkArea size. Example: with a WorkArea of 1920 by 1040
        /// and Width 400, Pos_Center gives Height 520, Left 760 and Top 260.
        /// </summary>
        private void Set_Position(string Tag) {
            
            switch (Tag) {
                case "Pos_LeftEdge":
                    Top = 0;
                    Left = 0;
                    this.Height = SystemParameters.WorkArea.Height;
                    Set_Pos_Completed = true;
                    break;
                case "Pos_RightEdge":
                    Top = 0;
                    // Right-aligned and centred positions depend on the current Width. They must
                    // be recalculated whenever the content width changes, which is the job of
                    // Change_pos_OnWidthChange.
                    Left = SystemParameters.WorkArea.Width - this.Width;
                    this.Height = SystemParameters.WorkArea.Height;
                    break;
                case "Pos_TopLeft":
                    this.Height = 520;
                    Left = 0;
                    Top = 0;
                    Set_Pos_Completed = true;
                    break;
                case "Pos_TopRight":
                    this.Height = 520;
                    // The right-aligned and centred cases do not set Set_Pos_Completed themselves.
                    // Window_LocationChanged sets it when the new Left or Top moves the window.
                    Left = SystemParameters.WorkArea.Width - this.Width;
                    Top = 0;
                    break;
                case "Pos_BottomLeft":
                    this.Height = 520;
                    Left = 0;
                    // Example: WorkArea height 1040 with Height 520 gives Top 520.
                    Top = SystemParameters.WorkArea.Height - this.Height;
                    Set_Pos_Completed = true;
                    break;
                case "Pos_BottomRight":
                    this.Height = 520;
                    Left = SystemParameters.WorkArea.Width - this.Width;
                    Top = SystemParameters.WorkArea.Height - this.Height;
                    break;
                case "Pos_Center":
                    this.Height = 520;
                    Left = (SystemParameters.WorkArea.Width - this.Width) / 2;
                    Top = (SystemParameters.WorkArea.Height - this.Height) / 2;
                    break;
                case "Pos_Free":
                    Set_Pos_Completed = true;
                    // Pos_Free keeps the current Left and Top and runs the clamp and save in
                    // Window_LocationChanged directly. That handler does not read its event args,
                    // so passing null is fine.
                    Window_LocationChanged(this, null);
                    break;
            }
        }

        /// <summary>
        /// Waits for the new page to change the window width, checking up to 1000 times with a 1 ms
        /// delay between checks, then redocks once with the saved position. If the width never
        /// differs from w, nothing happens. Example: width 400 before a page of width 600, with
        /// Pos_TopRight on a 1920-wide work area, moves Left from 1520 to 1320.
        /// </summary>
        public async void Change_pos_OnWidthChange(double w) {
            // Right align TopRight, BottomRight, RightEdge
            for (int i = 0; i < 1000; i++) {
                if (w != this.Width) {
                    Set_Position(Properties.Settings.Default.Window_Position);
                    break;
                }
                await Task.Delay(1);

            }
        }

        private void Window_SizeChanged(object sender, SizeChangedEventArgs e) {
            Console.WriteLine("Window_SizeChanged");
            // Every size change is saved, including those from Set_Position and resize drags.
            // Init_location reads this height back for Pos_Free.
            Properties.Settings.Default.Window_Height = Height;
            Properties.Settings.Default.Save();
        }

        private void Window_LocationChanged(object sender, EventArgs e) {
            Console.WriteLine("Window_LocationChanged");
            // The work area size serves as the right and bottom bounds. Example: a height-520
            // window with Top 600 in a 1040-high work area is moved up to Top 520.
            double top = SystemParameters.WorkArea.Height;
            double left = SystemParameters.WorkArea.Width;
            if (Left < 0) Left = 0;
            if (Top < 0) Top = 0;
            if (Top + this.Height > top) Top = top - this.Height;
            if (Left + this.Width > left) Left = left - this.Width;

            // Before ContentRendered the window is only clamped. After it, Left and Top are always
            // saved, and only a drag (Drag_Timer enabled) marks the position as Pos_Free.
            if (Startup_Completed == true) {
                Properties.Settings.Default.Window_Left = Left;
                Properties.Settings.Default.Window_Top = Top;
                if (Drag_Timer.IsEnabled) {
                    Properties.Settings.Default.Window_Position = "Pos_Free";
                }
                Properties.Settings.Default.Save();
            }
            // Set on every call, which ends the wait in Btn_Minimize after right-aligned and
            // centred moves.
            Set_Pos_Completed = true;
        }

        System.Windows.Forms.NotifyIcon notifyIcon = new System.Windows.Forms.NotifyIcon();
        System.Windows.Forms.ContextMenu notifyIcon_ContextMenu = new System.Windows.Forms.ContextMenu();
        private void Window_StateChanged(object sender, EventArgs e) {
            Console.WriteLine("Window_StateChanged");
            if (WindowState == WindowState.Maximized) {
                // Restore window to normality
                WindowState = WindowState.Normal;

                // since snapping is only available in Windows Vista and up, show a message that the user can snap the window.
                SnackbarMessageQueue SnackbarMQ = new SnackbarMessageQueue(TimeSpan.FromSeconds(3));
                Snackbar.MessageQueue = SnackbarMQ;
                SnackbarMQ.Enqueue("You can Snap window to sides...");
            }
        }
        #endregion

        #region TOP-menu function

        private void Btn_Drawer_Checked(object sender, RoutedEventArgs e) {
            Storyboard sb = this.FindResource("OpenMenu") as Storyboard;
            if (sb != null) {
                BeginStoryboard(sb);
            }
        }

        private void Btn_Drawer_Unchecked(object sender, RoutedEventArgs e) {
            Storyboard sb = this.FindResource("CloseMenu") as Storyboard;
            if (sb != null) {
                BeginStoryboard(sb);
            }
        }

        private async void ListViewMenu_SelectionChanged(object sender, SelectionChangedEventArgs e) {
            // The drawer closes on every selection, even while DisableMenu keeps the current page.
            btn_Drawer.IsChecked = false;
            if (DisableMenu == false) {
                double old_width = Width;
                // SelectedItem must be a ListViewItem. Its Name picks the page, and a name not
                // listed keeps the current page but still runs the width check.
                switch (((ListViewItem)((ListView)sender).SelectedItem).Name) {
                    case "ItemPing":
                        GridMain.Children.Clear();
                        GridMain.Children.Add(UC_Ping);
                        break;
                    case "ItemSettings":
                        GridMain.Children.Clear();
                        GridMain.Children.Add(UC_Settings);
                        break;
                    case "ItemIPConfig":
                        GridMain.Children.Clear();
                        GridMain.Children.Add(UC_IPConfig);
                        break;
                    case "ItemOpen_About":
                        GridMain.Children.Clear();
                        GridMain.Children.Add(UC_About);
                        break;
                    case "ItemOpen_NetworkWatcher":
                        GridMain.Children.Clear();
                        GridMain.Children.Add(UC_NetworkScanner);
                        break;
                }
                Change_pos_OnWidthChange(old_width);
                await Task.Delay(100);
                System.Windows.Input.Keyboard.ClearFocus();
            }
        }
        #endregion
        private void Btn_StartStop_Checked(object sender, RoutedEventArgs e) {
            btn_Start_txt.Content = "STOP";
            StartPing = true;

            // The trim timer runs only while pinging is on. Each slot's StartPing is called
            // through Broadcast_All with the new state.
            PingBox_Trimmer_Timer.Start();
            Broadcast_All("StartPing", new object[] { true });
        }

        private void Btn_StartStop_Unchecked(object sender, RoutedEventArgs e) {
            btn_Start_txt.Content = "START";
            StartPing = false;

            PingBox_Trimmer_Timer.Stop();
            Broadcast_All("StartPing", new object[] { false });
        }

        public void SendNotification(string Title, bool Connected) {
            // Title becomes the balloon body, and Connected picks the heading. The balloon is
            // asked to show for 4000 ms.
            if (Connected == true) {
                notifyIcon.BalloonTipTitle = "Connected";
                notifyIcon.BalloonTipText = Title;
                // The handler is removed before it is added, so one balloon click runs
                // ShowTelleRen once.
                notifyIcon.BalloonTipClicked -= new EventHandler(NotifyIcon_OPEN_Pings);
                notifyIcon.BalloonTipClicked += new EventHandler(NotifyIcon_OPEN_Pings);
                notifyIcon.ShowBalloonTip(4000);
            } else {
                notifyIcon.BalloonTipTitle = "Connection Lost";
                notifyIcon.BalloonTipText = Title;
                notifyIcon.BalloonTipClicked -= new EventHandler(NotifyIcon_OPEN_Pings);
                notifyIcon.BalloonTipClicked += new EventHandler(NotifyIcon_OPEN_Pings);
                notifyIcon.ShowBalloonTip(4000);
            }
        }

        private void NotifyIcon_OPEN_Pings(object sender, EventArgs e) {
            ShowTelleRen();
        }

        private void NotifyIcon_OPEN_NetworkScanner(object sender, EventArgs e) {
            ShowTelleRen();
            ListViewMenu.SelectedIndex = 1;
        }

        private void NotifyIcon_SETTINGS(object sender, EventArgs e) {
            ShowTelleRen();
            ListViewMenu.SelectedIndex = 3;
        }

        private void NotifyIcon_CheckForUpdate(object sender, EventArgs e) {
            ShowTelleRen();
            ListViewMenu.SelectedIndex = 4;
            // Selects the About item by index, then starts its update check through the page's
            // public Start_UpdateCheck method.
            UC_About.GetType().GetMethod("Start_UpdateCheck").Invoke(UC_About, null);
        }
        private void NotifyIcon_Exit(object sender, EventArgs e) {
            ShowTelleRen();
            // The window is shown first so the exit confirmation dialog can be seen.
            // Btn_Exit_Click does not read its event args, so passing null is fine.
            Btn_Exit_Click(this, null);
        }

        public void Broadcast_All(string MethodName, object[] arguments) {
            // When toggle the switch, sends message to all slots
            MethodInfo Slot1 = Panel_1.GetType().GetMethod(MethodName);
            MethodInfo Slot2 = Panel_2.GetType().GetMethod(MethodName);
            MethodInfo Slot3 = Panel_3.GetType().GetMethod(MethodName);
            MethodInfo Slot4 = Panel_4.GetType().GetMethod(MethodName);
            Slot1.Invoke(Panel_1, arguments);
            Slot2.Invoke(Panel_2, arguments);
            Slot3.Invoke(Panel_3, arguments);
            Slot4.Invoke(Panel_4, arguments);
        }

        public void SnackBar_Update(string Message, double second) {
            // Each call builds a new queue with the given duration and replaces the Snackbar's
            // previous one. The Download Now action runs Download_Update.
            SnackbarMessageQueue SnackbarMQ = new SnackbarMessageQueue(TimeSpan.FromSeconds(second));
            Snackbar.MessageQueue = SnackbarMQ;
            SnackbarMQ.Enqueue(Message, "Download Now", delegate () {
                Download_Update();
            });

            // The tray balloon appears only when the UpdateNotify setting is on, and clicking it
            // restores the window.
            if (Properties.Settings.Default.UpdateNotify) {
                notifyIcon.BalloonTipTitle = "TelleRen Update";
                notifyIcon.BalloonTipText = Message;
                notifyIcon.BalloonTipClicked -= new EventHandler(NotifyIcon_OPEN_Pings);
                notifyIcon.BalloonTipClicked += new EventHandler(NotifyIcon_OPEN_Pings);
                notifyIcon.ShowBalloonTip(4000);
            }
        }

        public void Show_SnackBar(string Message, double second) {
            SnackbarMessageQueue SnackbarMQ = new SnackbarMessageQueue(TimeSpan.FromSeconds(second));
            Snackbar.MessageQueue = SnackbarMQ;
            // Same as Snackbar_Show except that the duration may be a fraction of a second.
            SnackbarMQ.Enqueue(Message);
        }

        public void Request_RefreshSettings() {
            if (Startup_Completed == true) {
                // Each slot gets Apply_Settings_to_Slot with the current StartPing, so applying
                // settings does not start or stop pinging.
                Broadcast_All("Apply_Settings_to_Slot", new object[] { StartPing });
            }
        }

        public void Snackbar_Show(string message, int Time) {
            SnackbarMessageQueue SnackbarMQ = new SnackbarMessageQueue(TimeSpan.FromSeconds(Time));
            Snackbar.MessageQueue = SnackbarMQ;
            SnackbarMQ.Enqueue(message);
        }
        public void Request_AddressPicker(int Slot_ID) {
            // Router is calling this method to call this method and command slot to add new ip/dsns
            double old_width = Width;
            object[] arg = new object[] { Slot_ID };
            // The address book's Start_RefreshPing receives the slot ID before the page is shown.
            // The choice comes back through AddressPicker_Result.
            UC_IPPicker.GetType().GetMethod("Start_RefreshPing").Invoke(UC_IPPicker, arg);
            GridMain.Children.Clear();
            GridMain.Children.Add(UC_IPPicker);
            Change_pos_OnWidthChange(old_width);
        }

        public void AddressPicker_Result(int Slot_ID, bool Successful, string ip, string desc) {
            double old_width = Width;
            // On success with an ID from 1 to 4, the IP and description are stored for that slot,
            // settings are saved, and ChangeIP(StartPing, ip, desc) runs on that panel. Other IDs
            // store nothing but still save. In both branches the ping page returns and the width
            // check runs.
            if (Successful) {
                object[] arg = new object[] { StartPing, ip, desc };
                switch (Slot_ID) {
                    case 1:
                        Properties.Settings.Default.Panel_1_IP = ip;
                        Properties.Settings.Default.Panel_1_DESCRIPTION = desc;
                        Panel_1.GetType().GetMethod("ChangeIP").Invoke(Panel_1, arg);
                        break;
                    case 2:
                        Properties.Settings.Default.Panel_2_IP = ip;
                        Properties.Settings.Default.Panel_2_DESCRIPTION = desc;
                        Panel_2.GetType().GetMethod("ChangeIP").Invoke(Panel_2, arg);
                        break;
                    case 3:
                        Properties.Settings.Default.Panel_3_IP = ip;
                        Properties.Settings.Default.Panel_3_DESCRIPTION = desc;
                        Panel_3.GetType().GetMethod("ChangeIP").Invoke(Panel_3, arg);
                        break;
                    case 4:
                        Properties.Settings.Default.Panel_4_IP = ip;
                        Properties.Settings.Default.Panel_4_DESCRIPTION = desc;
                        Panel_4.GetType().GetMethod("ChangeIP").Invoke(Panel_4, arg);
                        break;
                }
                Properties.Settings.Default.Save();
                GridMain.Children.Clear();
                GridMain.Children.Add(UC_Ping);
            } else {
                GridMain.Children.Clear();
                GridMain.Children.Add(UC_Ping);
            }
            Change_pos_OnWidthChange(old_width);
        }


        // Clean PingBox
        private void Trim_Timer_Tick(object sender, EventArgs e) {
            // Passing null invokes each slot's parameterless Clean_PingBox.
            Broadcast_All("Clean_PingBox", null);
        }

        // Update

        public void Download_Update() {
            GridMain.Children.Clear();
            GridMain.Children.Add(UC_About);
            // Shows the About page and starts the download through its public Update_StartDownload
            // method.
            UC_About.GetType().GetMethod("Update_StartDownload").Invoke(UC_About, null);
        }
        public void StartStop_BTN(bool Start) {
            if (Start) {
                btn_StartStop.IsChecked = true;
            } else {
                // Setting IsChecked to its current value raises no event. Going false, true, false
                // makes Btn_StartStop_Unchecked run and broadcast StartPing(false) even when the
                // button was already off; the true in between briefly runs the Checked handler
                // too.
                btn_StartStop.IsChecked = false;
                btn_StartStop.IsChecked = true;
                btn_StartStop.IsChecked = false;
            }
        }
    }
}
