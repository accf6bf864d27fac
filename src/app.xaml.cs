/*
 * Runs at application start and exit to allow a single running instance, check the Windows
 * version, migrate settings and choose the first window. Startup reads a saved restart flag,
 * records a version code in winVer, and then takes a named mutex. A second instance broadcasts a
 * registered message and exits, unless it is a restart. It then upgrades settings once, removes
 * the app's Run registry value, and shows either the main window or the tray host depending on the
 * /Minimized argument. Exit releases the mutex only if this process acquired it.
 */
using System;
using System.Data;
using System.Runtime.InteropServices;
using System.Windows;
using Microsoft.Win32;

namespace TelleRen
{
    /// <summary>
    /// App.xaml 的交互逻辑
    /// </summary>
    public partial class App : Application
    {
        private static System.Threading.Mutex _mutex = null;
        private static bool _mutexOwned;
        /// <summary>
        /// Version code set at startup: 7, 8, 81 for 8.1, or 10; it stays 7 until
        /// Application_Startup runs.
        /// </summary>
        public static int winVer = 7;
        internal class NativeMethods
        {
            public const int HWND_BROADCAST = 0xffff;
            [DllImport("user32")]
            public static extern bool PostMessage(IntPtr hwnd, Int32 msg, IntPtr wparam, IntPtr lparam);
            [DllImport("user32")]
            public static extern int RegisterWindowMessage(string message);
            /// <summary>
            /// RegisterWindowMessage returns the same id in every process that registers this
            /// string, so a broadcast from a second instance carries a value the running instance
            /// can recognise.
            /// </summary>
            public static readonly int NT_SHOW = RegisterWindowMessage("NT_SHOW7");
        }
        public static bool isRestarting = false;
        private void Application_Startup(object sender, StartupEventArgs e)
        {
            // The flag is cleared and saved at once, so only the first start after a restart skips
            // the single-instance exit and the /Minimized option.
            if (TelleRen.Properties.Settings.Default.isRestarting == true)
            {
                isRestarting = true;
                TelleRen.Properties.Settings.Default.isRestarting = false;
                TelleRen.Properties.Settings.Default.Save();
            }
            OperatingSystem os = Environment.OSVersion;
            Version osv = os.Version;
            if (os.Platform == PlatformID.Win32NT)
            {
                if (osv.Major == 10)
                {
                    winVer = 10;
                }
                else if (osv.Major == 6 && osv.Minor == 2)
                {
                    winVer = 8;
                }
                else if (osv.Major == 6 && osv.Minor == 3)
                {
                    winVer = 81;
                }
                else if (osv.Major == 6 && osv.Minor == 1)
                {
                    winVer = 7;
                }
                else
                {
                    MessageBox.Show("The operating system is not supported.", "Warning");
                    Application.Current.Shutdown();
                    return;
                }
            }
            else
            {
                MessageBox.Show("The operating system is not supported.", "Warning");
                Application.Current.Shutdown();
                return;
            }
            // create the mutex and try to gain ownership of it
            _mutex = new System.Threading.Mutex(true, "TelleRen", out _mutexOwned);
            // During a restart the old process may still hold the mutex, so a restarting instance
            // carries on without owning it.
            if(! _mutexOwned && !isRestarting)
            {
                // send our Win32 message to make the currently running instance
                // jump on top of all the other windows
                NativeMethods.PostMessage(
                    (IntPtr)NativeMethods.HWND_BROADCAST,
                    NativeMethods.NT_SHOW,
                    IntPtr.Zero,
                    IntPtr.Zero);
                System.Environment.Exit(0);
                return;
            }
            // Upgrade migrates stored user settings. Clearing the flag and saving makes the
            // migration happen once, not on every start.
            if (TelleRen.Properties.Settings.Default.UpgradeRequired)
            {
                TelleRen.Properties.Settings.Default.Upgrade();
                TelleRen.Properties.Settings.Default.UpgradeRequired = false;
                TelleRen.Properties.Settings.Default.Save();
            }

            // Registry.GetValue returns null when the value is absent, so the key is opened for
            // writing only when there is something to delete.
            var runEntry = Registry.GetValue(@"HKEY_CURRENT_USER\SOFTWARE\Microsoft\Windows\CurrentVersion\Run", "TelleRen", null);
            if(runEntry != null)
            {
                RegistryKey registry = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                registry.DeleteValue("TelleRen");
                registry.Close();
            }

            bool isMinimized = false;
            for (var i = 0; i != e.Args.Length; ++i)
            {
                // After a restart /Minimized is ignored, so the main window is shown again.
                if (e.Args[i] == "/Minimized" && !isRestarting)
                    isMinimized = true;
            }
            // MainWindow is built in both branches; when minimized only TelleRenHost is shown.
            MainWindow mainWindow = new MainWindow();
            if (isMinimized)
            {
                TelleRenHost trayHost = new TelleRenHost();
                trayHost.Show();
            }
            else
            {
                mainWindow.Show();
            }
        }

        private void Application_Exit(object sender, ExitEventArgs e)
        {
            // A restarted process that found the mutex still owned never acquired it.
            if (_mutex != null && _mutexOwned)
                _mutex.ReleaseMutex();
        }
    }
}
