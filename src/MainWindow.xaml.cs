using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Json;
using System.Net;
using System.Reflection;
using System.Threading;
using System.Windows;
using Microsoft.Win32;
using Newtonsoft.Json;
using System.Windows.Media.Animation;
using System.Windows.Input;
using NorvaLix.Helpers;
using NorvaLix.Models;
using NorvaLix.Models.RESTResponse;
using AudioSwitcher.AudioApi.CoreAudio;
using System.Windows.Threading;
using NorvaLix.Models.Binding;
using System.Windows.Media.Effects;
using System.Security.Cryptography;
using System.IO.Compression;
using System.Timers;
using System.Globalization;
using System.Windows.Forms.VisualStyles;
using System.Device.Location;
using NorvaLix;

namespace NorvaLix
{
    public partial class MainWindow : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Remote URLs to fetch, in download order. currentPositionFileDownloading indexes this
        /// list, and the completion handler looks up the finished file by the position stored in
        /// the WebClient query string.
        /// </summary>
        private List<string> filesToDownload;
        /// <summary>
        /// Keys of remote files still used by the current schedule. Only key presence is read here:
        /// startSignage deletes any cached file whose key is missing.
        /// </summary>
        private Dictionary<string, bool> dictActiveFiles;
        /// <summary>
        /// Maps a remote URL to the type label shown in the progress text. The progress handler
        /// indexes it by the remote_url query value, so every queued URL needs an entry.
        /// </summary>
        private Dictionary<string, string> dictTypeOfRemoteFiles;
        /// <summary>
        /// Campaign uuid to its file list, sent to the server with the start, per-file and finish
        /// notifications. The first list recorded for a uuid is the one kept.
        /// </summary>
        private Dictionary<string, List<string>> dictCampaignFiles;
        /// <summary>
        /// Remote file key to the local file name under LOCAL_DIRECTORY. It is loaded in the
        /// constructor and reloaded in getCampaign so files downloaded earlier are seen.
        /// </summary>
        private Dictionary<string, string> dictCachedFile;
        /// <summary>
        /// Stall watchdog for the file currently downloading. It is recreated for each file and
        /// stopped before the next file or the signage starts.
        /// </summary>
        private System.Timers.Timer downloadTimeoutCheckTimer;

        /// <summary>
        /// Copies the position into config once the watcher reports Ready. An unknown location
        /// leaves the previously stored values untouched. double.ToString uses the current culture,
        /// so the decimal separator follows the machine's settings.
        /// </summary>
        private void Watcher_StatusChanged(object sender, GeoPositionStatusChangedEventArgs e)
        {
            if (e.Status == GeoPositionStatus.Ready)
            {
                // Store the latitude and longitude.
                if (Watcher.Position.Location.IsUnknown)
                {

                }
                else
                {
                    GeoCoordinate coord = Watcher.Position.Location;

                    NorvaLixConfig.geoLatitude = coord.Latitude.ToString();
                    NorvaLixConfig.geoLongitude = coord.Longitude.ToString();
                    // The timestamp is local time on a 24-hour clock, down to seconds.
                    NorvaLixConfig.geoLastUpdated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");

                }
            }
        }

