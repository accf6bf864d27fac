/*
 * Shows an address picker that pings every entry in its lists: saved user entries, public DNS
 * servers, detected gateways and two sets of game servers. At construction a background worker
 * detects IPv4 gateways and fills the built-in lists off the UI thread. Its completion handler
 * copies those lists into the ListViews and starts a ping refresh. A refresh sends one
 * asynchronous ping per row and counts outstanding replies in Pending_Ping; a 500 ms timer
 * restores the refresh button once every send has been issued and the count is back to zero.
 * Picking a row or cancelling reports to the main window through AddressPicker_Result with the
 * current SlotID, and user entries persist as JSON in application settings.
 */
using TelleRen.Properties;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Net.NetworkInformation;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using Newtonsoft.Json;
using System.Threading.Tasks;
using System.Net.Sockets;
using System.Net;
using System.Management;
using System.Threading;

namespace TelleRen.Pages
{
    /// <summary>
    /// Interaction logic for AddressBook.xaml
    /// </summary>
    public partial class AddressBook : UserControl
    {
        /// <summary>
        /// Cast once at construction from the application's main window; every pick, cancel and
        /// snackbar goes through it, so the control assumes that window is a MainWindow.
        /// </summary>
        MainWindow mw = (MainWindow)Application.Current.MainWindow;
        /// <summary>
        /// Polls every 500 ms during a refresh; a DispatcherTimer ticks on the UI thread, so
        /// timerTick can change the button directly.
        /// </summary>
        private DispatcherTimer timer = new DispatcherTimer();
        /// <summary>
        /// Slot the picker is working for; Start_RefreshPing sets it, and it is passed back
        /// unchanged with every pick or cancel.
        /// </summary>
        private int SlotID;
        /// <summary>
        /// Set true only after the last ping of a refresh has been sent, and cleared by timerTick
        /// when that refresh ends.
        /// </summary>
        private bool Process_isRunning;
        /// <summary>
        /// Number of pings sent whose reply hasn't arrived; incremented after each SendAsync and
        /// decremented in its completion handler off the UI thread, hence Interlocked.
        /// </summary>
        private int Pending_Ping = 0;

        /// <summary>
        /// Built-in lists are filled on the worker thread and read only on the UI thread after the
        /// worker has completed.
        /// </summary>
        private List<AddressBook_ItemTemplate> List_DNS = new List<AddressBook_ItemTemplate>();
        private List<AddressBook_ItemTemplate> List_WOW = new List<AddressBook_ItemTemplate>();
        private List<AddressBook_ItemTemplate> List_DOTA2 = new List<AddressBook_ItemTemplate>();

        /// <summary>
        /// Gateways found by Auto_Detect_IP; assigned in worker_DoWork, so the field is null until
        /// the worker has run.
        /// </summary>
        private List<InterfaceData> gwList;
        private readonly BackgroundWorker worker = new BackgroundWorker();

        public AddressBook()
        {
            InitializeComponent();
            worker.DoWork += worker_DoWork;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += worker_WorkCompleted;
            timer.Interval = TimeSpan.FromMilliseconds(500);
            timer.Tick += timerTick;
            // Starts detection during construction; the handlers above must already be attached,
            // and because the worker is started from the UI thread its completion handler runs
            // there too.
            worker.RunWorkerAsync();
        }

        /// <summary>
        /// Runs on a thread-pool thread, so it touches no controls and only fills fields that
        /// worker_WorkCompleted reads afterwards.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            gwList = Auto_Detect_IP();
            Populate_Lists();
        }

        /// <summary>
        /// Runs on the UI thread once DoWork has ended; it moves the prepared lists into their
        /// ListViews and then launches the first ping refresh.
        /// </summary>
        private void worker_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            for (int i = 0; i < List_DNS.Count; i++)
            {
                AddressList_DNS.Items.Add(List_DNS[i]);
            }

