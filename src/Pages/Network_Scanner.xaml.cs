/*
 * Pings every address from .1 to .255 in the last octet of a chosen local interface's address,
 * five sweeps in a row. Each address that answers is resolved to a host name, a MAC from the arp
 * table and a vendor name from an embedded JSON list, then added as a row to List_Network_Watcher.
 * A background worker detects interfaces and loads the vendor list at construction, then fills the
 * network popup and sets btn_SearchStart checked, which SearchBTN_Checked uses to begin a scan.
 * Ping callbacks run on pool threads and share ONLINE_Users, Pending_Job and Scan_Round under a
 * lock on ONLINE_Users, while rows are added through the dispatcher. A 500 ms timer ends the scan
 * once every sweep is sent and no lookups are pending.
 */
using MaterialDesignThemes.Wpf;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelleRen.Pages
{
    /// <summary>
    /// Interaction logic for Network_Scanner.xaml
    /// </summary>
    public partial class Network_Scanner : UserControl
    {
        /// <summary>
        /// Set true by Detect_Network when an interface exists, or by a valid popup choice;
        /// SearchBTN_Checked refuses to scan while it is false.
        /// </summary>
        bool WeHave_Network = false;
        /// <summary>
        /// True only between start and stop; the sweep loop, ping callbacks and GetUserInfo read it
        /// to drop work once a scan is stopped.
        /// </summary>
        bool Process_isRunning = false;
        bool ShowScanResult = false;
        /// <summary>
        /// Must be true, together with Pending_Job at zero, before timerTick ends the scan.
        /// </summary>
        bool AllPacketsSent = false;

        /// <summary>
        /// Addresses that already answered in this scan, so each device is looked up once even
        /// though it is pinged five times; also the lock object for the shared counters.
        /// </summary>
        List<string> ONLINE_Users = new List<string>();
        string Target_IP = "";
        string myMac = "";      

        int Devices_Count = 0;

        /// <summary>
        /// Number of GetUserInfo calls begun but not finished in the current Scan_Round.
        /// </summary>
        int Pending_Job = 0;
        // Raised when a scan starts or stops, so lookups begun before it no longer count.
        int Scan_Round = 0;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        private List<InterfaceData> gwList = null;
        /// <summary>
        /// Stays null until Worker_DoWork finishes loading the embedded vendor list.
        /// </summary>
        private List<JsonObject> MacDatabase = null;
        MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;

        DispatcherTimer timer = new DispatcherTimer();

        public Network_Scanner()
        {
            // Worker
            worker.DoWork += Worker_DoWork;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += Worker_RunWorkerCompleted;

            // DispatcherTimer setup
            InitializeComponent();
            // Started by SearchBTN_Checked and stopped by SearchBTN_Unchecked or by timerTick
            // itself.
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timerTick;
            // Started only after both worker handlers are attached, so completion always reaches
            // Worker_RunWorkerCompleted.
            worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            // Runs on the worker thread; gwList is first read by Detect_Network on the UI thread,
            // after the worker completes.
            gwList = AddressBook.Auto_Detect_IP();

            var resourceName = "TelleRen.Resources.MAC_DATABASE.json";
            var textStreamReader = new StreamReader(Assembly.GetExecutingAssembly().GetManifestResourceStream(resourceName));
            string manufacturerList = textStreamReader.ReadToEnd();
            // Each entry needs the Mac and Info members that Get_Device_NetworkManufacturer
            // compares and returns.
            MacDatabase = JsonConvert.DeserializeObject<List<JsonObject>>(manufacturerList);
        }

        private void Worker_RunWorkerCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            Detect_Network();
            // Checking the button starts the first scan through SearchBTN_Checked, now that
            // Target_IP has been filled in.
            btn_SearchStart.IsChecked = true;
        }


        private async void SearchBTN_Checked(object sender, RoutedEventArgs e)
        {
            if (WeHave_Network == false)
            {
                mw.Snackbar_Show("No connections are available.", 2);
            }
            else
            {
                btn_SearchStart_txt.Content = "STOP";
                btn_SearchStart_icon.Kind = PackIconKind.Stop;

                // ONLINE_Users also guards Pending_Job and Scan_Round, as replies and lookups
                // change them on pool threads.
                lock (ONLINE_Users)
                {
                    ONLINE_Users.Clear();
                    Scan_Round++;
                    // Raising Scan_Round stops lookups from the previous scan from decrementing
                    // the reset counter, which would otherwise drop below zero.
                    Pending_Job = 0;
                }
                Devices_Count = 0;
                // Cleared so the timer cannot end the new scan before all five sweeps have gone
                // out.
                AllPacketsSent = false;
                List_Network_Watcher.Items.Clear();
                Process_isRunning = true;

                //Show ProgressBar
                Scan_ProgressBar.Visibility = Visibility.Visible;
                Label_Devices.Content = 0 + " Device(s)";
                Progress_Percent.Content = "";

                timer.Start();
                // Runs on the UI context; its awaits hand control back to the UI between sends.
                await Start_BurstShot();               
            }
        }



        private void SearchBTN_Unchecked(object sender, RoutedEventArgs e)
        {
            btn_SearchStart_txt.Content = "Refresh";
            btn_SearchStart_icon.Kind = PackIconKind.ReloadAlert;

            timer.Stop();
            lock (ONLINE_Users)
            {
                Scan_Round++;
                // Resetting here lets a later scan start from zero, while the raised round keeps
                // lookups still running from decrementing it.
                Pending_Job = 0;
            }
            Process_isRunning = false;
            ShowScanResult = true;
            AllPacketsSent = true;


            //Hide ProgressBar
            Scan_ProgressBar.Visibility = Visibility.Hidden;
            Progress_Percent.Content = "";
        }

        private void List_Network_Watcher_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Setting -1 keeps rows unselectable; the second SelectionChanged this raises sets -1
            // again without change, so it does not loop.
            List_Network_Watcher.SelectedIndex = -1;
        }

        private void Detect_Network()
        {
            Popup_ipRange_list.Children.Clear();
            // Its empty tag is never parsed, as PopupBoxItem_Click matches this entry by its text.
            Add_ipRange_PopupBoxItem("Refresh Network List", "");

            if (gwList.Count != 0)
            {
                for (var x = 0; x < gwList.Count; x++)
                {
                    if (x == 0)
                    {
                        // The first interface becomes the default target, and its MAC is later
                        // shown for the local machine.
                        Add_ipRange_PopupBoxItem(gwList[x].InterfaceName, gwList[x].InterfaceIP);
                        Target_IP = gwList[x].InterfaceIP;
                        label_Selectednetwork.Content = gwList[x].InterfaceName;
                        myMac = gwList[x].InterfaceMAC;
                    }
                    else
                    {
                        Add_ipRange_PopupBoxItem(gwList[x].InterfaceName, gwList[x].InterfaceIP);
                    }

                    WeHave_Network = true;
                }
            }
            else
            {
                WeHave_Network = false;
                mw.Snackbar_Show("No connections are available.", 3);

                label_Selectednetwork.Content = "Not Connected";
            }
        }

        private void Add_ipRange_PopupBoxItem(string Name, string IP)
        {
            var btn = new System.Windows.Controls.Button();
            btn.Content = Name;
            btn.Tag = IP;
            btn.Click += PopupBoxItem_Click;
            btn.Foreground = (Brush)FindResource("foregroundColor");
            btn.FontSize = 12;
            btn.FontWeight = FontWeights.Bold;

            Popup_ipRange_list.Children.Add(btn);
        }

        private async void PopupBoxItem_Click(object sender, RoutedEventArgs e)
        {
            var btn = (Button)sender;
            var btnText = btn.Content.ToString();
            var ipText = btn.Tag.ToString();

            // Changing the target is refused during a scan, as Start_BurstShot takes its prefix
            // from Target_IP only once, at the start.
            if (Process_isRunning == false)
            {
                if (btnText == "Refresh Network List")
                {
                    gwList = AddressBook.Auto_Detect_IP();
                    Detect_Network();
                    await Task.Delay(100);
                    Popup_ipRange.IsPopupOpen = true;
                }
                else
                {
                    var countDot = ipText.Split(new[] { "." }, StringSplitOptions.RemoveEmptyEntries).Length;

                    if (countDot == 4 && ipText != "0.0.0.0")
                    {
                        IPAddress CheckIP;
                        bool IsCorrectIP = IPAddress.TryParse(ipText, out CheckIP);

                        if (!IsCorrectIP)
                        {
                            mw.Snackbar_Show("Error - Invalid IP", 3);
                            return;
                        }
                        else
                        {
                            WeHave_Network = true;
                            Target_IP = ipText;
                            label_Selectednetwork.Content = btnText;
                        }
                    }
                    else
                    {
                        mw.Snackbar_Show("Error - Invalid IP", 3);
                        return;
                    }
                }
            }
            else
            {
                mw.Snackbar_Show("Scan is running...", 2);
            }
        }

        // SEND PINGS
        private async Task Start_BurstShot()
        {
            int percent = 0;
            string IP_Prefix = Target_IP.Substring(0, Target_IP.LastIndexOf(".")) + ".";

            for (var y = 0; y < 5; y++)
            {
                // Show Percent
                Progress_Percent.Content = percent + "%";
                // The label shows 0, 24, 48, 72 and 96 before each sweep; timerTick writes 100 at
                // the end.
                percent = percent + 24;

                await Task.Delay(1000);

                for (var x = 1; x < 256; x++)
                {
                    var address = IP_Prefix + x;

                    // sendPing only queues SendAsync and returns, so each await is short; replies
                    // arrive later through PingCompleted.
                    await Task.Run(() =>
                    {
                        sendPing(address);
                    });

                    // Checked after every address, so a stop takes effect before the next send.
                    if (Process_isRunning == false)
                        return;
                }

                if (Process_isRunning == false)
                    return;
            }

            AllPacketsSent = true;
        }

        private void sendPing(string address)
        {
            // A new Ping for each address, disposed in its own completion callback.
            var pingSender = new Ping();

            pingSender.PingCompleted += (obj, sender) =>
            {
                pingSender.Dispose();
                // Replies that arrive after the scan stops are dropped before any lookup starts.
                if (Process_isRunning == true)
                {
                    if (sender.Reply is PingReply reply && reply.Status == IPStatus.Success)
                    {

                        // Contains and Add form one check-then-act step on a shared list, and replies
                        // complete on pool threads at once, so both run under one lock.
                        lock (ONLINE_Users)
                        {
                            if (ONLINE_Users.Contains(address))
                                return;
                            ONLINE_Users.Add(address);
                        }
                        // The DNS and arp lookups run inside the ping callback, on the pool thread
                        // that the reply completed on.
                        GetUserInfo(address);
                    }
                }
            };

            // Replies may take up to 4000 ms, so lookups can still be running after the last
            // sweep; Pending_Job covers that gap.
            pingSender.SendAsync(address, 4000);
        }

        private async void timerTick(object sender, System.EventArgs e)
        {
            // Both conditions are needed: AllPacketsSent alone would end the scan while replies
            // are still being looked up.
            if (Pending_Job == 0 && AllPacketsSent == true)
            {
                timer.Stop();

                // On the first scan this is still false, so no snackbar appears; the uncheck below
                // runs SearchBTN_Unchecked, which sets it true for later scans.
                if (ShowScanResult == true)
                {
                    mw.Snackbar_Show("Scan Completed , " + Devices_Count + " Devices Found.", 3);
                    ShowScanResult = true;
                }

                // Raises SearchBTN_Unchecked, which also raises Scan_Round and clears the percent
                // label before 100% is written below.
                btn_SearchStart.IsChecked = false;

                //Hide ProgressBar
                Scan_ProgressBar.Visibility = Visibility.Hidden;
                Popup_ipRange.IsEnabled = true;

                Progress_Percent.Content = 100 + "%";

                await Task.Delay(2000);

                Progress_Percent.Content = "";
            }
        }

        // CHECK DEVICE INFORMATION
        private void GetUserInfo(string IPAddress)
        {
            int round;
            lock (ONLINE_Users)
            {
                round = Scan_Round;
                // The round is captured with the increment, so the decrement at the end is matched
                // to the same scan.
                Pending_Job++;
            }

            // Get Device_Name
            string Device_Name = Get_Device_Name(IPAddress);

            // Get Device_Mac            
            string Mac = Get_Device_MAC(IPAddress);
            string Device_Info = "";

            // Only when the reverse lookup returns exactly the machine name. Example: myMac
            // "A1B2C3D4E5F6" becomes "A1-B2-C3-D4-E5-F6", so myMac must hold at least 12
            // characters.
            if (Device_Name == Environment.MachineName)
            {
                Mac = String.Join("-", Enumerable.Range(0, 6).Select(i => myMac.Substring(i * 2, 2)));
                Device_Info = "Your Computer";
            }

            var Device_Network_Vendor = Get_Device_NetworkManufacturer(Mac);

            if (Process_isRunning == true)
            {
                // The list, Devices_Count and the label are changed only on the UI thread, through
                // the dispatcher.
                Dispatcher.BeginInvoke((Action)(() =>
                {
                    List_Network_Watcher.Items.Add(new NetworkWatcher_ItemTemplate()
                    {
                        nw_IP = IPAddress,
                        nw_DeviceName = Device_Name,
                        nw_MAC = Mac,
                        nw_Info = Device_Info,
                        nw_Adapter = Device_Network_Vendor
                    });

                    Devices_Count++;
                    Label_Devices.Content = Devices_Count + " Device(s)";
                    AutoSize_List();
                }));
            }

            lock (ONLINE_Users)
            {
                // Example: a lookup begun in round 3 ends after a restart into round 4, so it
                // leaves the new counter untouched.
                if (round == Scan_Round)
                    Pending_Job--;
            }
        }

        // Host name
        public string Get_Device_Name(string ipAddress)
        {
            string DeviceName = "";
            try
            {
                // Any lookup failure is swallowed and leaves an empty name.
                DeviceName = Dns.GetHostEntry(ipAddress).HostName;
            }
            catch
            {

            }

            return DeviceName;
        }

        // Mac Address
        public string Get_Device_MAC(string ip)
        {
            List<MacIpPair> MAC_ipPairs = GetAllMacAddressesAndIppairs();
            int index = MAC_ipPairs.FindIndex(x => x.IpAddress == ip);
            if (index >= 0)
            {
                // Upper case matches the form that Get_Device_NetworkManufacturer compares with
                // the vendor list.
                return MAC_ipPairs[index].MacAddress.ToUpper();
            }
            else
            {
                // Null means no arp entry; Get_Device_NetworkManufacturer then returns an empty
                // adapter name.
                return null;
            }
        }

        public List<MacIpPair> GetAllMacAddressesAndIppairs()
        {
            List<MacIpPair> mip = new List<MacIpPair>();

            var pProcess = new Process
            {
                StartInfo =
                {
                    FileName = "arp",
                    Arguments = "-a ",
                    UseShellExecute = false,
                    RedirectStandardOutput = true,
                    CreateNoWindow = true
                }
            };
            pProcess.Start();
            var cmdOutput = pProcess.StandardOutput.ReadToEnd();
            pProcess.WaitForExit();
            pProcess.Dispose();
            var pattern = "(?<ip>([0-9]{1,3}\\.?){4})\\s*(?<mac>([a-f0-9]{2}-?){6})";

            foreach (Match m in Regex.Matches(cmdOutput, pattern, RegexOptions.IgnoreCase))
            {
                mip.Add(new MacIpPair()
                {
                    MacAddress = m.Groups["mac"].Value,
                    IpAddress = m.Groups["ip"].Value
                });
            }

            return mip;
        }

        private string Get_Device_NetworkManufacturer(string mac)
        {
            string result = "";

            if (mac != "" && mac != null)
            {
                // Keeps the first six hex digits: "AA-BB-CC-DD-EE-FF" becomes "AABBCC".
                mac = mac.Trim().Replace("-", string.Empty).Substring(0, 6);

                if (MacDatabase.Count != 0 && MacDatabase != null)
                {
                    // The loop does not stop at a match, so when prefixes repeat, the last
                    // matching entry's Info is returned.
                    foreach (var j in MacDatabase)
                    {
                        if (j.Mac == mac)
                        {
                            result = j.Info;
                        }
                    }
                }
            }

            return result;
        }

        private void AutoSize_List()
        {
            foreach (var column in (List_Network_Watcher.View as GridView).Columns)
            {
                column.Width = column.ActualWidth;
                // Setting NaN directly would be no change when the width is already NaN; going
                // through ActualWidth forces GridView to fit each column to the new rows again.
                column.Width = double.NaN;
            }
        }

        /// <summary>
        /// One parsed arp entry, holding the MAC and IP text exactly as the regex captured them.
        /// </summary>
        public struct MacIpPair
        {
            public string MacAddress;
            public string IpAddress;
        }
    }
}