        /// <summary>
        /// Assigned in StartGeoWatcher. The status handler reads Watcher.Position, so the field
        /// must be set before Start is called.
        /// </summary>
        private GeoCoordinateWatcher Watcher = null;
        public MainWindow()
        {

            // Controls must exist before anything else, because later handlers set their
            // Visibility.
            InitializeComponent();

            if (NorvaLixConfig.IS_THEMALL_CASE == true)
            {
                // Blocks the UI thread for two seconds while the window is being built, only when
                // IS_THEMALL_CASE is set.
                Thread.Sleep(2000);
            }

            NorvaLixConfig.initialApplication();

            // Read after initialApplication so the cache map reflects initialized config.
            dictCachedFile = NorvaLixConfig.GetAllCachedResourceFiles();

            StartGeoWatcher();

            // Any exception from the registry or file writes is only logged to the console, so the
            // instance check below still runs.
            try
            {


                // The app registers its own executable path under the current user's Run key so it
                // starts at logon. It also writes the same path to NorvaLixPath.txt in the Personal
                // folder.
                RegistryKey myKey = Registry.CurrentUser.OpenSubKey(@"SOFTWARE\Microsoft\Windows\CurrentVersion\Run", true);
                Assembly curAssembly = Assembly.GetExecutingAssembly();

                // FileMode.Create overwrites the file on every start, so it always holds the
                // latest executable path. Closing the StreamWriter also closes the underlying
                // FileStream.
                FileStream fs = new FileStream(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\NorvaLixPath.txt", FileMode.Create, FileAccess.Write);
                StreamWriter sw = new StreamWriter(fs);
                sw.Write(curAssembly.Location);
                sw.Close();

                Console.WriteLine("CURRENT ASSEMBLY: " + curAssembly);
                //add the value in the registry so that the app runs at startup
                myKey.SetValue(curAssembly.GetName().Name, curAssembly.Location);
                //close the key
                myKey.Close();

                //WE CHANGE THE REGISTRY OF INTERNET EXPLORER TO PROCESS HTML5 IN A COMPATIBLE MODE.
                // The key is made when a fresh profile has none yet.
                RegistryKey BROWSER_EMULATION_KEY =
                        Registry.CurrentUser.CreateSubKey(@"SOFTWARE\Microsoft\Internet Explorer\Main\FeatureControl\FEATURE_BROWSER_EMULATION");

                // The value is written only when it is absent, so an existing setting of any value
                // is left as it is.
                var value = BROWSER_EMULATION_KEY.GetValue("NorvaLix.exe");
                if (value == null)
                {
                    BROWSER_EMULATION_KEY.SetValue("NorvaLix.exe", 11000, RegistryValueKind.DWord);
                }

                BROWSER_EMULATION_KEY.Close();

            }
            catch (Exception ex)
            {
                Console.WriteLine("EXCEPTION ASSEMBLY: " + ex.Message);
            }

            //killing others instance of NorvaLix
            Process[] processes = Process.GetProcessesByName("norvalix");
            // Among processes named "norvalix", the one with the earliest StartTime is killed. A
            // newly launched instance therefore replaces an older running one. With a single
            // process nothing is killed.
            if (processes.Length > 1)
            {
                // Finds the process with the minimum StartTime. For example, start times of 10:00,
                // 09:00 and 11:00 give winningPosition 1, and that process is killed.
                int winningPosition = 0;
                DateTime startTime = processes[0].StartTime;
                for (int index = 1; index < processes.Length; index++)
                {
                    if (startTime > processes[index].StartTime)
                    {
                        winningPosition = index;
                        startTime = processes[index].StartTime;
                    }

                }
                processes[winningPosition].Kill();
            }
        }

        /// <summary>
        /// The handler is attached before Start so that a Ready status raised during start-up is
        /// not missed.
        /// </summary>
        private void StartGeoWatcher()
        {
            Watcher = new GeoCoordinateWatcher();
            Watcher.StatusChanged += Watcher_StatusChanged;
            Watcher.Start();
        }

        /// <summary>
        /// Sends the text in txtDeviceID to the server. On HTTP OK with status 1, it saves
        /// business, player, package and access token, then continues to getCampaign. A status
        /// other than 1 shows the server's error detail and stops. A transport failure offers a
        /// retry; Cancel does nothing further.
        /// </summary>
        private async void verifyDeviceID()
        {
            loadingIndicator.Visibility = Visibility.Visible;
            var task = CoreModel.verifyDeviceID(txtDeviceID.Text);

            var response = await task;
            // All four checks must pass before response.Data is read; any failed check falls to
            // the connection prompt.
            if (task.IsFaulted == false && task.Exception == null &&
                    response.Data != null && response.StatusCode == HttpStatusCode.OK)
            {
                var deviceVerificationResp = response.Data;

                loadingIndicator.Visibility = Visibility.Hidden;

                if (deviceVerificationResp.status == 1)
                {
                    Console.WriteLine("BUSINESS STRING: " + JsonConvert.SerializeObject(deviceVerificationResp.data.business));
                    Console.WriteLine("BUSINESS UUID: " + deviceVerificationResp.data.business.uuid);

                    // The credentials are saved before getCampaign, whose server call needs a
                    // registered session.
                    NorvaLixConfig.saveDeviceVerificationInfo(deviceVerificationResp.data.business, deviceVerificationResp.data.player, deviceVerificationResp.data.package, deviceVerificationResp.data.access_token);
                    Console.WriteLine("AFTER SAVED");

                    getCampaign();
                }
                else
                {
                    MessageBox.Show(deviceVerificationResp.error.detail, "Warning!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                }
            }
            else
            {
                MessageBoxResult rsltMessageBox = MessageBox.Show("Please check your internet connection!\nDo you want to retry?", "Warning!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                switch (rsltMessageBox)
                {
                    case MessageBoxResult.OK:
                        // Each retry is a new async call started after the user presses OK, not a
                        // loop, so the number of retries is up to the user.
                        verifyDeviceID();
                        break;
                }
            }
        }

        /// <summary>
        /// Asks the server for a new device ID. On status 1, it shows the verification controls
        /// with the ID filled in. If the license is embedded, verification starts without user
        /// input.
        /// </summary>
        private async void getDeviceID()
        {
            var task = CoreModel.getDeviceID();

            var response = await task;
            if (task.IsFaulted == false && task.Exception == null &&
                    response.Data != null && response.StatusCode == HttpStatusCode.OK)
            {
                var deviceRegistrationResp = response.Data;
                
                loadingIndicator.Visibility = Visibility.Hidden;

                if (deviceRegistrationResp.status == 1)
                {
                    gridDeviceIDVerification.Visibility = Visibility.Visible;
                    txtDeviceID.Visibility = Visibility.Visible;
                    btnGetDeviceID.Visibility = Visibility.Hidden;
                    btnVerifyDeviceID.Visibility = Visibility.Visible;

                    txtDeviceID.Text = deviceRegistrationResp.data.device_id;

                    Console.WriteLine("RESPONSE: " + deviceRegistrationResp.data.device_id);

                    if (deviceRegistrationResp.data.is_embedded_license == 1)
                    {
                        // Goes through the click handler with null arguments, which it does not
                        // use. Because txtDeviceID now holds the returned ID, verifyDeviceID runs;
                        // an empty ID would request a new one instead.
                        verifyDeviceID_Click(null, null);
                    }
                }
                else
                {
                    // A server-side rejection offers a retry; Cancel leaves the screen as it is.
                    MessageBoxResult rsltMessageBox = MessageBox.Show(deviceRegistrationResp.error.detail + "\nDo you want to retry?", "Warning!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                    switch (rsltMessageBox)
                    {
                        case MessageBoxResult.OK:
                            getDeviceID();
                            break;

                    }
                }
            }
            else
            {
                MessageBoxResult rsltMessageBox = MessageBox.Show("Please check your internet connection!\nDo you want to retry?", "Warning!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);
                switch (rsltMessageBox)
                {
                    case MessageBoxResult.OK:
                        getDeviceID();
                        break;

                    // Cancel returns the screen to the get-ID button state, so the user can start
                    // again through btnGetDeviceID_Click.
                    case MessageBoxResult.Cancel:
                        gridDeviceIDVerification.Visibility = Visibility.Visible;
                        txtDeviceID.Visibility = Visibility.Hidden;
                        btnGetDeviceID.Visibility = Visibility.Visible;
                        btnVerifyDeviceID.Visibility = Visibility.Hidden;
                        loadingIndicator.Visibility = Visibility.Hidden;
                        break;

                }
            }
        }

        /// <summary>
        /// Fetches campaign data through Player.checkCampaign and handles server error codes. It
        /// then decides, by date and time, which campaigns' files must be on disk, and either
        /// starts signage or starts the download chain.
        /// </summary>
        private async void getCampaign()
        {
            var task = NorvaLix.Models.Player.checkCampaign();
            var response = await task;

            // With an error and no cached campaign data (null or empty), there is nothing to play,
            // so the only choices are to retry or to quit.
            if (response.error != null && (NorvaLixConfig.CURRENT_CAMPAIGN_DATA == "" || NorvaLixConfig.CURRENT_CAMPAIGN_DATA == null))
            {
                MessageBoxResult rsltMessageBox = MessageBox.Show(response.error.detail + "\nDo you want to retry?", "Warning!", MessageBoxButton.OKCancel, MessageBoxImage.Exclamation);

                switch (rsltMessageBox)
                {
                    case MessageBoxResult.OK:
                        getCampaign();
                        break;

                    case MessageBoxResult.Cancel:
                        Application.Current.Shutdown();
                        break;
                }
            }
            else
            {
                // From here on cached campaign data exists. Three error codes each end this call
                // after prompting the user; any other error falls through to the checks below.
                if (response.error != null)
                {
                    // On expiration, the user first acknowledges the message and is then asked
                    // whether to unlink. Yes clears all caches and restarts registration through
                    // getDeviceID; No quits.
                    if(response.error.code == NorvaLixConfig.SERVER_ERROR.ERROR_EXPIRATION_CODE)
                    {
                        MessageBoxResult rsltMessageBox = MessageBox.Show(response.error.detail, "Warning!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        switch (rsltMessageBox)
                        {
                            case MessageBoxResult.OK:
                                MessageBoxResult rsltMessageBoxAskToUnlink = MessageBox.Show("Do you want to clear data from this device?", "Unlink Device", MessageBoxButton.YesNo, MessageBoxImage.Question);


                                switch (rsltMessageBoxAskToUnlink)
                                {
                                    case MessageBoxResult.Yes:
                                        NorvaLixConfig.clearAllCached();//destroying all saved caches

                                        gridDownloadInfo.Visibility = Visibility.Hidden;

                                        loadingIndicator.Visibility = Visibility.Visible;
                                        gridDeviceIDVerification.Visibility = Visibility.Hidden;

                                        //Reload, first time if device id registered and internet is available
                                        getDeviceID();
                                        break;
                                    case MessageBoxResult.No:
                                        Application.Current.Shutdown();
                                        break;
                                }
                                break;

                        }
                        return;
                    }
                    else if(response.error.code == NorvaLixConfig.SERVER_ERROR.ERROR_INVALID_SESSION || response.error.code == NorvaLixConfig.SERVER_ERROR.ERROR_DEVICE_NOT_YET_REGISTER)
                    {
                        MessageBoxResult rsltMessageBox = MessageBox.Show(response.error.detail, "Warning!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        switch (rsltMessageBox)
                        {
                            case MessageBoxResult.OK:
                                NorvaLixConfig.clearAllCached();//destroying all saved caches

                                gridDownloadInfo.Visibility = Visibility.Hidden;

                                loadingIndicator.Visibility = Visibility.Visible;
                                gridDeviceIDVerification.Visibility = Visibility.Hidden;

                                //Reload, first time if device id registered and internet is available
                                getDeviceID();
                                break;
                        }
                        return;
                    }
                    else if (response.error.code == NorvaLixConfig.SERVER_ERROR.ERROR_CAMPAIGN_NOT_SETTED)
                    {
                        MessageBoxResult rsltMessageBox = MessageBox.Show(response.error.detail, "Warning!", MessageBoxButton.OK, MessageBoxImage.Exclamation);
                        switch (rsltMessageBox)
                        {
                            case MessageBoxResult.OK:
                                getCampaign();
                                break;

                        }
                        return;
                    }
                }

                // When the device is offline, or the error code is "0001", the cached campaign is
                // played without downloading. The same code makes downloadNextFile give up and
                // start signage.
                if (NorvaLixConfig.IsConnectingToInternet() == false || (response.error != null && response.error.code == "0001"))//if cannot connect to internet and have a previous campaign cached, use that campaign to display
                {
                    // response.error can be null when only the connectivity check failed, hence
                    // the null-conditional access.
                    Console.WriteLine("ERROR MESSAGE: " + response.error?.detail);
                    Console.WriteLine("2 CAMPAIGN DATA: " + NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
                    startSignage();
                }
                else
                {
                    // Runs before the parse below. It may replace data.campaign with a started
                    // permanent campaign and pass the result to updateCampaignData.
                    checkAdvancedPermanentCampaign();//Checking for permanent advanced campaign, update campaign data
                    JsonValue myJsonValue = JsonValue.Parse(NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
                    JsonObject campaignDataJsonObject = myJsonValue as JsonObject;

                    // Without a default campaign the method stops here, and neither a download nor
                    // signage starts.
                    if (campaignDataJsonObject["data"].ContainsKey("campaign") == false)
                    {
                        MessageBox.Show("It seems you don't yet assign any default campaign for this player! Please go back to the back office and assign it", "Warning", MessageBoxButton.OK, MessageBoxImage.Warning);
                        return;
                    }

                    // The collections are rebuilt on every run, so files from a previous schedule
                    // are not carried over.
                    filesToDownload = new List<string>();
                    dictActiveFiles = new Dictionary<string, bool>();
                    dictCampaignFiles = new Dictionary<string, List<string>>();
                    dictTypeOfRemoteFiles = new Dictionary<string, string>();

                    dictCachedFile = NorvaLixConfig.GetAllCachedResourceFiles();

                    // The default campaign always gets true. The flag reaches ResourceFileHelper
                    // as isCheckLocalFile. Campaigns active now also get true, while upcoming ones
                    // get false.
                    collectCampaignResourceFiles(campaignDataJsonObject["data"]["campaign"] as JsonObject, isForceDownload: true);

                    DateTime now = DateTime.Now;

                    // Formatting and parsing the date gives today at midnight, the same form in
                    // which startdate and enddate are parsed. Both bounds are inclusive: when
                    // startdate and enddate are both today, both Compare calls return 0 and the
                    // campaign is in range.
                    now = now.Date;
                    string strCurrentDate = now.ToString("yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));
                    DateTime objCurrentDate = DateTime.ParseExact(strCurrentDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));

                    now = DateTime.Now;

                    string strCurrentTime = now.ToString("HH:mm");
                    // ParseExact with only a time gives that time on the current date, the same as
                    // the parsed starttime and endtime. The comparison therefore depends only on
                    // hours and minutes, with seconds dropped.
                    DateTime objCurrentTime = DateTime.ParseExact(strCurrentTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));

                    //collecting all campaign data
                    int totalRepeatingCampaign = campaignDataJsonObject["data"]["repeating_campaigns"].Count;
                    // Entries with an empty startdate or enddate are skipped. Inside the date
                    // range, a weekly entry must also match today's weekday; otherwise its files
                    // are collected with false.
                    for (int currentRepeatingCampaign = 0; currentRepeatingCampaign < totalRepeatingCampaign; currentRepeatingCampaign++)
                    {
                        string strStartDate = (string)campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["startdate"];
                        if (!strStartDate.Equals(""))
                        {
                            Console.WriteLine("STR START DATE: " + strStartDate);
                            DateTime objStartDate = DateTime.ParseExact(strStartDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));

                            string strEndDate = (string)campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["enddate"];
                            if (strEndDate.Equals("")) continue;

                            DateTime objEndDate = DateTime.ParseExact(strEndDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));

                            string strStartTime = (string)campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["starttime"];
                            DateTime objStartTime = DateTime.ParseExact(strStartTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));

                            string strEndTime = (string)campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["endtime"];
                            DateTime objEndTime = DateTime.ParseExact(strEndTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));

                            now = DateTime.Now;
                            int currentDOW = (int)now.DayOfWeek;

                            JsonObject targetCampaign = (campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["campaign"]) as JsonObject;

                            if (DateTime.Compare(objCurrentDate, objStartDate) >= 0 && DateTime.Compare(objCurrentDate, objEndDate) <= 0)
                            {
                                if ((string)campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["type"] == "weekly")
                                {
                                    // DayOfWeek runs from 0 for Sunday to 6 for Saturday, and the
                                    // test is a substring search. For example, a dow_string
                                    // containing "1,3,5" matches on Wednesday, where currentDOW is
                                    // 3.
                                    if (campaignDataJsonObject["data"]["repeating_campaigns"][currentRepeatingCampaign]["dow_string"].ToString().IndexOf(currentDOW.ToString()) < 0)
                                    {
                                        collectCampaignResourceFiles(targetCampaign, false);
                                        continue;
                                    }
                                }
                                // Inclusive time window. With starttime 09:00 and endtime 17:00,
                                // both 09:00 and 17:00 count as active and give true.
                                if (DateTime.Compare(objCurrentTime, objStartTime) >= 0 && DateTime.Compare(objCurrentTime, objEndTime) <= 0)
                                {
                                    collectCampaignResourceFiles(targetCampaign, isForceDownload: true);
                                }
                                else
                                {
                                    collectCampaignResourceFiles(targetCampaign, isForceDownload: false);
                                }
                            }
                            else
                            {
                                // Entries whose end date has passed are never handed to the
                                // helper, so their files get no entry in dictActiveFiles from this
                                // loop. Future entries are collected with false.
                                if (DateTime.Compare(objCurrentDate, objStartDate) < 0)
                                {
                                    collectCampaignResourceFiles(targetCampaign, isForceDownload: false);
                                }
                            }
                        }
                    }

                    int totalScheduleCampaign = campaignDataJsonObject["data"]["advance_and_schedule_campaigns"].Count;

                    for (int currentScheduleCampaign = 0; currentScheduleCampaign < totalScheduleCampaign; currentScheduleCampaign++)
                    {
                        // Permanent entries are skipped here; checkAdvancedPermanentCampaign deals
                        // with them.
                        if ((int)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentScheduleCampaign]["is_permanent"] != (int)AppLogic.ScheduledCampaign.IS_DEFAULT_CAMPAIGN.YES)
                        {
                            now = DateTime.Now;

                            // Round-tripping through "yyyy-MM-dd HH:mm" drops the seconds. For
                            // example, 10:15:42 becomes 10:15, so a window ending at 10:15 still
                            // matches until 10:15:59.
                            string strCurrentDateTime = now.ToString("yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));
                            DateTime objCurrentDateTime = DateTime.ParseExact(strCurrentDateTime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));

                            string strStartDatetime = (string)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentScheduleCampaign]["startdate"] + " " + (string)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentScheduleCampaign]["starttime"];
                            DateTime objStartDatetime = DateTime.ParseExact(strStartDatetime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));

                            string strEndDatetime = (string)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentScheduleCampaign]["enddate"] + " " + (string)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentScheduleCampaign]["endtime"];
                            DateTime objEndDatetime = DateTime.ParseExact(strEndDatetime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));


                            JsonObject targetCampaign = (campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentScheduleCampaign]["campaign"]) as JsonObject;

                            Console.WriteLine("CURRENT DATE TIME: " + objCurrentDateTime.ToString("yyyy-MM-dd HH:mm"));
                            Console.WriteLine("START DATE TIME: " + objStartDatetime.ToString("yyyy-MM-dd HH:mm"));
                            Console.WriteLine("END DATE TIME: " + objEndDatetime.ToString("yyyy-MM-dd HH:mm"));

                            // Same rule as the repeating loop but over full date-times: active
                            // gives true, upcoming gives false, and expired entries are not
                            // collected.
                            if (DateTime.Compare(objCurrentDateTime, objStartDatetime) >= 0 && DateTime.Compare(objCurrentDateTime, objEndDatetime) <= 0)
                            {
                                collectCampaignResourceFiles(targetCampaign, isForceDownload: true);
                            }
                            else
                            {
                                if (DateTime.Compare(objCurrentDateTime, objStartDatetime) < 0)
                                {
                                    collectCampaignResourceFiles(targetCampaign, isForceDownload: false);
                                }
                            }
                        }
                    }