            // Gateways keep the order Auto_Detect_IP returned: with two entries, index 0 gets the
            // auto-detect label and index 1 the gateway label. When none are found, a single fixed
            // fallback row is shown instead.
            if (gwList.Count != 0)
            {
                for (int i = 0; i < gwList.Count; i++)
                {
                    if (i == 0)
                    {
                        AddressList_Router.Items.Add(new AddressBook_ItemTemplate()
                        {
                            IP = gwList[i].InterfaceIP,
                            Description = "Router IP (Auto Detect)"
                        });
                    }
                    else
                    {
                        AddressList_Router.Items.Add(new AddressBook_ItemTemplate()
                        {
                            IP = gwList[i].InterfaceIP,
                            Description = "Avaiable Gateway"
                        });
                    }
                }
            }
            else
            {
                AddressList_Router.Items.Add(new AddressBook_ItemTemplate()
                {
                    IP = "192.168.1.1",
                    Description = "Default Gateway"
                });
            }

            for (int i = 0; i < List_DOTA2.Count; i++)
            {
                AddressList_Dota2.Items.Add(List_DOTA2[i]);
            }

            for (int i = 0; i < List_WOW.Count; i++)
            {
                AddressList_WOW.Items.Add(List_WOW[i]);
            }

            // Slot 0 is passed because this first refresh follows no pick; Start_RefreshPing
            // stores it in SlotID.
            Start_RefreshPing(0);
        }

        /// <summary>
        /// Scrolls by the raw wheel delta: one notch down gives Delta -120 and moves the offset 120
        /// units further down. Marking the event handled stops it from reaching the inner control.
        /// </summary>
        private void ListViewScrollViewer_PreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            ScrollViewer scrollviewer = (ScrollViewer)sender;
            scrollviewer.ScrollToVerticalOffset(scrollviewer.VerticalOffset - e.Delta);
            e.Handled = true;
        }

        /// <summary>
        /// Fixed entries whose IP field holds either a literal address or a host name; both are
        /// passed unchanged to Ping.SendAsync, which resolves names itself.
        /// </summary>
        private void Populate_Lists()
        {
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "8.8.8.8", Description = "Google Primary DNS" });
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "8.8.4.4", Description = "Google Secondary DNS" });
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "4.2.2.4", Description = "Level3 Secondary DNS" });
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "9.9.9.9", Description = "Quad9" });
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "1.1.1.1", Description = "Cloudflare" });
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "209.244.0.3", Description = "Primary  Level3" });
            List_DNS.Add(new AddressBook_ItemTemplate() { IP = "208.67.222.222", Description = "OpenDNS" });

            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "vie.valve.net", Description = "Dota2 - Europe East 1" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "185.25.182.1", Description = "Dota2 - Europe East 2" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "lux.valve.net", Description = "Dota2 - Europe West 1" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "146.66.158.1", Description = "Dota2 - Europe West 2" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "sto.valve.net", Description = "Dota2 - Russia 1" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "185.25.180.1", Description = "Dota2 - Russia 2" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "iad.valve.net", Description = "Dota2 - US East" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "eat.valve.net", Description = "Dota2 - US West" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "dxb.valve.net", Description = "Dota2 - Dubai" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "syd.valve.net", Description = "Dota2 - Australia" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "200.73.67.1", Description = "Dota2 - Chile" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "116.202.224.146", Description = "Dota2 - India" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "91.98.144.1", Description = "Dota2 - Peru" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "sgp-1.valve.net", Description = "Dota2 - SE Asia 1" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "sgp-2.valve.net", Description = "Dota2 - SE Asia 2" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "cpt-1.valve.net", Description = "Dota2 - South Africa 1" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "197.80.200.1", Description = "Dota2 - South Africa 2" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "197.84.209.1", Description = "Dota2 - South Africa 3" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "196.38.180.1", Description = "Dota2 - South Africa 4" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "gru.valve.net", Description = "Dota2 - South America 1" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "209.197.25.1", Description = "Dota2 - South America 2" });
            List_DOTA2.Add(new AddressBook_ItemTemplate() { IP = "209.197.29.1", Description = "Dota2 - South America 3" });


            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "wotlk.wow-mania.com", Description = "WoW Mania" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "logon.warmane.com", Description = "Warmane" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "logon.retro-wow.com", Description = "RetroWoW" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "legion.wow-freakz.com", Description = "Freakz - Legion" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "mop.wow-freakz.com", Description = "Freakz - MoP" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "heroes-wow.com", Description = "Heroes WoW - BFA" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "logon.monster-wow.com", Description = "Monster WoW - Cata" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "legion.monster-wow.com", Description = "Monster WoW - Legion" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "logon.wowcircle.com", Description = "WoW Circle" });
            List_WOW.Add(new AddressBook_ItemTemplate() { IP = "logon.dalaran-realmlist.org", Description = "Dalaran WoW" });
        }

        /// <summary>
        /// Rebuilds the user list from the JSON in settings, clearing it first. If the setting is
        /// empty or invalid, or deserializes to null, the deserializer or the foreach throws, the
        /// catch absorbs it and the list stays empty. Items appear in stored order, which
        /// btn_RemoveItem relies on.
        /// </summary>
        private void Remake_AddressList_User()
        {
            try
            {
                AddressList_User.Items.Clear();
                List<AddressBook_ItemTemplate> userList = JsonConvert.DeserializeObject<List<AddressBook_ItemTemplate>>(Settings.Default.UserAddressBook);
                foreach (AddressBook_ItemTemplate item in userList)
                {
                    AddressList_User.Items.Add(item);
                }
            }
            catch (Exception) { }

        }


        /// <summary>
        /// Replaces the whole stored user list with the given one and saves settings at once, so
        /// the change persists immediately.
        /// </summary>
        public static void SaveList(List<AddressBook_ItemTemplate> objectToWrite)
        {
            string output = JsonConvert.SerializeObject(objectToWrite);
            Settings.Default.UserAddressBook = output;
            Settings.Default.Save();
        }

        /// <summary>
        /// Reports a cancelled pick for the current slot, with no address or description.
        /// </summary>
        private void btn_IPList_Cancel(object sender, RoutedEventArgs e)
        {
            mw.AddressPicker_Result(SlotID, false, null, null);
        }

        private void btn_RemoveItem(object sender, RoutedEventArgs e)
        {
            // The clicked button's DataContext is the row item it belongs to.
            FrameworkElement fw = sender as FrameworkElement;
            object item = fw.DataContext;
            // The row's index in the ListView matches its index in the stored list only because
            // Remake_AddressList_User adds items in stored order. The stored list is then re-read,
            // shortened at that index, written back, and the view is rebuilt from it.
            int Posi = AddressList_User.Items.IndexOf(item);
            List<AddressBook_ItemTemplate> userList = JsonConvert.DeserializeObject<List<AddressBook_ItemTemplate>>(Settings.Default.UserAddressBook);
            userList.RemoveAt(Posi);
            SaveList(userList);
            Remake_AddressList_User();
        }

        /// <summary>
        /// Shared by all five lists. A pick sends the row's address and description to the main
        /// window for the current slot, then clears the selection so the same row can be picked
        /// again.
        /// </summary>
        private void AddressLists_Selected(object sender, SelectionChangedEventArgs e)
        {
            try
            {
                ListView masterList = (ListView)sender;
                AddressBook_ItemTemplate x = (AddressBook_ItemTemplate)masterList.SelectedItem;
                string IP = x.IP;
                string Des = x.Description;
                mw.AddressPicker_Result(SlotID, true, IP, Des);
                // Clearing the selection raises this handler again with SelectedItem null; x.IP
                // then throws and the catch only logs it.
                masterList.SelectedIndex = -1;
            }
            catch (Exception)
            {
                Console.WriteLine("Exception: SelectedItem Removed : now x is null");
            }
        }

        public static List<InterfaceData> Auto_Detect_IP()
        {
            List<InterfaceData> list = new List<InterfaceData>();
            // NetworkInterface.Speed is in bits per second, so 10000000 requires an adapter of at
            // least 10 Mbit/s.
            if (IsNetworkAvailable(10000000))
            {
                foreach (IPAddress ip in Dns.GetHostEntry(Dns.GetHostName()).AddressList)
                {
                    if (ip.AddressFamily == AddressFamily.InterNetwork)
                    {
                        foreach (NetworkInterface networkInterface in NetworkInterface.GetAllNetworkInterfaces())
                        {
                            foreach (UnicastIPAddressInformation ainfo in networkInterface.GetIPProperties().UnicastAddresses)
                            {
                                if (ainfo.Address.AddressFamily == AddressFamily.InterNetwork)
                                {
                                    if (ip.Equals(ainfo.Address))
                                    {
                                        foreach (GatewayIPAddressInformation a in networkInterface.GetIPProperties().GatewayAddresses)
                                        {

                                            if (a.Address.ToString() == "0.0.0.0")
                                            {
                                                list.Insert(0,new InterfaceData(
                                                           "Default IP Address",
                                                           "192.168.1.1",
                                                           ""
                                                        ));
                                            }
                                            else
                                            {
                                                list.Insert(0,new InterfaceData(
                                                           networkInterface.Description,
                                                           a.Address.ToString(),
                                                           networkInterface.GetPhysicalAddress().ToString()
                                                        ));
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            return list;
        }

        /// <summary>
        /// Returns true at the first interface that passes every filter below, and false if the
        /// system reports no network or no interface passes. For example, a single Ethernet card
        /// that is up and runs at 100 Mbit/s passes a 10000000 threshold.
        /// </summary>
        public static bool IsNetworkAvailable(long minimumSpeed)
        {
            if (!NetworkInterface.GetIsNetworkAvailable())
                return false;

            foreach (NetworkInterface nic in NetworkInterface.GetAllNetworkInterfaces())
            {
                // discard because of standard reasons
                if ((nic.OperationalStatus != OperationalStatus.Up) ||
                    (nic.NetworkInterfaceType == NetworkInterfaceType.Loopback))
                    continue;

                // this allow to filter modems, serial, etc.
                // I use 10000000 as a minimum speed for most cases
                if (nic.Speed < minimumSpeed)
                    continue;

                // discard virtual cards (virtual box, virtual pc, etc.)
                if ((nic.Description.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0) ||
                    (nic.Name.IndexOf("virtual", StringComparison.OrdinalIgnoreCase) >= 0))
                    continue;

                // discard "Microsoft Loopback Adapter", it will not show as NetworkInterfaceType.Loopback but as Ethernet Card.
                if (nic.Description.Equals("Microsoft Loopback Adapter", StringComparison.OrdinalIgnoreCase))
                    continue;

                return true;
            };

            return false;
        }


        public void Btn_RefreshPing_Click(object sender, RoutedEventArgs e)
        {
            // Re-pings every list for the slot already stored rather than a new one.
            Start_RefreshPing(SlotID);
        }

        /// <summary>
        /// Stores the slot, rebuilds the user list from settings and shows the progress text before
        /// checking whether an earlier refresh still has replies outstanding.
        /// </summary>
        public async void Start_RefreshPing(int Slot_ID)
        {
            SlotID = Slot_ID;
            Remake_AddressList_User();
            Btn_RefreshPing.Content = "Refreshing..";
            // The pending check comes after this delay, so it counts only replies still
            // outstanding once the wait is over.
            await Task.Delay(500);

            // While any reply is outstanding, a new refresh is refused and only a notice is shown.
            if (Pending_Ping != 0)
            {
                mw.Snackbar_Show("Please Wait...", 1);
                return;
            }

            List<ListView> list = new List<ListView>
            {
                AddressList_User,
                AddressList_DNS,
                AddressList_Router,
                AddressList_Dota2,
                AddressList_WOW
            };

            // The timer starts before any ping is sent. It cannot stop early, because timerTick
            // also waits for Process_isRunning, which is set only after every send has been
            // issued.
            timer.Start();

            // Pings go out in list order, one row at a time. Each Task.Run is awaited, so the
            // lambda reads i and li before the loop moves on, and SendAsync returns without
            // waiting for the reply. Replies later replace rows by the same index.
            foreach (ListView li in list)
            {
                for (int i = 0; i < li.Items.Count; i++)
                {
                    AddressBook_ItemTemplate x = (AddressBook_ItemTemplate)li.Items[i];
                    await Task.Run(() =>
                    {
                        sendPing(x.IP, x.Description, i, li);
                    });
                }
            }
            // Marks the button busy only once every send has been issued.
            MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(Btn_RefreshPing, true);
            Process_isRunning = true;

        }

        /// <summary>
        /// Pings one row with a 3000 ms timeout and writes the outcome into row pos of lv. The
        /// handler disposes the Ping and formats the reply: a successful round trip of 0 becomes
        /// "&lt;1ms", 23 becomes "23ms", and a failed status or a missing reply becomes "Timeout".
        /// </summary>
        private void sendPing(string ipAddress, string Desc, int pos, ListView lv)
        {
            Ping pingSender = new Ping();
            pingSender.PingCompleted += new PingCompletedEventHandler((object obj, PingCompletedEventArgs sender) =>
            {
                PingReply reply = sender.Reply;
                pingSender.Dispose();
                string result = "Timeout";
                if ((reply != null) && (reply.Status == IPStatus.Success))
                {
                    string output = reply.RoundtripTime.ToString();
                    if (output == "0") { result = "<1ms"; }
                    else { result = output + "ms"; }
                }
                // Rows belong to the UI thread, so the update is queued to the dispatcher instead
                // of being applied here.
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    // The row is replaced with a new item rather than having its Ping set. This is
                    // what makes the list show the result, and pos is the index the row had when
                    // the ping was sent; a row that was removed or moved since is left alone.
                    if (pos < lv.Items.Count && lv.Items[pos] is AddressBook_ItemTemplate row && row.IP == ipAddress && row.Description == Desc)
                        lv.Items[pos] = new AddressBook_ItemTemplate() { IP = ipAddress, Description = Desc, Ping = result };
                }));
                // This runs when the reply arrives, not on the UI thread, so the counter is changed
                // atomically. The timer treats zero pending as the end of the refresh.
                Interlocked.Decrement(ref Pending_Ping);
            });
            try
            {
                // Pending_Ping is incremented only when SendAsync returns without throwing, so a
                // send that throws never adds to the pending total.
                pingSender.SendAsync(ipAddress, 3000);
                Interlocked.Increment(ref Pending_Ping);
            }
            catch
            {
                // When the send throws, the Ping is disposed here and the row is marked Timeout
                // directly, without the index check that replies use.
                pingSender.Dispose();
                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    lv.Items[pos] = new AddressBook_ItemTemplate() { IP = ipAddress, Description = Desc, Ping = "Timeout" };
                }));
            }
        }

        /// <summary>
        /// Ends the refresh once every send has been issued and no reply is outstanding. It clears
        /// the flag, restores the button text and progress state, and stops the timer until the
        /// next refresh starts it.
        /// </summary>
        private void timerTick(object sender, EventArgs e)
        {
            if (Pending_Ping == 0 && Process_isRunning)
            {
                Process_isRunning = false;
                Btn_RefreshPing.Content = "Refresh Ping";
                timer.Stop();
                MaterialDesignThemes.Wpf.ButtonProgressAssist.SetIsIndeterminate(Btn_RefreshPing, false);
            }
        }

    }
}
