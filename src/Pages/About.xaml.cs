/*
 * Shows the About page and runs its update check and download. The constructor starts a
 * BackgroundWorker that reads processor, board, OS, screen, memory and assembly details into
 * fields. When the worker completes, Check_For_Update posts those fields as a form to an update
 * server, parses the JSON reply, fills the changelog, compares versions and stores returned links
 * in Settings. The update button's text serves as state: "Download Update" starts a download of
 * the returned installer into the temp folder through a shared WebClient, and any other text
 * starts a new check. The download completion handler then launches the downloaded file.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Management;
using System.Net;
using System.Net.Http;
using System.Reflection;
using System.Security;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using MaterialDesignThemes.Wpf;
using Microsoft.VisualBasic.Devices;
using Newtonsoft.Json;
using System.ComponentModel;
using System.Threading.Tasks;
using TelleRen.Properties;

namespace TelleRen.Pages
{
    public partial class About : UserControl
    {
        /// <summary>
        /// Static, so one client is shared by every About instance and reused across checks.
        /// </summary>
        public static readonly HttpClient httpClient = new HttpClient();
        /// <summary>
        /// Placeholder value that Update_StartDownload treats like an empty name; only a successful
        /// reply replaces it.
        /// </summary>
        string Updatefilename = "Unspecified";
        string OS_Version;
        string MachineName;
        string OS_ReleaseID;
        string MB_SerialNumber;
        string CPU_ID;
        string CPU_Name;
        string CPU_MaxClock;
        string CPU_Cores;
        string CPU_LogicalCores;
        string RAM;
        string Screen_W;
        string Screen_H;
        string Installation_Date;

        string App_Version;
        string updatelink;
        /// <summary>
        /// Set once the first hardware scan finishes; Start_UpdateCheck uses it to decide whether a
        /// recheck can skip a new scan.
        /// </summary>
        bool WorkerDone;

        private readonly BackgroundWorker worker = new BackgroundWorker();

        /// <summary>
        /// Static and shared, which is why Update_StartDownload removes its handlers before adding
        /// them again.
        /// </summary>
        public static WebClient wc = new WebClient();

        public About()
        {
            InitializeComponent();

            Changelog_RichTextBox.Document.LineHeight = 18;

            worker.DoWork += Worker_DoWork;
            worker.WorkerSupportsCancellation = true;
            worker.RunWorkerCompleted += worker_WorkCompleted;

            // The button stays disabled with a spinning progress indicator until Check_For_Update
            // reaches its final line.
            ButtonProgressAssist.SetIsIndeterminate(Btn_Update, true);
            Btn_Update.IsEnabled = false;

            // The scan runs off the UI thread, and RunWorkerCompleted is then raised on the UI
            // thread, so the check can update controls directly.
            worker.RunWorkerAsync();
        }

        private void Worker_DoWork(object sender, DoWorkEventArgs e)
        {
            ManagementClass cpumc = new ManagementClass("Win32_Processor");
            ManagementObjectCollection cpumcc = cpumc.GetInstances();

            ManagementClass boardmc = new ManagementClass("Win32_BaseBoard");
            ManagementObjectCollection boardmcc = boardmc.GetInstances();

            OS_Version = Environment.OSVersion.ToString();
            
            // The third argument, "Unknown", is returned when the key exists but has no ReleaseId
            // value.
            OS_ReleaseID = Microsoft.Win32.Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "ReleaseId", "Unknown").ToString();

            foreach (ManagementObject mo in boardmcc)
            {
                // Each pass overwrites the field, so when WMI returns several instances, the last
                // one's value is kept.
                MB_SerialNumber = mo.Properties["SerialNumber"].Value.ToString();
            };

            foreach (ManagementObject mo in cpumcc)
            {
                // The same processor collection is enumerated once per property, and on a machine
                // with several processors every field ends up holding the last processor's value.
                CPU_Name = mo.Properties["Name"].Value.ToString().Trim();
            }

            foreach (ManagementObject mo in cpumcc)
            {
                CPU_MaxClock = mo.Properties["MaxClockSpeed"].Value.ToString().Trim();
            }

            foreach (ManagementObject mo in cpumcc)
            {
                CPU_Cores = mo.Properties["NumberOfCores"].Value.ToString().Trim();
            }

            foreach (ManagementObject mo in cpumcc)
            {
                CPU_LogicalCores = mo.Properties["NumberOfLogicalProcessors"].Value.ToString().Trim();
            }

            foreach (ManagementObject mo in cpumcc)
            {
                CPU_ID = mo.Properties["processorID"].Value.ToString().Trim();
            }

            // Bytes are divided by 1024^3 to give GiB, and 0.5 is added before Convert.ToInt32
            // rounds. For example, 8,400,000,000 bytes is about 7.82 GiB, which becomes 8.32 and
            // then 8.
            RAM = Convert.ToInt32((new ComputerInfo().TotalPhysicalMemory) / (Math.Pow(1024, 3)) + 0.5).ToString().Trim(); //Source: https://stackoverflow.com/questions/105031/how-do-you-convert-total-physical-memory-to-total-physical-memory-and-make-it-de

            Screen_W = SystemParameters.PrimaryScreenWidth.ToString();
            Screen_H = SystemParameters.PrimaryScreenHeight.ToString();
            // The last write time of the running assembly stands in for the installation date.
            DateTime dateTime = new FileInfo(Assembly.GetExecutingAssembly().Location).LastWriteTime;
            // DateTimeOffset reads the local DateTime with the local offset, so the result is UTC
            // seconds since 1970.
            Installation_Date = new DateTimeOffset(dateTime).ToUnixTimeSeconds().ToString().Trim();
            App_Version = Assembly.GetExecutingAssembly().GetName().Version.ToString();
            MachineName = Environment.MachineName.Trim();

            // The collections and classes are released only after every loop above has finished
            // with them.
            cpumcc.Dispose();
            cpumc.Dispose();
            boardmcc.Dispose();
            boardmc.Dispose();
        }

        private void worker_WorkCompleted(object sender, RunWorkerCompletedEventArgs e)
        {
            WorkerDone = true;
            // An automatic check after a scan sends the full hardware dictionary and shows no
            // "latest version" snackbar.
            Check_For_Update(false);
        }

        private async void Check_For_Update(bool OnlyUpdate)
        {
            try
            {
                // The uid is built from the board serial and processor ID joined by a hyphen, and
                // each remaining key carries one scanned field as text.
                Dictionary<string, string> dict = new Dictionary<string, string>()
                {
                    { "request", "<API_KEY>" },
                    { "uid", MB_SerialNumber + "-" + CPU_ID},
                    { "MachineName", MachineName},
                    { "App_Version", App_Version},
                    { "Installation_Date", Installation_Date},
                    { "OS_Version", OS_Version},
                    { "OS_ReleaseID", OS_ReleaseID},
                    { "Screen_W", Screen_W},
                    { "Screen_H", Screen_H},
                    { "CPU_Name", CPU_Name},
                    { "CPU_MaxClock", CPU_MaxClock},
                    { "CPU_Cores", CPU_Cores},
                    { "CPU_LogicalCores", CPU_LogicalCores},
                    { "RAM", RAM }
                }; //api

                // A manual recheck replaces the whole dictionary, so only the single request entry
                // is posted.
                if (OnlyUpdate) // If button pressed, only check for update info
                {
                    dict = new Dictionary<string, string>()
                    {
                            { "request", "init" },
                    }; //api
                }

                var content = new FormUrlEncodedContent(dict);
                var response = await httpClient.PostAsync("https://updates.example/api/telleren/Update_Service.php", content);

                var responseString = await response.Content.ReadAsStringAsync();
                // The one-second pause keeps the spinner visible before it stops, even when the
                // reply arrives at once.
                await Task.Delay(1000); //Wait for 1 second

                ButtonProgressAssist.SetIsIndeterminate(Btn_Update, false);

                // A plain "false" body is reported as CODE 102, a JSON reply whose status is not
                // "true" as CODE 101, and any thrown exception as CODE 103.
                if (responseString != "false")
                {
                    dynamic root = JsonConvert.DeserializeObject(responseString);

                    if (root["status"] == "true")
                    {
                        // Each value is read from the dynamic JSON object and converted to string.
                        // A key missing from the reply gives null, which the IsNullOrEmpty checks
                        // below skip.
                        string changelog = root["changelog"];
                        string version = root["version"];
                        string updatemessage = root["updatemessage"];
                        string updateduration = root["updateduration"];
                        string website = root["website"];
                        string telegram = root["telegram"];
                        updatelink = root["updatelink"];
                        Updatefilename = root["updatefilename"];
                        string feedbacklink = root["feedbacklink"];
                        string systemmessage1 = root["systemmessage1"];
                        string Systemmessage1_content = root["Systemmessage1_content"];

                        Changelog_RichTextBox.Document.Blocks.Clear();
                        Paragraph NewP = new Paragraph(new Run(changelog));
                        Changelog_RichTextBox.Document.Blocks.Add(NewP);

                        Version appversion = new Version(Assembly.GetExecutingAssembly().GetName().Version.Major.ToString() + "." + Assembly.GetExecutingAssembly().GetName().Version.Minor.ToString());

                        Version latestversion = new Version(version);

                        // Version also compares components that one side leaves out: local 1.4
                        // sorts below a server "1.4.1" because its build part is undefined, so
                        // that case also counts as outdated.
                        if (appversion.CompareTo(latestversion) < 0) //Outdated
                        {
                            label_updateMessage.Foreground = (System.Windows.Media.LinearGradientBrush)FindResource("RainbowBrush");
                            label_updateMessage.Content = updatemessage;
                            // This text is what Start_UpdateCheck checks to switch the next click
                            // from checking to downloading.
                            Btn_Update.Content = "Download Update";
                            ((MainWindow)Application.Current.MainWindow).SnackBar_Update(updatemessage, double.Parse(updateduration));
                        }
                        else //No Update
                        {
                            // During the automatic startup check the snackbar is suppressed, and
                            // only the label changes.
                            if (OnlyUpdate) //If Pressed by user, else its just startup check
                            {
                                ((MainWindow)Application.Current.MainWindow).Show_SnackBar("You are using the latest version of TelleRen ;)", 4);
                            }

                            label_updateMessage.Content = "You are using the latest version of TelleRen";
                            Btn_Update.Content = "Check For Update";

                        }

                        //Save The Data
                        if (!string.IsNullOrEmpty(updatelink))
                        {
                            // Save() is called only in the later branches, so this value is
                            // written to disk when one of them runs.
                            Properties.Settings.Default.URL_UpdateFile = updatelink;
                        }

                        if (!string.IsNullOrEmpty(website))
                        {
                            Properties.Settings.Default.URL_Website = website;
                            Properties.Settings.Default.Save();
                        }

                        if (!string.IsNullOrEmpty(telegram))
                        {
                            Properties.Settings.Default.URL_Telegram = telegram;
                            Properties.Settings.Default.Save();
                        }

                        if (!string.IsNullOrEmpty(feedbacklink))
                        {
                            Properties.Settings.Default.URL_Feedback = feedbacklink;
                            Properties.Settings.Default.Save();
                        }

                        //Show Message1
                        if (systemmessage1 == "true")
                        {
                            // The message is shown only when the server sends the string "true",
                            // and nothing here hides it again.
                            SystemMessage1_TextBlock.Text = Systemmessage1_content;
                            SystemMessage1_TextBlock.Visibility = Visibility.Visible;
                        }
                    }
                    else
                    {
                        // Error: unable to connect to server or something went wrong.

                        if (Settings.Default.UpdateNotify)
                        {
                            ((MainWindow)Application.Current.MainWindow).Snackbar_Show("Failed to Connect to the Update Server. CODE 101", 4);
                        }
                    }
                }
                else
                {
                    if (Settings.Default.UpdateNotify)
                    {
                        ((MainWindow)Application.Current.MainWindow).Snackbar_Show("Failed to Connect to the Update Server. CODE 102", 4);
                    }
                }


            }
            catch (System.Exception ex)
            {
                // Network failures, malformed JSON, and bad version or duration strings all end
                // here.
                Console.WriteLine(ex.ToString());

                ButtonProgressAssist.SetIsIndeterminate(Btn_Update, false);
                if (Settings.Default.UpdateNotify)
                {
                    ((MainWindow)Application.Current.MainWindow).Snackbar_Show("Failed to Connect to the Update Server. (CODE 103)", 4);
                }
            }

            // Reached on every path, so the button is always usable again after a check, whatever
            // the result.
            Btn_Update.IsEnabled = true;
        }

        private void Btn_Update_Click(object sender, RoutedEventArgs e)
        {
            Start_UpdateCheck();
        }

        public void Start_UpdateCheck()
        {
            // The button's current text decides the action. A reply that found a newer version set
            // it to "Download Update".
            if (Btn_Update.Content.ToString() == "Download Update")
            {
                Btn_Update.IsEnabled = true;
                Update_StartDownload();
            }
            else
            {
                Btn_Update.IsEnabled = false;
                ButtonProgressAssist.SetIsIndeterminate(Btn_Update, true);

                // Before the first scan finishes, the fields are still unset, so the worker is
                // started again. Its completion then runs a full automatic check, not the short
                // manual one.
                if (WorkerDone)
                {
                    Check_For_Update(true);
                }
                else
                {
                    worker.CancelAsync();
                    worker.RunWorkerAsync(); //reset thread
                }
            }
        }

        /// <summary>
        /// Opens the Telegram address saved in Settings, which a successful update reply may have
        /// replaced.
        /// </summary>
        private void URL_Telegram_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Properties.Settings.Default.URL_Telegram);
        }

        /// <summary>
        /// Opens the website address saved in Settings, which a successful update reply may have
        /// replaced.
        /// </summary>
        private void URL_Website_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Properties.Settings.Default.URL_Website);
        }

        /// <summary>
        /// Opens the feedback address saved in Settings, which a successful update reply may have
        /// replaced.
        /// </summary>
        private void Btn_Report_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(Properties.Settings.Default.URL_Feedback);
        }

        public void Update_StartDownload()
        {
            // The download needs both a file name and a link from a successful reply. Otherwise it
            // reports CODE 104 and leaves the button ready to try again.
            if (!string.IsNullOrEmpty(Updatefilename) && Updatefilename != "Unspecified" && !string.IsNullOrEmpty(updatelink) && updatelink != "Unspecified")
            {
                ((MainWindow)Application.Current.MainWindow).Snackbar_Show("Downloading...", 3);
                Btn_Update.IsEnabled = false;
                Btn_Update.Content = "Downloading...";
                // The file is saved in the user's temp folder under the name from the server, and
                // DownloadCompleted rebuilds the same path.
                string updateFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Updatefilename);

                Download_ProgressBar.Visibility = Visibility.Visible;
                Download_ProgressBar_Text.Visibility = Visibility.Visible;

                // Removing the handlers before adding them keeps exactly one subscription on the
                // shared client, however many times downloads are started.
                wc.DownloadProgressChanged -= DownloadProgressChanged;
                wc.DownloadFileCompleted -= DownloadCompleted;
                wc.DownloadProgressChanged += DownloadProgressChanged;
                wc.DownloadFileCompleted += DownloadCompleted;
                
                // This is asynchronous, so the method returns at once, and progress and completion
                // arrive through the two handlers.
                wc.DownloadFileAsync(new Uri(updatelink), updateFilePath);
            }
            else
            {
                ((MainWindow)Application.Current.MainWindow).Snackbar_Show("Failed to connect to server. CODE 104", 4);
                Btn_Update.IsEnabled = true;
                Btn_Update.Content = "Download Update";
            }
        }

        private void DownloadProgressChanged(object sender, DownloadProgressChangedEventArgs e) 
        {
            // The label repeats the bar's value. For example, 42 gives "Downloading (42%)".
            Download_ProgressBar.Value = e.ProgressPercentage;
            Download_ProgressBar_Text.Content = "Downloading (" + Download_ProgressBar.Value + "%)";
        }

        private async void DownloadCompleted(Object sender, AsyncCompletedEventArgs e) 
        {
            // The bar is hidden on every path, while the text label is hidden later or in the
            // failure branch.
            Download_ProgressBar.Visibility = Visibility.Collapsed;

            var mw = (MainWindow)Application.Current.MainWindow;
            // A failed or cancelled download leaves no whole file to run.
            if (e.Error != null || e.Cancelled)
            {
                mw.Snackbar_Show("Download failed. Please try again.", 4);
                Download_ProgressBar_Text.Visibility = Visibility.Collapsed;
                Btn_Update.IsEnabled = true;
                Btn_Update.Content = "Download Update";
                return;
            }
            mw.Snackbar_Show("Download Completed, Installing ...", 3);

            Download_ProgressBar_Text.Content = "Download Completed, Installing ...";

            Btn_Update.Content = "Installing...";
            await Task.Delay(1000);
                        
            // Must match the path used in Update_StartDownload, which depends on Updatefilename
            // not changing between the two calls.
            string updateFilePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), Updatefilename);

            try
            {
                // Process.Start opens the file through the shell. Any exception, such as the user
                // declining the elevation prompt, is treated as a user cancellation, and the
                // button is reset so the download can be run again.
                Process.Start(updateFilePath);
            }
            catch (Exception)
            {
                mw.Snackbar_Show("The operation was canceled by the user", 3);
                Btn_Update.IsEnabled = true;
                Btn_Update.Content = "Download Update";
            }

            Download_ProgressBar_Text.Visibility = Visibility.Collapsed;
            await Task.Delay(5000);
        }
    }
}
