/*
 * Runs one of the four numbered ping panels. Two DispatcherTimers drive it: one starts a
 * BackgroundWorker that sends a single ping per tick, and the other refreshes the statistics
 * labels every five seconds. Apply_Settings_to_Slot reads this slot's settings, and StartPing or
 * ChangeIP start and stop the timers. Each result reaches worker_WorkCompleted, which updates the
 * shared counters and, when the live box is shown, writes a line through print; Calculate_Results
 * turns those counters into average, minimum, maximum, timeout percentage and a quality label.
 * Timeout_inRow counts consecutive failures and drives the lost and restored notifications to the
 * main window, and Clean_PingBox trims the live box in two steps.
 */
using MaterialDesignThemes.Wpf;
using TelleRen.Properties;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net.NetworkInformation;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace TelleRen.Pages
{
    public partial class Ping_Slot : UserControl
    {
        /// <summary>
        /// Shared brush for every failure line written to the live box.
        /// </summary>
        private readonly Brush Red = new SolidColorBrush(Colors.Red);
        /// <summary>
        /// Address pinged until Apply_Settings_to_Slot or ChangeIP replaces it. The constructor
        /// applies settings at once, so this initial value stays in use only for a slot ID outside
        /// 1 to 4.
        /// </summary>
        private string Ping_Address = "4.2.2.4";
        /// <summary>
        /// PingStart gates print, so lines are written only between a start and a stop.
        /// PingPanel_Enabled starts true and is overwritten from the slot's Active setting.
        /// </summary>
        private bool PingStart, PingPanel_Enabled = true, ConnectionLost_Notify_Enabled;
        /// <summary>
        /// Reset_Slot sets this and the first print clears it, so the first line goes in without a
        /// leading line break.
        /// </summary>
        private bool FirstLine_isEmpty = true;
        /// <summary>
        /// Timeout_inRow counts failures since the last success and drives the notifications.
        /// Ping_Rate is the ping timer interval and TimeoutThreshold is the timeout passed to
        /// Ping.Send, both in milliseconds.
        /// </summary>
        private int Timeout_inRow, Ping_Rate = 1000, TimeoutThreshold;
        /// <summary>
        /// Running statistics, all cleared by Reset_Slot. Average_ms is the integer division of
        /// SuccessPing_Sum_ms by total_SuccessPing, so replies of 10, 11 and 11 ms show 10ms (32 /
        /// 3).
        /// </summary>
        private long pingReply_ms, Average_ms, SuccessPing_Sum_ms, total_SuccessPing;
        /// <summary>
        /// total_PingSend is incremented on the worker thread for every attempt, including one
        /// still in flight. total_Timeout grows only when a failure result arrives.
        /// </summary>
        private long total_Timeout, timeout_Percent, total_PingSend, Min_ms;
        /// <summary>
        /// Ttl holds only the latest successful reply's value. Min_ms starts at 0 and is set by the
        /// first success.
        /// </summary>
        private long Max_ms, Ttl;
        /// <summary>
        /// At most one ping runs at a time, because PingTimer_TICK starts this worker only when it
        /// is idle.
        /// </summary>
        private readonly BackgroundWorker worker = new BackgroundWorker();
        /// <summary>
        /// Read once when the slot is constructed, so the application's main window must already be
        /// a MainWindow at that point.
        /// </summary>
        private readonly MainWindow mw = (MainWindow)System.Windows.Application.Current.MainWindow;
        /// <summary>
        /// Ticks every Ping_Rate milliseconds and launches a ping.
        /// </summary>
        private readonly DispatcherTimer timer_Ping;
        /// <summary>
        /// Ticks every 5000 ms to refresh the statistics labels.
        /// </summary>
        private readonly DispatcherTimer timer_Calculate;
        /// <summary>
        /// Selects which Panel_N settings this slot reads; only 1 to 4 are matched.
        /// </summary>
        private readonly int slot_ID;
        /// <summary>
        /// Offset and block count saved by Clean_PingBox when it sets a checkpoint. They are only
        /// meaningful while Cleaner_CheckPoint_Created is true.
        /// </summary>
        private int Cleaner_CheckPoint_Offset, Cleaner_CheckPoint_Line;
        /// <summary>
        /// ShowRealTime_Ping_Box mirrors the RealTimePing setting and decides whether results are
        /// printed to the live box or only counted.
        /// </summary>
        private bool Cleaner_CheckPoint_Created, ShowRealTime_Ping_Box;

        /// <summary>
        /// The timers must exist before Apply_Settings_to_Slot runs, because that call sets their
        /// intervals and may stop them. Passing false applies the settings without starting any
        /// pings.
        /// </summary>
        public Ping_Slot(int Slot_ID)
        {
            InitializeComponent();

            // When App.winVer is 7, the live box gets different top and bottom margins.
            if (App.winVer == 7)
            {
                PingResult_Box.Margin = new Thickness(0.0, 65.0, 0.0, 185.0);
            }

            slot_ID = Slot_ID;
            timer_Ping = new DispatcherTimer();
            timer_Calculate = new DispatcherTimer();
            timer_Ping.Tick += PingTimer_TICK;
            timer_Calculate.Tick += CalculateTimer_TICK;

            // The worker is wired once here, and PingTimer_TICK reuses it for every ping.
            worker.DoWork += worker_DoWork;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += worker_WorkCompleted;

            Apply_Settings_to_Slot(false);
        }

        /// <summary>
        /// Starting resets all counters and the live box first, then starts both timers only if the
        /// panel is enabled. While running, the box is made non-focusable with an arrow cursor.
        /// Stopping restores focus and the text cursor, halts both timers, requests cancellation
        /// and runs Calculate_Results once more so the labels show the final totals.
        /// </summary>
        public void StartPing(bool Start)
        {
            if (Start)
            {
                Reset_Slot();
                if (PingPanel_Enabled)
                {
                    PingResult_Box.Cursor = Cursors.Arrow;
                    PingStart = true;
                    PingResult_Box.Focusable = false;
                    timer_Ping.Start();
                    timer_Calculate.Start();
                }
            }
            else
            {
                PingStart = false;
                PingResult_Box.Focusable = true;
                PingResult_Box.Cursor = Cursors.IBeam;

                //Stop All Timers
                timer_Ping.Stop();
                timer_Calculate.Stop();
                // A ping already being sent still finishes, and its completion handler still
                // updates the counters. print skips its line because PingStart is now false.
                worker.CancelAsync();
                Calculate_Results();
            }
        }

        private void CalculateTimer_TICK(object sender, EventArgs e)
        {
            Calculate_Results();
        }

        /// <summary>
        /// A tick is skipped while the previous ping is still running. If TimeoutThreshold exceeds
        /// Ping_Rate, fewer pings go out than the rate suggests. Example: with a 1000 ms rate and a
        /// 3000 ms timeout, failing pings go out about once every three to four seconds.
        /// </summary>
        private void PingTimer_TICK(object sender, EventArgs e)
        {
            if (!worker.IsBusy)
            {
                //Start Ping
                worker.RunWorkerAsync();
            }
        }
        /// <summary>
        /// Waits 150 ms, then asks the main window to open the address picker for this slot.
        /// </summary>
        private async void btn_AddressPICKER(object sender, RoutedEventArgs e)
        {
            await Task.Delay(150);
            mw.Request_AddressPicker(slot_ID);
        }
        /// <summary>
        /// Takes the IP and description typed into the popup, appends them to the user address book
        /// if the toggle is checked, then reports the choice to the main window for this slot.
        /// </summary>
        private void btn_AddressPicker_Selected(object sender, RoutedEventArgs e)
        {
            string ip = EditText_IP.Text;
            string desc = EditText_Description.Text;
            if (Toggle_SaveUserIP.IsChecked == true)
            {
                // The user book is stored as JSON in settings, and a null deserialization result
                // starts a new list. There is no duplicate check, so saving the same pair twice
                // stores it twice.
                List<AddressBook_ItemTemplate> userList = JsonConvert.DeserializeObject<List<AddressBook_ItemTemplate>>(Settings.Default.UserAddressBook);
                if (userList == null)
                {
                    userList = new List<AddressBook_ItemTemplate>();
                }
                userList.Add(new AddressBook_ItemTemplate()
                {
                    IP = ip,
                    Description = desc
                });
                AddressBook.SaveList(userList);
            }
            mw.AddressPicker_Result(slot_ID, true, ip, desc);
        }
        /// <summary>
        /// Fills the popup editors with the slot's current address and description.
        /// </summary>
        private void Popup_PickIP_Opened(object sender, RoutedEventArgs e)
        {
            EditText_IP.Text = label_ip.Content.ToString();
            EditText_Description.Text = label_desc.Content.ToString();
        }

        /// <summary>
        /// Loads this slot's panel settings, shows or hides the live box, sets the timer intervals
        /// and starts or stops the timers. Passing true starts pinging without calling Reset_Slot,
        /// so existing counters carry on. A disabled panel is reset and stopped whatever is passed.
        /// </summary>
        public void Apply_Settings_to_Slot(bool Ping_Start)
        {
            // Each case copies the same settings for its panel number. An unmatched slot_ID leaves
            // the fields as they were.
            switch (slot_ID)
            {
                case 1:
                    PingPanel_Enabled = Settings.Default.Panel_1_Active;
                    Ping_Rate = Settings.Default.Panel_1_PingRate;
                    TimeoutThreshold = Settings.Default.Panel_1_TimeoutThreshold;
                    ConnectionLost_Notify_Enabled = Settings.Default.Panel_1_Notify;
                    Ping_Address = Settings.Default.Panel_1_IP;
                    label_desc.Content = Settings.Default.Panel_1_DESCRIPTION;
                    label_ip.Content = Settings.Default.Panel_1_IP;
                    label_PanelTitle.Content = Settings.Default.PanelName_1;
                    // This description text switches the slot to the auto-detected address, taking
                    // the first entry returned, so that list must hold at least one entry. Panels
                    // 2 to 4 repeat the same rule.
                    if (Settings.Default.Panel_1_DESCRIPTION == "Router IP (Auto Detect)")
                    {
                        List<InterfaceData> autoDetect = AddressBook.Auto_Detect_IP();
                        Ping_Address = autoDetect[0].InterfaceIP;
                        label_ip.Content = autoDetect[0].InterfaceIP;
                    }
                    break;
                case 2:
                    PingPanel_Enabled = Settings.Default.Panel_2_Active;
                    Ping_Rate = Settings.Default.Panel_2_PingRate;
                    TimeoutThreshold = Settings.Default.Panel_2_TimeoutThreshold;
                    ConnectionLost_Notify_Enabled = Settings.Default.Panel_2_Notify;
                    Ping_Address = Settings.Default.Panel_2_IP;
                    label_desc.Content = Settings.Default.Panel_2_DESCRIPTION;
                    label_ip.Content = Settings.Default.Panel_2_IP;
                    label_PanelTitle.Content = Settings.Default.PanelName_2;
                    if (Settings.Default.Panel_2_DESCRIPTION == "Router IP (Auto Detect)")
                    {
                        List<InterfaceData> autoDetect = AddressBook.Auto_Detect_IP();
                        Ping_Address = autoDetect[0].InterfaceIP;
                        label_ip.Content = autoDetect[0].InterfaceIP;
                    }
                    break;
                case 3:
                    PingPanel_Enabled = Settings.Default.Panel_3_Active;
                    Ping_Rate = Settings.Default.Panel_3_PingRate;
                    TimeoutThreshold = Settings.Default.Panel_3_TimeoutThreshold;
                    ConnectionLost_Notify_Enabled = Settings.Default.Panel_3_Notify;
                    Ping_Address = Settings.Default.Panel_3_IP;
                    label_desc.Content = Settings.Default.Panel_3_DESCRIPTION;
                    label_ip.Content = Settings.Default.Panel_3_IP;
                    label_PanelTitle.Content = Settings.Default.PanelName_3;
                    if (Settings.Default.Panel_3_DESCRIPTION == "Router IP (Auto Detect)")
                    {
                        List<InterfaceData> autoDetect = AddressBook.Auto_Detect_IP();
                        Ping_Address = autoDetect[0].InterfaceIP;
                        label_ip.Content = autoDetect[0].InterfaceIP;
                    }
                    break;
                case 4:
                    PingPanel_Enabled = Settings.Default.Panel_4_Active;
                    Ping_Rate = Settings.Default.Panel_4_PingRate;
                    TimeoutThreshold = Settings.Default.Panel_4_TimeoutThreshold;
                    ConnectionLost_Notify_Enabled = Settings.Default.Panel_4_Notify;
                    Ping_Address = Settings.Default.Panel_4_IP;
                    label_desc.Content = Settings.Default.Panel_4_DESCRIPTION;
                    label_ip.Content = Settings.Default.Panel_4_IP;
                    label_PanelTitle.Content = Settings.Default.PanelName_4;
                    if (Settings.Default.Panel_4_DESCRIPTION == "Router IP (Auto Detect)")
                    {
                        List<InterfaceData> autoDetect = AddressBook.Auto_Detect_IP();
                        Ping_Address = autoDetect[0].InterfaceIP;
                        label_ip.Content = autoDetect[0].InterfaceIP;
                    }
                    break;
            }
            ShowRealTime_Ping_Box = Settings.Default.RealTimePing;
            if (ShowRealTime_Ping_Box)
            {
                PingResult_Box.Visibility = Visibility.Visible;
                Label_Hidden_RealTime.Visibility = Visibility.Collapsed;
            }
            else
            {
                // Hiding the live box also clears its text, so turning real-time output back on
                // starts with an empty box.
                PingResult_Box.Document.Blocks.Clear();
                PingResult_Box.Visibility = Visibility.Collapsed;
                Label_Hidden_RealTime.Visibility = Visibility.Visible;
            }

            // The ping interval follows Ping_Rate, while the statistics refresh stays at five
            // seconds whatever the settings say.
            timer_Ping.Interval = TimeSpan.FromMilliseconds(Ping_Rate);
            timer_Calculate.Interval = TimeSpan.FromMilliseconds(5000.0);

            if (PingPanel_Enabled)
            {
                ping_slot.Visibility = Visibility.Visible;
                if (Ping_Start)
                {
                    PingResult_Box.Cursor = Cursors.Arrow;
                    PingStart = true;
                    PingResult_Box.Focusable = false;
                    timer_Ping.Start();
                    timer_Calculate.Start();
                }
            }
            else
            {
                ping_slot.Visibility = Visibility.Collapsed;
                Reset_Slot();
                timer_Ping.Stop();
                timer_Calculate.Stop();
            }

            // The list is built from all four settings, not from this slot alone, so every slot
            // computes the same ordered list.
            List<int> enabledSlots = new List<int>();
            if (Settings.Default.Panel_1_Active) enabledSlots.Add(1);
            if (Settings.Default.Panel_2_Active) enabledSlots.Add(2);
            if (Settings.Default.Panel_3_Active) enabledSlots.Add(3);
            if (Settings.Default.Panel_4_Active) enabledSlots.Add(4);

            if (enabledSlots != null && enabledSlots.Any())
            {
                // Only the highest-numbered enabled panel hides slot_border; every other slot
                // shows it. Hidden, unlike Collapsed, keeps the border's layout space.
                if (enabledSlots.Last() == slot_ID)
                {
                    slot_border.Visibility = Visibility.Hidden;
                }
                else
                {
                    slot_border.Visibility = Visibility.Visible;
                }
            }
        }
        /// <summary>
        /// Switches the target address and labels. With Ping_Start true, the timers are stopped,
        /// the counters reset and the timers restarted, so the statistics cover only the new
        /// address. With false, only the address and labels change; any later ping uses the new
        /// address while the old counters remain.
        /// </summary>
        public void ChangeIP(bool Ping_Start, string ip, string desc)
        {
            Ping_Address = ip;
            label_desc.Content = desc;
            label_ip.Content = ip;

            if (Ping_Start)
            {
                timer_Ping.Stop();
                timer_Calculate.Stop();
                // A ping already being sent is not interrupted, so its result is counted after the
                // reset below.
                worker.CancelAsync();
                Reset_Slot();
                timer_Ping.Start();
                timer_Calculate.Start();
            }
        }

        /// <summary>
        /// RunWorkerAsync is called from a DispatcherTimer tick, so this handler runs on the UI
        /// thread and can touch the counters and controls directly. Every non-success status adds
        /// one to both total_Timeout and Timeout_inRow; only the printed text and font size differ
        /// between them.
        /// </summary>
        private void worker_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            // A null result means Send threw in worker_DoWork. Like every other failure, it is
            // printed only while the live box is shown.
            PingReply pingReply = e.Result as PingReply;
            if (pingReply == null)
            {
                if (ShowRealTime_Ping_Box)
                {
                    print("Transmit failed. General failure.", Red, 12.0, false);
                }
                total_Timeout += 1L;
                Timeout_inRow++;
                return;
            }
            switch (pingReply.Status)
            {
                case IPStatus.Unknown:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Ping Failed (Unknown)", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.Success:
                    {
                        pingReply_ms = pingReply.RoundtripTime;
                        total_SuccessPing += 1L;
                        SuccessPing_Sum_ms += pingReply_ms;
                        // Options is null on some replies (for example IPv6), and Ttl then shows 0.
                        // Ttl keeps only the latest value.
                        Ttl = pingReply.Options?.Ttl ?? 0;
                        // Min_ms starts at 0, so the less-than test alone would never lower it,
                        // and the first success overwrites it below. Example: replies of 20 then
                        // 15 give Min_ms 20, then 15.
                        if (pingReply_ms < Min_ms)
                        {
                            Min_ms = pingReply_ms;
                        }
                        if (total_SuccessPing == 1L)
                        {
                            Min_ms = pingReply_ms;
                        }
                        if (pingReply_ms > Max_ms)
                        {
                            Max_ms = pingReply_ms;
                        }

                        // With the live box shown, print with Success true resets Timeout_inRow
                        // and may send the restored notification. Otherwise the same check is made
                        // in the else branch, so both paths handle the failure run the same way.
                        if (ShowRealTime_Ping_Box)
                        {
                            string match = "Ping Time=" + pingReply_ms + "ms" + "  TTL=" + Ttl;
                            // A round trip of 0 ms is shown as under one millisecond.
                            if (pingReply_ms == 0)
                            {
                                match = "Ping Time<1ms" + "  TTL=" + Ttl;
                            }
                            print(match, PingResult_Box.Foreground, 14.0, true);
                        }
                        else
                        {
                            // Five or more failures in a row before this success send the
                            // notification with true, and then the run count restarts.
                            if (Timeout_inRow > 4 && ConnectionLost_Notify_Enabled)
                            {
                                mw.SendNotification(label_desc.Content.ToString(), true);
                            }
                            Timeout_inRow = 0;
                        }
                        return;
                    }
                case IPStatus.DestinationNetworkUnreachable:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Destination Network Unreachable", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.DestinationHostUnreachable:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Destination Host Unreachable", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.DestinationProtocolUnreachable:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Destination Prohibited", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.DestinationPortUnreachable:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Destination Port Unreachable", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.NoResources:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("No Network", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.HardwareError:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Hardware Error", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                // Timeouts and successes print at size 14, a send that threw prints at 12, and
                // every other status prints at 11.
                case IPStatus.TimedOut:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Request Timeout", Red, 14.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.BadRoute:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Bad Route", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.TtlExpired:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Ttl Expired", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.TimeExceeded:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Time Exceeded", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.BadHeader:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Bad Header", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.BadDestination:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Could not find host" + Ping_Address, Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.TtlReassemblyTimeExceeded:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("TTL Reassembly Time Exceeded", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.UnrecognizedNextHeader:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Unrecognized Next Header", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.DestinationScopeMismatch:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Destination Scope Mismatch", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                case IPStatus.DestinationUnreachable:
                    if (ShowRealTime_Ping_Box)
                    {
                        print("Destination Unreachable", Red, 11.0, false);
                    }
                    total_Timeout += 1L;
                    Timeout_inRow++;
                    return;

                default:
                    {
                        if (ShowRealTime_Ping_Box)
                        {
                            print("Ping Failed with unknown error", Red, 11.0, false);
                        }
                        total_Timeout += 1L;
                        Timeout_inRow++;
                        return;
                    }
            }
        }
        /// <summary>
        /// Runs on a pool thread. It sends one echo to Ping_Address with TimeoutThreshold
        /// milliseconds as the timeout and hands the reply to worker_WorkCompleted through
        /// e.Result. Any exception from creating or sending the ping becomes a null result.
        /// </summary>
        private void worker_DoWork(object sender, DoWorkEventArgs e)
        {
            try
            {
                // A new Ping is created and disposed for every attempt.
                using (Ping ping = new Ping())
                {
                    PingReply pingReply = ping.Send(Ping_Address, TimeoutThreshold);
                    e.Result = pingReply;
                }
            }
            catch (Exception)
            {
                e.Result = null;
            }
            finally
            {
                // Counted whether the ping succeeded, failed or threw, so total_PingSend is the
                // denominator for the timeout percentage. It is added atomically, so a reset on
                // the UI thread is not overwritten.
                Interlocked.Increment(ref total_PingSend);
            }
        }

        /// <summary>
        /// Appends one line to the live box while pinging is running, then applies the notification
        /// rules. Failure calls come before the caller increments Timeout_inRow, so the value 4
        /// seen here means this is the fifth failure in a row, and the lost notification (false) is
        /// sent once for that run. A success call after more than four failures sends the restored
        /// notification (true) and resets the run.
        /// </summary>
        private void print(string text, Brush Color, double FontSize, bool Success)
        {
            if (PingStart)
            {
                // An empty range at ContentEnd appends the text after everything already in the
                // box.
                TextRange textRange = new TextRange(PingResult_Box.Document.ContentEnd, PingResult_Box.Document.ContentEnd);
                if (FirstLine_isEmpty)
                {
                    textRange.Text = text;
                    FirstLine_isEmpty = false;
                }
                else
                {
                    // The leading line break puts each later result on its own line, and
                    // Clean_PingBox uses the document's block count as its measure of lines.
                    textRange.Text = "\r\n" + text;
                }
                textRange.ApplyPropertyValue(TextElement.ForegroundProperty, Color);
                textRange.ApplyPropertyValue(TextElement.FontSizeProperty, FontSize);
                // Keeps the newest line in view.
                PingResult_Box.ScrollToEnd();
                if (Success)
                {
                    if (Timeout_inRow > 4 && ConnectionLost_Notify_Enabled)
                    {
                        mw.SendNotification(label_desc.Content.ToString(), true);
                    }
                    Timeout_inRow = 0;
                    return;
                }
                if (Timeout_inRow == 4 && ConnectionLost_Notify_Enabled)
                {
                    mw.SendNotification(label_desc.Content.ToString(), false);
                }
            }
        }

        /// <summary>
        /// Recomputes the labels from the running counters every five seconds and once on stop,
        /// then picks a quality label from Average_ms, timeout_Percent and Timeout_inRow. Nothing
        /// happens for a disabled panel.
        /// </summary>
        private void Calculate_Results()
        {
            if (PingPanel_Enabled)
            {
                Label_Packets.Content = total_PingSend;
                try
                {
                    // With no successes, this long division throws DivideByZeroException, and the
                    // average shows 0ms.
                    Average_ms = SuccessPing_Sum_ms / total_SuccessPing;
                    Label_Average.Content = Average_ms + "ms";
                }
                catch (DivideByZeroException)
                {
                    Average_ms = 0L;
                    Label_Average.Content = Average_ms + "ms";
                }

                Label_Minimum.Content = Min_ms + "ms";
                Label_Maximum.Content = Max_ms + "ms";
                try
                {
                    // Decimal division keeps the fraction before rounding, and Math.Round on a
                    // decimal rounds halves to even. Example: 3 timeouts out of 40 sent is 7.5,
                    // shown as 8%; 1 out of 40 is 2.5, shown as 2%. With nothing sent, the
                    // division throws and 0% is shown.
                    timeout_Percent = (long)Math.Round((decimal)total_Timeout / total_PingSend * 100);
                    Label_Timeout.Content = total_Timeout + " (" + timeout_Percent + "%)";
                }
                catch (Exception)
                {
                    timeout_Percent = 0L;
                    Label_Timeout.Content = total_Timeout + " (" + timeout_Percent + "%)";
                }

                Label_TTL.Content = Ttl;

                // The quality label keeps its previous value until at least one ping has been
                // sent.
                if (total_PingSend != 0L)
                {
                    // Any failure since the last success overrides the grading below and shows
                    // Disconnect.
                    if (Timeout_inRow == 0)
                    {
                        // Averages above 10 ms are graded first by latency band, then by loss, so
                        // the 1 to 99 band only ever sees 11 to 99 here. Where bands or
                        // percentages share a boundary, the earlier test wins: 3% in the first
                        // band is Excellent, and 150 ms falls in the 100 to 150 band.
                        if (Average_ms > 10L)
                        {
                            if (1L <= Average_ms && Average_ms <= 99L)
                            {
                                if (0L <= timeout_Percent && timeout_Percent <= 3L)
                                {
                                    Label_ConnectionQuality.Content = "Excellent";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Lime);
                                    return;
                                }
                                else if (3L <= timeout_Percent && timeout_Percent <= 5L)
                                {
                                    Label_ConnectionQuality.Content = "Good";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chartreuse);
                                    return;
                                }
                                else if (5L <= timeout_Percent && timeout_Percent <= 9L)
                                {
                                    Label_ConnectionQuality.Content = "Fair";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Gold);
                                    return;
                                }
                                else if (timeout_Percent > 9L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                            else if (100L <= Average_ms && Average_ms <= 150L)
                            {
                                if (timeout_Percent < 6L)
                                {
                                    Label_ConnectionQuality.Content = "Good";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chartreuse);
                                    return;
                                }
                                else if (6L <= timeout_Percent && timeout_Percent <= 9L)
                                {
                                    Label_ConnectionQuality.Content = "Fair";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Gold);
                                    return;
                                }
                                else if (timeout_Percent > 9L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                            else if (150L <= Average_ms && Average_ms <= 250L)
                            {
                                // Since 150 ms is taken by the band above, this covers 151 to 250
                                // ms: under 10% is Fair, otherwise Unstable.
                                if (timeout_Percent < 10L)
                                {
                                    Label_ConnectionQuality.Content = "Fair";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Gold);
                                    return;
                                }
                                else if (timeout_Percent > 9L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                            else if (Average_ms > 250L)
                            {
                                // Above 250 ms, loss under 10% is Weak and anything higher is
                                // Unstable.
                                if (timeout_Percent < 10L)
                                {
                                    Label_ConnectionQuality.Content = "Weak";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                                else if (timeout_Percent > 9L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                        }
                        else
                        {
                            // Averages of 0 to 10 ms use tighter loss limits. Average_ms is 0 when
                            // replies are under a millisecond or when no success has been counted
                            // yet.
                            if (Average_ms == 0L)
                            {
                                // Example: an average of 0 ms with 2% loss shows Fair, 3% to 70%
                                // shows Unstable, and above 70% shows Disconnect.
                                switch (timeout_Percent)
                                {
                                    case 0L:
                                        Label_ConnectionQuality.Content = "Excellent";
                                        Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Lime);
                                        return;
                                    case 1L:
                                        Label_ConnectionQuality.Content = "Good";
                                        Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chartreuse);
                                        return;
                                    case 2L:
                                        Label_ConnectionQuality.Content = "Fair";
                                        Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Gold);
                                        return;
                                    default:
                                        if (3L <= timeout_Percent && timeout_Percent <= 70L)
                                        {
                                            Label_ConnectionQuality.Content = "Unstable";
                                            Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                            return;
                                        }
                                        else if (timeout_Percent > 70L)
                                        {
                                            Label_ConnectionQuality.Content = "Disconnect";
                                            Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Red);
                                            return;
                                        }
                                        break;
                                }
                            }
                            else if (Average_ms == 1L)
                            {
                                // At 1 ms, loss under 2% is Good, exactly 2% is Fair, and more is
                                // Unstable.
                                if (timeout_Percent < 2L)
                                {
                                    Label_ConnectionQuality.Content = "Good";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chartreuse);
                                    return;
                                }
                                else if (timeout_Percent == 2L)
                                {
                                    Label_ConnectionQuality.Content = "Fair";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Gold);
                                    return;
                                }
                                else if (timeout_Percent > 2L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                            else if (2L <= Average_ms && Average_ms <= 4L)
                            {
                                // From 2 to 4 ms, loss up to 3% is Fair and more is Unstable. From
                                // 5 to 10 ms the same 3% limit gives Weak or Unstable.
                                if (timeout_Percent <= 3L)
                                {
                                    Label_ConnectionQuality.Content = "Fair";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Gold);
                                    return;
                                }
                                else if (timeout_Percent > 3L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                            else if (Average_ms > 4L)
                            {
                                if (timeout_Percent <= 3L)
                                {
                                    Label_ConnectionQuality.Content = "Weak";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                                else if (timeout_Percent > 3L)
                                {
                                    Label_ConnectionQuality.Content = "Unstable";
                                    Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Chocolate);
                                    return;
                                }
                            }
                        }
                    }
                    else
                    {
                        // With the live box hidden, print never runs, so the lost notification is
                        // sent here instead. It is sent only when this refresh finds exactly four
                        // failures in a row.
                        if (!ShowRealTime_Ping_Box && Timeout_inRow == 4 && ConnectionLost_Notify_Enabled)
                        {
                            mw.SendNotification(label_desc.Content.ToString(), false);
                        }
                        Label_ConnectionQuality.Content = "Disconnect";
                        Label_ConnectionQuality.Foreground = new SolidColorBrush(Colors.Red);
                    }
                }
            }
        }

        /// <summary>
        /// Lets a click on the label toggle the save checkbox; an unset (null) state becomes
        /// checked.
        /// </summary>
        private void Label_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            if (Toggle_SaveUserIP.IsChecked == true)
            {
                Toggle_SaveUserIP.IsChecked = false;
            }
            else
            {
                Toggle_SaveUserIP.IsChecked = true;
            }
        }

        /// <summary>
        /// Trims the live box in two steps. Once it holds more than 100 blocks, the current end
        /// offset and block count are saved as a checkpoint. When more than 80 blocks have been
        /// added past that point, everything before the saved offset is deleted and the checkpoint
        /// is cleared. Example: the checkpoint is set at 101 blocks, and at 182 blocks the first
        /// 101 are removed, leaving about 81. This runs only for an enabled panel with the live box
        /// shown, and any exception is written to the console.
        /// </summary>
        public void Clean_PingBox()
        {
            try
            {
                if (PingPanel_Enabled && ShowRealTime_Ping_Box)
                {
                    int temp_count = PingResult_Box.Document.Blocks.Count();
                    Console.WriteLine("===================================================== " + slot_ID + "Line Before Trim: " + temp_count);
                    if (Cleaner_CheckPoint_Created)
                    {
                        if (temp_count - Cleaner_CheckPoint_Line > 80)
                        {
                            // IsReadOnly is cleared for the deletion and set back to true
                            // afterwards.
                            PingResult_Box.IsReadOnly = false;
                            TextRange textRange = new TextRange(PingResult_Box.Document.ContentStart, PingResult_Box.Document.ContentStart.GetPositionAtOffset(Cleaner_CheckPoint_Offset));
                            textRange.Text = "";
                            PingResult_Box.IsReadOnly = true;
                            Cleaner_CheckPoint_Created = false;
                            Console.WriteLine("Remove");
                        }
                    }
                    else
                    {
                        if (temp_count > 100)
                        {
                            // The offset counts symbols from the document start to its current
                            // end. Lines appended later sit after it, so it keeps marking where
                            // the saved lines stop.
                            Cleaner_CheckPoint_Offset = PingResult_Box.Document.ContentStart.GetOffsetToPosition(PingResult_Box.Document.ContentEnd);
                            Cleaner_CheckPoint_Line = temp_count;
                            Cleaner_CheckPoint_Created = true;
                            Console.WriteLine("CheckPoint");
                        }
                    }
                    temp_count = PingResult_Box.Document.Blocks.Count();
                    Console.WriteLine("===================================================== " + slot_ID + "Line After Trim:" + temp_count);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.ToString());
                Console.WriteLine("Clean_PingBox " + slot_ID + " Failed!");
            }
        }

        /// <summary>
        /// Returns every label to the --- placeholder, zeroes each counter and the failure run,
        /// empties the live box, and makes the next printed line start without a line break. Called
        /// when pinging starts, on an IP change with restart, and when the panel is disabled.
        /// </summary>
        private void Reset_Slot()
        {
            Label_Packets.Content = "---";
            Label_Average.Content = "---";
            Label_Minimum.Content = "---";
            Label_Maximum.Content = "---";
            Label_Timeout.Content = "---";
            Label_TTL.Content = "---";
            Label_ConnectionQuality.Content = "---";
            // The neutral colour is looked up as the foregroundColor resource, which must be
            // reachable from this control, or FindResource throws.
            Label_ConnectionQuality.Foreground = (Brush)FindResource("foregroundColor");

            FirstLine_isEmpty = true;
            Timeout_inRow = 0;
            pingReply_ms = Average_ms = SuccessPing_Sum_ms = total_SuccessPing = 0L;
            total_Timeout = timeout_Percent = total_PingSend = 0L;
            Min_ms = Max_ms = Ttl = 0L;
            PingResult_Box.Document.Blocks.Clear();
        }
    }
}