                    // When nothing needs downloading, signage starts at once. Otherwise the
                    // download grid replaces the device ID grid.
                    if (filesToDownload.Count <= 0)
                    {

                        Console.WriteLine("3 CAMPAIGN DATA: " + NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
                        startSignage();
                    }
                    else
                    {
                        gridDownloadInfo.Visibility = Visibility.Visible;
                        gridDeviceID.Visibility = Visibility.Hidden;


                        startDownloadFile();
                    }
                }
            }
        }

        /// <summary>
        /// -1 means no file has started; downloadNextFile increments it before using it as an
        /// index.
        /// </summary>
        private int currentPositionFileDownloading = -1;

        /// <summary>
        /// Set by the progress handler on the UI thread and read by the watchdog timer, whose
        /// Elapsed event runs on a thread-pool thread.
        /// </summary>
        private double currentBytesReceivedProgress = 0;
        /// <summary>
        /// Last value the watchdog saw. downloadNextFile resets it to -1 so the first tick always
        /// counts as progress.
        /// </summary>
        private double previousBytesReceivedProgress = 0;
        /// <summary>
        /// Consecutive one-second ticks without a change in bytes received.
        /// </summary>
        private int numOfSecondDownloadStuckInSameProgress = 0;

        /// <summary>
        /// Tells the server which campaign files are about to download, then starts the first file.
        /// On error it calls itself again straight away, with no delay, until the server answers.
        /// </summary>
        private async void startDownloadFile()
        {
            Console.WriteLine("START DOWNLOADING FILE...");
            currentPositionFileDownloading = -1;

            lblDownload.Content = "Notifying server to start download";
            var task = NorvaLix.Models.Player.notifyStartDownloadCampaign(dictCampaignFiles);

            var error = await task;

            if (error != null)
            {
                lblDownload.Content = "Failed to connect server, retrying";
                startDownloadFile();
                return;
            }

            downloadNextFile();
        }

        /// <summary>
        /// Counts startSignage calls; it is only logged.
        /// </summary>
        private int totalStart = 0;
        /// <summary>
        /// Downloads the file after currentPositionFileDownloading, or finishes when none is left.
        /// For example, with 3 files and the position at 2, 2 + 1 &lt; 3 is false, so
        /// finishDownload runs. Retries come from callers decrementing the position before calling
        /// here again.
        /// </summary>
        private async void downloadNextFile()
        {


            currentBytesReceivedProgress = 0;
            previousBytesReceivedProgress = -1;
            numOfSecondDownloadStuckInSameProgress = 0;

            // The previous file's timer is stopped first; otherwise its handler would keep
            // counting against the shared progress fields.
            if (downloadTimeoutCheckTimer != null)
            {
                downloadTimeoutCheckTimer.Stop();
                downloadTimeoutCheckTimer.Dispose();
                downloadTimeoutCheckTimer.Enabled = false;
            }

            if (currentPositionFileDownloading + 1 < filesToDownload.Count)
            {
                currentPositionFileDownloading++;

                lblDownload.Content = "Notifying server to downloading next file";

                var task = NorvaLix.Models.Player.notifyDownloadingFileInCampaign(dictCampaignFiles);

                var error = await task;

                // Error "0001" abandons downloading and plays what is there. Any other error
                // undoes the increment and calls this method again for the same index.
                if (error != null)
                {
                    if (error.code == "0001")//Files are not in device, download failed and it's offline
                    {
                        startSignage();
                    }
                    else
                    {
                        lblDownload.Content = "Failed to connect server, retrying";
                        currentPositionFileDownloading--;
                        downloadNextFile();
                    }


                    return;
                }
                using (var myWebClient = new WebClient())
                {
                    // The TLS setting is process-wide, so it also applies to later requests made
                    // through the same API.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;

                    // The file is saved under the remote file's name; on success, the completion
                    // handler renames it.
                    var localFilename = NorvaLixConfig.LOCAL_DIRECTORY + Path.GetFileName(filesToDownload[currentPositionFileDownloading]);


                    Console.WriteLine("URL: " + filesToDownload[currentPositionFileDownloading]);
                    // The handlers receive only the WebClient as sender, so the query string
                    // carries the position, URL and name they need to find which file an event
                    // belongs to.
                    myWebClient.QueryString.Add("position", currentPositionFileDownloading.ToString());

                    myWebClient.QueryString.Add("remote_url", filesToDownload[currentPositionFileDownloading]);

                    myWebClient.QueryString.Add("filename", Path.GetFileName(filesToDownload[currentPositionFileDownloading]));


                    Console.WriteLine("REFRESH DOWNLOAD FIRED");
                    myWebClient.DownloadFileCompleted += DownloadFileCompleted_Handler;
                    myWebClient.DownloadProgressChanged += DownloadFileProgressChanged_Handler;

                    downloadTimeoutCheckTimer = new System.Timers.Timer();
                    // Runs once a second. A change in bytes received resets the stall count; an
                    // unchanged value increments it.
                    ElapsedEventHandler handler = (s, ev) =>
                    {

                        if (previousBytesReceivedProgress == currentBytesReceivedProgress)
                        {
                            numOfSecondDownloadStuckInSameProgress++;
                        }
                        else
                        {
                            previousBytesReceivedProgress = currentBytesReceivedProgress;
                            numOfSecondDownloadStuckInSameProgress = 0;
                        }

                        // The test is for exactly 60, so the cancel fires once per stall streak,
                        // about a minute without progress. The cancelled completion then deletes
                        // the partial file and retries the same file.
                        if (numOfSecondDownloadStuckInSameProgress == 60)
                        {
                            // Elapsed runs off the UI thread, so the cancel is marshalled to the
                            // dispatcher.
                            this.Dispatcher.Invoke(() =>
                            {
                                myWebClient.CancelAsync();
                            });
                        }

                        Console.WriteLine("PREVIOUS PROGRESS: " + previousBytesReceivedProgress + ", CURRENT: " + currentBytesReceivedProgress + ", NUM OF STUCK: " + numOfSecondDownloadStuckInSameProgress);
                    };


                    downloadTimeoutCheckTimer.Elapsed += handler;
                    downloadTimeoutCheckTimer.Interval = 1000;
                    downloadTimeoutCheckTimer.Enabled = true;
                    downloadTimeoutCheckTimer.Start();

                    myWebClient.DownloadFileAsync(new Uri(filesToDownload[currentPositionFileDownloading]), localFilename);
                }
            }
            else
            {
                finishDownload();
            }
        }
        /// <summary>
        /// Updates the label, byte counts and progress bar, and feeds currentBytesReceivedProgress
        /// to the watchdog. The stored position is zero-based, so position 0 of 3 shows as "file 1
        /// / 3".
        /// </summary>
        private void DownloadFileProgressChanged_Handler(object sender, DownloadProgressChangedEventArgs e)
        {
            WebClient myWebClient = (WebClient)sender;
            int position = int.Parse(myWebClient.QueryString["position"]);
            position++;


            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                lblDownload.Content = "Downloading " + dictTypeOfRemoteFiles[myWebClient.QueryString["remote_url"]] + " file " + (position) + " / " + filesToDownload.Count + " files";
                lblDownloadByteStatus.Content = UtilityHelper.FormatBytes(e.BytesReceived) + " of " + UtilityHelper.FormatBytes(e.TotalBytesToReceive);
                currentBytesReceivedProgress = e.BytesReceived;
                progressBarDownloading.Value = e.ProgressPercentage;
            }));
        }

        /// <summary>
        /// Tells the server the download task is done and then starts signage. On error it calls
        /// itself again at once until the server answers.
        /// </summary>
        private async void finishDownload()
        {
            lblDownload.Content = "Notifying server to finishing download task";

            var task = NorvaLix.Models.Player.notifyFinishDownloadCampaign(dictCampaignFiles);

            var error = await task;

            if (error != null)
            {
                lblDownload.Content = "Failed to connect server, retrying";

                finishDownload();
                return;
            }

            lblDownload.Content = "Download completed! Starting signage";

            Console.WriteLine("4 CAMPAIGN DATA: " + NorvaLixConfig.CURRENT_CAMPAIGN_DATA);

            startSignage();
        }

        /// <summary>
        /// Uses the position stored in the query string rather than currentPositionFileDownloading
        /// to identify the finished file.
        /// </summary>
        private void DownloadFileCompleted_Handler(object sender, AsyncCompletedEventArgs e)
        {
            WebClient myWebClient = (WebClient)sender;
            int position = int.Parse(myWebClient.QueryString["position"]);

            Console.WriteLine("COMPLETED DOWNLOAD HANDLER");

            var localFilename = NorvaLixConfig.LOCAL_DIRECTORY + Path.GetFileName(filesToDownload[position]);

            // Both a failure and a cancel, including a watchdog cancel, take this path: the
            // partial file is deleted, and an IOException during the delete is only logged.
            if (e.Cancelled || e.Error != null)
            {
                Console.WriteLine("DOWNLOAD FAILED");

                myWebClient.CancelAsync();

                //attempt to delete current corrupted file
                try
                {
                    if (File.Exists(localFilename))
                    {
                        File.Delete(localFilename);
                    }
                }
                catch (IOException ioExp)
                {
                    Console.WriteLine(ioExp.ToString());
                }

                // Steps back so that downloadNextFile, which increments first, retries the same
                // file. For example, a failure at position 2 sets it to 1, and the next call moves
                // back to 2.
                currentPositionFileDownloading--;
                downloadNextFile();
            }
            else
            {
                // A successful file is renamed to 15 random characters plus the original
                // extension, for example "clip.mp4" becomes a random name ending in ".mp4". The
                // cache entry then maps the remote URL to that new name.
                String randomString = UtilityHelper.RandomString(15);
                String extension = Path.GetExtension(filesToDownload[position]);

                var fileName = randomString + extension;
                File.Move(localFilename, NorvaLixConfig.LOCAL_DIRECTORY + fileName);

                //Add the download cache, then start the next file download
                NorvaLixConfig.addNewDownloadCache(filesToDownload[position], fileName);

                downloadNextFile();
            }
        }

        /// <summary>
        /// Stops the watchdog and deletes cached files no longer in use, then opens the signage
        /// window. When IS_THEMALL_CASE is set, it opens the window after a five-second delay.
        /// </summary>
        private void startSignage()
        {
            if (downloadTimeoutCheckTimer != null)
            {
                downloadTimeoutCheckTimer.Stop();
                downloadTimeoutCheckTimer.Dispose();
                downloadTimeoutCheckTimer.Enabled = false;
            }

            totalStart++;

            Console.WriteLine("START SIGNAGE: " + totalStart);

            GC.Collect();
            GC.WaitForPendingFinalizers();

            // dictActiveFiles stays null until getCampaign rebuilds it, so an offline start from
            // rootWindow_Loaded deletes nothing. The list is also left untouched whenever no
            // collection ran.
            if (dictCachedFile != null && dictActiveFiles != null)
            {

                foreach (KeyValuePair<string, string> kvp in dictCachedFile)
                {
                    var path = NorvaLixConfig.LOCAL_DIRECTORY + kvp.Value;

                    // A cached file is kept only if the current schedule marked its key; otherwise
                    // both the file and its cache entry are removed.
                    if (!dictActiveFiles.ContainsKey(kvp.Key))
                    {
                        try
                        {
                            if (File.Exists(path))
                            {
                                File.Delete(path);
                            }
                            NorvaLixConfig.DeleteDownloadCache(kvp.Key);
                        }
                        catch (IOException ioExp)
                        {
                            Console.WriteLine(ioExp.ToString());
                        }
                    }
                }
            }

            if (NorvaLixConfig.IS_THEMALL_CASE == true)
            {
                // A one-shot five-second timer (AutoReset false) whose Elapsed event runs off the
                // UI thread.
                System.Timers.Timer delayNavigateTimer = new System.Timers.Timer(5000);
                delayNavigateTimer.Elapsed += OnDelayFinished;
                delayNavigateTimer.AutoReset = false;
                delayNavigateTimer.Enabled = true;
            }
            else
            {
                openSignageWindow();
            }
        }

        /// <summary>
        /// Marshals the delayed window opening onto the UI thread, since the timer callback cannot
        /// create WPF windows.
        /// </summary>
        private void OnDelayFinished(Object source, ElapsedEventArgs e)
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                openSignageWindow();
            }));
        }

        /// <summary>
        /// Shows SignageWindow and then closes this window. This window closes even when showing
        /// the signage window throws InvalidOperationException, whose message is shown in a box.
        /// </summary>
        private void openSignageWindow()
        {
            try
            {
                SignageWindow signageWindow = new SignageWindow();
                signageWindow.Show();
            }
            catch (InvalidOperationException exc)
            {
                MessageBox.Show("NorvaLix: " + exc.Message);
                Console.WriteLine("ERROR: " + exc.Message);
            }

            this.Close();

        }

        /// <summary>
        /// True only when the remote file key is present in dictCachedFile.
        /// </summary>
        private bool isExistsInCache(string remoteFile)
        {
            if (dictCachedFile.ContainsKey(remoteFile))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Checks the main campaign and then each entry of link_campaigns, all with the same flag.
        /// The main campaign goes first, so its uuid's file list is recorded first.
        /// </summary>
        private void collectCampaignResourceFiles(JsonObject mainCampaign, bool isForceDownload = false)
        {
            List<JsonObject> jsonObjectList = new List<JsonObject>();

            Console.WriteLine(mainCampaign.ToString());
            jsonObjectList.Add(mainCampaign);

            if (mainCampaign.ContainsKey("link_campaigns"))
            {
                for (var currentPlaylist = 0; currentPlaylist < mainCampaign["link_campaigns"].Count; currentPlaylist++)
                {
                    jsonObjectList.Add(mainCampaign["link_campaigns"][currentPlaylist] as JsonObject);
                }
            }
            JsonObject[] jsonObjects = jsonObjectList.ToArray();

            Console.WriteLine("TOTAL CAMPAIGNS: " + jsonObjects.Length);

            for (var i = 0; i < jsonObjects.Length; i++)
            {
                checkCampaignFiles(jsonObjects[i], isForceDownload);
            }
        }

        /// <summary>
        /// Finds the first advance or schedule entry marked permanent and stops there. If that
        /// entry's start date-time has passed and its campaign differs from the default one, the
        /// default is replaced with it and the changed data is passed to updateCampaignData. A
        /// permanent entry that has not started yet changes nothing.
        /// </summary>
        private void checkAdvancedPermanentCampaign()
        {
            JsonObject defaultCampaign = null;
            JsonObject permanentCampaign = null;

            JsonValue myJsonValue = JsonValue.Parse(NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
            JsonObject campaignDataJsonObject = myJsonValue as JsonObject;

            var totalAdvanceAndScheduleCampaign = campaignDataJsonObject["data"]["advance_and_schedule_campaigns"].Count;

            for (int currentAdvanceAndScheduleCampaign = 0; currentAdvanceAndScheduleCampaign < totalAdvanceAndScheduleCampaign; currentAdvanceAndScheduleCampaign++)
            {
                if ((int)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentAdvanceAndScheduleCampaign]["is_permanent"] == (int)AppLogic.ScheduledCampaign.IS_DEFAULT_CAMPAIGN.YES)
                {
                    DateTime now = DateTime.Now;

                    string strCurrentDateTime = (string)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentAdvanceAndScheduleCampaign]["startdate"] + " " + (string)campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentAdvanceAndScheduleCampaign]["starttime"];
                    DateTime objCurrentDateTime = DateTime.ParseExact(strCurrentDateTime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));

                    // Compares the full current time, seconds included, with a start that has
                    // minute precision, so the entry counts as started from its start minute
                    // onward.
                    if (DateTime.Compare(now, objCurrentDateTime) >= 0)
                    {
                        defaultCampaign = campaignDataJsonObject["data"]["campaign"] as JsonObject;
                        permanentCampaign = campaignDataJsonObject["data"]["advance_and_schedule_campaigns"][currentAdvanceAndScheduleCampaign]["campaign"] as JsonObject;

                        //checking for default playlist and permanent playlist equals or not?, if not then set campaign content to advance campaign content
                        if (defaultCampaign.ToString() != permanentCampaign.ToString())
                        {
                            campaignDataJsonObject["data"]["campaign"] = permanentCampaign;
                            NorvaLixConfig.updateCampaignData(campaignDataJsonObject.ToString());
                        }
                    }
                    break;
                }
            }

        }



        /// <summary>
        /// Shows the loading indicator. It starts registration when business, player or access
        /// token is missing; otherwise it fetches the campaign when online, or plays the cached
        /// campaign when offline.
        /// </summary>
        private void rootWindow_Loaded(object sender, RoutedEventArgs e)
        {
            gridDownloadInfo.Visibility = Visibility.Hidden;

            loadingIndicator.Visibility = Visibility.Visible;
            gridDeviceIDVerification.Visibility = Visibility.Hidden;

            if (NorvaLixConfig.business == null || NorvaLixConfig.player == null || NorvaLixConfig.ACCESS_TOKEN == "")
            {
                getDeviceID();
            }
            else
            {
                if (NorvaLixConfig.IsConnectingToInternet() == true)
                {
                    getCampaign();
                }
                else
                {
                    Console.WriteLine("1 CAMPAIGN DATA: " + NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
                    startSignage();
                }
            }

        }

        /// <summary>
        /// An empty ID box requests a new ID instead of verifying.
        /// </summary>
        private void verifyDeviceID_Click(object sender, RoutedEventArgs e)
        {
            if (txtDeviceID.Text == "")
            {
                getDeviceID();
            }
            else
                verifyDeviceID();
        }

        private void DoSizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        }

        /// <summary>
        /// Right-click asks for confirmation and quits the whole application on Yes.
        /// </summary>
        private void mouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {

            MessageBoxResult result = System.Windows.MessageBox.Show("Do you want to close this application?", "Exit an application", MessageBoxButton.YesNo, MessageBoxImage.Exclamation);

            if (result == MessageBoxResult.Yes)
            {
                Application.Current.Shutdown();
            }

        }





        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// A null name tells WPF bindings that all properties changed.
        /// </summary>
        private void OnPropertyChanged(string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        /// <summary>
        /// Hands the current collections to ResourceFileHelper and replaces the fields with the
        /// ones it returns, so the fields may point to new objects after each call. The file list
        /// is stored only under a campaign uuid not seen before.
        /// </summary>
        private void checkCampaignFiles(JsonObject targetCampaign, bool isCheckLocalFile)
        {
            var campaignFileResource = ResourceFileHelper.checkCampaignFiles(targetCampaign, dictCachedFile, isCheckLocalFile, dictTypeOfRemoteFiles, dictActiveFiles, filesToDownload);

            dictActiveFiles = campaignFileResource.dictActiveFiles;
            dictTypeOfRemoteFiles = campaignFileResource.dictTypeOfRemoteFiles;
            filesToDownload = campaignFileResource.filesToDownload;

            //Only insert campaign from normal campaign if not exists
            if (!dictCampaignFiles.ContainsKey(campaignFileResource.campaign_uuid))
            {
                dictCampaignFiles.Add(campaignFileResource.campaign_uuid, campaignFileResource.fileList);
            }
        }

        /// <summary>
        /// Shows the loading indicator before requesting an ID; getDeviceID hides it when the
        /// server answers.
        /// </summary>
        private void btnGetDeviceID_Click(object sender, RoutedEventArgs e)
        {
            loadingIndicator.Visibility = Visibility.Visible;
            getDeviceID();
        }
    }


}
