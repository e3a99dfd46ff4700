/*
 * Plays a scheduled signage campaign in a WPF window that is driven by timers. The constructor
 * parses the stored campaign data. It reads the ad-report settings, the box config and the player
 * config, and applies a permanent campaign that has come due. startShow renders the current layout
 * and starts a one-second tick, an optional one-minute ad report and an hourly schedule check. On
 * each new minute, the tick swaps in a changed campaign and checks standby hours, shutdown and
 * restart times and timed audio, and on every tick it then handles user idle time and the layout
 * and block timelines. Timer callbacks run off the UI thread and reach the window through the
 * dispatcher. Standby, and the case where there is no campaign, replace this window with another
 * and close it.
 */
using NorvaLix.AppLogic;
using NorvaLix.Helpers;
using NorvaLix.Models;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Data.SqlClient;
using System.Diagnostics;
using System.Json;
using System.Runtime.InteropServices;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;
using System.Windows.Threading;
using System.Windows.Input;

namespace NorvaLix
{
    /// <summary>
    /// The signage window: its fields, constructor, once-a-second tick and standby check. It has
    /// no XAML.
    /// </summary>
    public partial class SignageWindow : Window
    {
        /// <summary>
        /// Maps each remote resource URL to its cached file name, which is appended to
        /// NorvaLixConfig.LOCAL_DIRECTORY for playback. It is filled at the end of the constructor
        /// and is read only after isExistsInCache has accepted the URL.
        /// </summary>
        Dictionary<String, String> cachedDownloadFile; 
        // Built by the hand-written InitializeComponent: the window has no XAML.
        private bool _contentLoaded;
        private Window rootWindow;
        private Grid rootGrid;
        private Canvas myGrid;
        private JsonObject currentCampaign;
        /// <summary>
        /// Index into currentCampaign["layouts"], used to find the inserted audios of the layout in
        /// play; a campaign switch or refresh sets it back to 0.
        /// </summary>
        private int layoutIndex;
        /// <summary>
        /// One-second tick that runs DoNorvalix; a campaign switch disposes it and creates a new
        /// one rather than reusing it.
        /// </summary>
        private System.Timers.Timer myTimer = null;
        private System.Timers.Timer idleToAnotherSoftwareTimer = null;
        private System.Timers.Timer adsReportTimer = null;
        private System.Timers.Timer updateScheduleCampaignTimer = null;
        private System.Json.JsonObject myJsonObject;
        private System.Diagnostics.Process objAnotherSoftwareProcess = null;
        private System.Timers.Timer screenMonitoringTimer = null;
        /// <summary>
        /// Name of the external program's process; switchToNorvaLix kills every running process
        /// with this name and then clears it.
        /// </summary>
        private String currentProcessName = null;
        private int totalScreen = 0;
        private MediaPlayer myMediaPlayer = null;
        /// <summary>
        /// Set together with currentCampaign by the constructor and by
        /// forceChangeCurrentCampaignMain; the minute check compares its JSON text with
        /// GetCurrentCampaign's and switches when they differ.
        /// </summary>
        private JsonObject currentCampaignMain = null;
        [DllImport("user32.dll")]
        public static extern void SwitchToThisWindow(IntPtr hWnd, bool turnon);
        private List<NorvaLix.Models.HistoryCampaign> campaignStacks = new List<NorvaLix.Models.HistoryCampaign>();
        private double screenRatioWidth = 0;
        private double screenRatioHeight = 0;
        private string screenType = "";

        private long lastInteractiveTimestamp;
        /// <summary>
        /// Wall-clock second (0-59) at which startShow ran. Until then it is -1, which no DateTime
        /// second equals, so the per-minute poll cannot fire before the show starts.
        /// </summary>
        private int secondStartStamp = -1;
        /// <summary>
        /// Minute last handled by the once-a-minute block; startShow sets it to the current minute,
        /// so the block first runs when the minute next changes.
        /// </summary>
        private int minuteCheckStamp = -1;
        private Dictionary<string, int> dictCumulativeLayout = new Dictionary<string, int>();
        private Dictionary<string, int> dictCurrentCumulativeOfBlock = new Dictionary<string, int>();
        private Dictionary<string, int> dictCurrentTimelineOfBlock = new Dictionary<string, int>();
        private Dictionary<string, int> dictCumulativeTimeline = new Dictionary<string, int>();
        private Dictionary<string, string> dictDynamicQRTimelineOfBlock = new Dictionary<string, string>();
        /// <summary>
        /// Ticks since the current campaign was started or refreshed; each DoNorvalix call adds
        /// one, and a campaign switch or refresh sets it back to 0.
        /// </summary>
        private int cumulativeSecond = 0;
        private JsonObject configObject;
        /// <summary>
        /// Idle limit in seconds, compared each tick with the idle time from IdleTimeDetector; a
        /// value of 0 or less turns the idle check off.
        /// </summary>
        private int currentIdleInteractiveDuration = 0;
        /// <summary>
        /// Action taken when the idle limit is reached: "previous", "home", or a JSON text whose
        /// content field is passed to findLinkCampaign.
        /// </summary>
        private string currentIdleInteractiveAction = "home";
        /// <summary>
        /// Starts as an empty object, so the ContainsKey checks simply find nothing when no player
        /// config is parsed.
        /// </summary>
        private JsonObject playerConfigObject = new JsonObject();
        private bool isRetryingDownload = false;
        private int failedAttemptsOfFile = 0;

        //Download queue.
        List<string> filesToDownload;
        Dictionary<string, List<string>> dictCampaignFiles;
        Dictionary<string, string> dictTypeOfRemoteFiles;
        private const int ENUM_CURRENT_SETTINGS = -1;
        /// <summary>
        /// Set to -1 whenever an inserted audio takes over the shared MediaPlayer.
        /// </summary>
        private int currentAudioIndexPlaying = -1;
        private int currentPositionFileDownloading = -1;

        [DllImport("user32.dll")]
        public static extern bool EnumDisplaySettings(
                string lpszDeviceName,
                int iModeNum,
                ref DEVMODE lpDevMode);

        /// <summary>
        /// Reads the stored campaign JSON once and copies its ad-report settings into
        /// NorvaLixConfig. Without a data.campaign key it hands over to MainWindow. Otherwise it
        /// takes the current campaign, parses the box and player configs, applies a due permanent
        /// campaign and loads the cache map. Rendering and timers are left to startShow.
        /// </summary>
        public SignageWindow()
        {
            this.InitializeComponent();

            Console.WriteLine("CONSTRUCTION FIRE");
            // This sets only the initial Topmost value; switchToNorvaLix later leaves Topmost
            // false.
            if (NorvaLixConfig.player.program_on_top == (int)RemoteConfig.program_on_top.ENABLE)
            {
                Console.WriteLine("PROGRAM ON TOP");
                this.Topmost = true;
            }
            else
            {
                Console.WriteLine("PROGRAM NOT ON TOP");
            }

            this.Title = "Digital Signage";
            // The stored text is parsed each time a window is built; text that does not parse
            // throws out of the constructor.
            JsonValue myData = JsonObject.Parse(NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
            myJsonObject = myData as JsonObject;
            if (NorvaLixConfig.player.hidden_cursor == (int)RemoteConfig.HIDDEN_CURSOR.ON)
            {
                this.Cursor = Cursors.None;
            }
            // The indexers throw when a key is missing, so data must carry enable_ads_report,
            // ads_report_server and ads_report_api_key even when reporting is off.
            NorvaLixConfig.isEnableAdsReport = (int)myJsonObject["data"]["enable_ads_report"];
            NorvaLixConfig.adsReportServer = (string)myJsonObject["data"]["ads_report_server"];
            NorvaLixConfig.adsReportAPIKey = (string)myJsonObject["data"]["ads_report_api_key"];
            //Check if no campaign now -> redirect to main page
            if (!((JsonObject)myJsonObject["data"]).ContainsKey("campaign"))
            {
                Console.WriteLine("OPEN MAIN WINDOWS AT SignageWindow");
                openMainWindow();
            }
            else
            {
                //Check config box
                this.currentCampaign = GetCurrentCampaign();
                this.currentCampaignMain = this.currentCampaign;
                string configObjectStr = myJsonObject["data"]["config"].ToString().Replace("\\", ""); ;
                //Trim the double quote from and end
                configObjectStr = configObjectStr.Substring(1, configObjectStr.Length - 2);
                // data.config holds the config as a JSON string, so its text form is quoted and
                // escaped. Removing the backslashes and the outer quotes gives the object text;
                // for example "{\"a\":1}" becomes {"a":1}. If parsing then fails, for instance
                // because the value was stored as an object and lost its braces to the trim,
                // configObject is left empty.
                try
                {
                    JsonValue tempValue = JsonValue.Parse(configObjectStr);
                    this.configObject = tempValue as JsonObject;
                }
                catch (Exception ex)
                {
                    ex.Message.ToString();
                    this.configObject = new JsonObject();
                }
                //Player config
                if (NorvaLixConfig.player.config != null)
                {
                    // Only backslashes are removed here and no quotes are trimmed. If parsing
                    // throws, playerConfigObject keeps its empty initial object, and the standby
                    // checks do nothing.
                    string tempString = NorvaLixConfig.player.config.ToString().Replace("\\", "");

                    //Standby activity
                    try
                    {
                        Console.WriteLine("PLAYER CONFIG STR: " + tempString);
                        JsonValue tempValue = JsonValue.Parse(tempString);
                        // An "as" cast gives null when the text parses to a non-object value.
                        // playerConfigObject would then be null and the ContainsKey calls in
                        // DoNorvalix would throw.
                        this.playerConfigObject = tempValue as JsonObject;
                        Console.WriteLine("PLAYER CONFIG FOUND");
                    }
                    catch (Exception ex)
                    {
                        ex.Message.ToString();
                        Console.WriteLine("PLAYER CONFIG NOT FOUND");
                    }
                }
                //Default campaign
                checkAndUpdateDefaultCampaign();
                //Get list resources file cached
                this.cachedDownloadFile = NorvaLixConfig.GetAllCachedResourceFiles();
            }
        }
        /// <summary>
        /// Hands the screen back from the external program. It stops the idle and ad-report timers,
        /// kills the external program's processes by name, then shows, restores and activates this
        /// window. It must run on the UI thread, which is why the idle callback dispatches to it.
        /// Ad reporting stays stopped until startShow creates a new timer.
        /// </summary>
        void switchToNorvaLix()
        {
            if (idleToAnotherSoftwareTimer != null)
            {
                idleToAnotherSoftwareTimer.Dispose();
                idleToAnotherSoftwareTimer = null;
            }
            if (adsReportTimer != null)
            {
                adsReportTimer.Dispose();
                adsReportTimer = null;
            }
            if (currentProcessName != null)
            {
                // Every running process with that name is killed, whichever program started it.
                Process[] otherSoftwareProcesses = System.Diagnostics.Process.GetProcessesByName(currentProcessName);
                foreach (Process process in otherSoftwareProcesses)
                {
                    process.Kill();
                }
            }
            objAnotherSoftwareProcess = null;
            currentProcessName = null;
            // Brings forward every process named "norvalix", which can include this one, before
            // this window is shown and activated.
            Process[] processes = System.Diagnostics.Process.GetProcessesByName("norvalix");
            foreach (Process process in processes)
            {
                Console.WriteLine("PROCESS NAME: " + process.ProcessName);
                SwitchToThisWindow(process.MainWindowHandle, true);
            }
            if (!this.IsVisible)
            {
                Show();
            }
            if (WindowState == WindowState.Minimized)
            {

                WindowState = WindowState.Normal;
            }
            this.Activate();
            // Turning Topmost on and straight off raises the window above the others once without
            // keeping it on top, whatever the constructor set.
            this.Topmost = true;
            this.Topmost = false;
            this.Focus();
        }

        /// <summary>
        /// Replaces this window with MainWindow, but only when NorvaLixConfig reports an internet
        /// connection; offline, the call does nothing and this window stays open.
        /// </summary>
        public void openMainWindow()
        {
            if (!NorvaLixConfig.IsConnectingToInternet())
            {
            }
            else
            {
                Console.WriteLine("OPEN MAIN WINDOW FUNCTION FIRE");
                // Dispatcher.Invoke runs the swap on the UI thread and blocks the caller until it
                // finishes, so the method can also be called from timer threads.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                () =>
                {
                    myGrid.Children.Clear();
                    Console.WriteLine("NOT FOUND WEB BROWSER3");
                    // The grid's children are cleared before the forced collection and the
                    // finalizer wait run, and both happen before the new window is built.
                    System.GC.Collect();
                    System.GC.WaitForPendingFinalizers();
                    var win = new MainWindow();
                    win.Show();
                    //Close current window.
                    this.Close();
                }));
            }
        }

        /// <summary>
        /// Starts playback. It checks standby first, then records the second and minute stamps,
        /// sizes the grid, renders the layout and starts the timers. The stamps are set before
        /// myTimer starts because DoNorvalix reads them on its first tick.
        /// </summary>
        private void startShow()
        {
            _checkStandbyDuration();
            // Outside the active time the window has been replaced by StandbyWindow.
            if (!IsVisible) return;
            this.secondStartStamp = DateTime.Now.Second;
            this.minuteCheckStamp = DateTime.Now.Minute;
            initMyGridSize();
            renderLayout();
            // System.Timers.Timer fires on a thread-pool thread, so DoNorvalix runs off the UI
            // thread and has to dispatch any UI work.
            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += new ElapsedEventHandler(DoNorvalix);
            myTimer.Interval = 1000;
            myTimer.Enabled = true;
            // The ad-report timer exists only when the campaign data enabled reporting; the
            // constructor read that flag.
            if (NorvaLixConfig.isEnableAdsReport == 1)
            {
                adsReportTimer = new System.Timers.Timer();
                adsReportTimer.Elapsed += new ElapsedEventHandler(TrackingAds);
                adsReportTimer.Interval = 60000;
                adsReportTimer.Enabled = true;
            }
            // Hourly schedule check, disposed when the window closes.
            updateScheduleCampaignTimer = new System.Timers.Timer(3600000);
            updateScheduleCampaignTimer.Elapsed += new ElapsedEventHandler(checkScheduleCampaign);
            updateScheduleCampaignTimer.AutoReset = true;
            updateScheduleCampaignTimer.Enabled = true;
        }

        /// <summary>
        /// Switches to the campaign the schedule now selects. It saves the cumulative counters
        /// through KeepDictCumulative, restarts from layout 0 through RefreshCampaign and starts a
        /// fresh one-second timer. It is called from inside DoNorvalix, which returns straight
        /// after, so the handler of the disposed timer ends its tick there.
        /// </summary>
        private void forceChangeCurrentCampaignMain(JsonObject newCurrentCampaign)
        {
            this.currentCampaign = newCurrentCampaign;
            currentCampaignMain = this.currentCampaign;
            // The old tick timer is disposed before a new one is created, so two DoNorvalix
            // handlers never count cumulativeSecond together.
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }
            KeepDictCumulative();
            cumulativeSecond = 0;
            layoutIndex = 0;
            RefreshCampaign();
            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += new ElapsedEventHandler(DoNorvalix);
            myTimer.Interval = 1000;
            myTimer.Enabled = true;
        }

        /// <summary>
        /// Returns the screen to this window once input has been idle for idleCompare minutes; for
        /// example, idleCompare 5 needs 300 seconds. The switch is dispatched because this runs on
        /// a timer thread.
        /// </summary>
        private void checkUninteractiveFromAnotherSoftwareIdleTime(System.Object source, ElapsedEventArgs e, int idleCompare)
        {
            var _idleTimeInfo = IdleTimeDetector.GetIdleTimeInfo();
            Console.WriteLine("IDLE TIME: " + _idleTimeInfo.IdleTime.TotalSeconds.ToString() + ", COMPARE TO: " + (idleCompare * 60).ToString());
            if (_idleTimeInfo.IdleTime.TotalSeconds >= (idleCompare * 60))
            {
                this.Dispatcher.Invoke(new Action(
                () =>
                {
                    switchToNorvaLix();
                }));
            }
        }

        /// <summary>
        /// Once a minute, this awaits Player.trackingAds. A reply with an error leaves the local
        /// records as they are; otherwise the reply's lastID goes to
        /// AdsDisplayReport.removeCurrentAndBefore. Because the handler is async void, the timer
        /// does not wait for the request, so a slow reply can overlap the next call.
        /// </summary>
        private async void TrackingAds(System.Object source, ElapsedEventArgs e)
        {
            Task<Models.RESTResponse.AdsTrackingResp> task = Player.trackingAds();
            Models.RESTResponse.AdsTrackingResp adsTrackingResp = await task;
            if (adsTrackingResp.error != null) return;
            AdsDisplayReport.removeCurrentAndBefore(adsTrackingResp.lastID);
        }

        /// <summary>
        /// Runs every second on a timer thread, and the order of its steps matters. The minute
        /// block may switch campaigns and return, and the idle check may act and return. Only a
        /// tick that passes both reaches the layout and block timeline checks.
        /// </summary>
        private void DoNorvalix(System.Object source, ElapsedEventArgs e)
        {
            // Counted before any early return, so every tick adds one; a tick that switches
            // campaign then resets it to 0.
            cumulativeSecond++;
            // Runs once a minute, on the wall-clock second at which startShow ran, so the minute
            // poll is offset from the once-a-minute checks below. Example: if the show started at
            // 10:15:37, the poll fires at :37 of every minute.
            if(DateTime.Now.Second == secondStartStamp)// Fix bug loosing segment when each layout refresh
            {
                // Task.Run keeps this poll off the timer thread so it does not delay the tick; the
                // task is not awaited.
                Task.Run(() => GetCampaignEveryMinute());
            }
            // Once-a-minute block, run on the first tick of each new minute (second zero, or the
            // next second when the timer drifts past it).
            if (DateTime.Now.Minute != minuteCheckStamp) {
                minuteCheckStamp = DateTime.Now.Minute;
                // The campaigns are compared as serialized JSON text, so any difference in that
                // text counts as a new campaign.
                JsonObject newCurrentCampaign = GetCurrentCampaign();
                if (currentCampaignMain.ToString() != newCurrentCampaign.ToString())
                {
                    forceChangeCurrentCampaignMain(newCurrentCampaign);
                    return;
                }
                
                // If standby starts here, this window closes, but the tick still goes on to the
                // shutdown, restart and audio checks below.
                if (playerConfigObject.ContainsKey("standby_policy") && playerConfigObject.ContainsKey("standby_duration") && playerConfigObject["standby_duration"]!=null)
                {
                    _checkStandbyDuration();
                }
                //Shutdown and restart
                Console.WriteLine("SHUTDOWN TIME: " + NorvaLixConfig.player.shutdown_time);
                // null, "-1" or an empty string turns the shutdown off. Any other value must be
                // "H:mm"; a non-numeric part makes int.Parse throw inside the timer callback.
                if (NorvaLixConfig.player.shutdown_time != null && NorvaLixConfig.player.shutdown_time != "-1" && NorvaLixConfig.player.shutdown_time != "")
                {
                    string[] arrayTime = NorvaLixConfig.player.shutdown_time.Split(':');
                    if (arrayTime.Length == 2)
                    {
                        int hour = int.Parse(arrayTime[0]);
                        int minute = int.Parse(arrayTime[1]);
                        // The match is by hour and minute only, and the block runs once a minute,
                        // so it fires at most once per matching minute.
                        if (DateTime.Now.Hour == hour && DateTime.Now.Minute ==  minute)
                        {
                            // -s shuts the machine down, -t 0 removes the delay and -f forces
                            // running applications to close.
                            System.Diagnostics.Process.Start("Shutdown", "-t 0 -s -f");
                        }
                    }
                }
                // daily_restart uses the same off values as shutdown_time. Otherwise it is either
                // a JSON array of "H:mm" strings, each tried in turn, or a single such string.
                if (NorvaLixConfig.player.daily_restart != null && NorvaLixConfig.player.daily_restart != "-1" && NorvaLixConfig.player.daily_restart != "")
                {
                    if (UtilityHelper.isValidJson(NorvaLixConfig.player.daily_restart))
                    {
                        JsonArray schedules = (JsonArray)JsonValue.Parse(NorvaLixConfig.player.daily_restart);
                        for(int i =0; i < schedules.Count; i++)
                        {
                            Console.WriteLine("MULTI RESTART AT: " + (string)schedules[i]);
                            _tryRestart((string)schedules[i]);
                        }

                    }
                    else
                    {
                        Console.WriteLine("RESTART AT: " + NorvaLixConfig.player.daily_restart);
                        _tryRestart(NorvaLixConfig.player.daily_restart);
                    }
                }
                
                //Check insert audio object and play
                if (currentCampaign["layouts"][layoutIndex].ContainsKey("inserted_audios"))
                {
                    int insertedAudioCount = currentCampaign["layouts"][layoutIndex]["inserted_audios"].Count;
                    string currentTime = DateTime.Now.ToString("HH:mm");
                    for (int i = 0; i < insertedAudioCount; i++)
                    {
                        // The match is an exact text comparison with the zero-padded current time.
                        // For example, "08:05" plays at 8:05, but "8:05" never matches.
                        if(currentTime == (string)currentCampaign["layouts"][layoutIndex]["inserted_audios"][i]["time"])
                        {
                            string remoteURL = (string)currentCampaign["layouts"][layoutIndex]["inserted_audios"][i]["src"];
                            // An audio that is not yet cached is skipped, and it cannot match
                            // again until its time comes round again.
                            if (isExistsInCache(remoteURL))
                            {
                                System.Windows.Application.Current.Dispatcher.Invoke(new Action(
                                    () =>
                                    {
                                        // The existing player is stopped and closed before being
                                        // reused, so only one inserted audio plays at a time, and
                                        // its one end handler goes back to the layout's audio,
                                        // whichever audio made the player.
                                        if (myMediaPlayer != null)
                                        {
                                            myMediaPlayer.Stop();
                                            myMediaPlayer.Close();
                                        }
                                        if (myMediaPlayer == null)
                                        {
                                            myMediaPlayer = new MediaPlayer();
                                        }
                                        myMediaPlayer.MediaEnded -= MyMediaPlayer_MediaEnded;
                                        myMediaPlayer.MediaEnded -= LayoutAudio_MediaEnded;
                                        myMediaPlayer.MediaEnded += LayoutAudio_MediaEnded;
                                        // The path is LOCAL_DIRECTORY followed by the cached file
                                        // name, and it must be absolute for the UriKind.Absolute
                                        // Uri.
                                        String audioFileName = NorvaLixConfig.LOCAL_DIRECTORY + this.cachedDownloadFile[remoteURL];
                                        myMediaPlayer.Open(new Uri(audioFileName, UriKind.Absolute));
                                        myMediaPlayer.Play();
                                        currentAudioIndexPlaying = -1;
                                    }));
                            }
                            
                        }
                    }
                }
            }
            //Check idle

            if (this.currentIdleInteractiveDuration > 0)
            {
                // The idle time from IdleTimeDetector is compared in seconds; for example, a
                // duration of 120 acts once 120 seconds have passed without input.
                var _idleTimeInfo = IdleTimeDetector.GetIdleTimeInfo();
                Console.WriteLine("IDLE TIME: " + _idleTimeInfo.IdleTime.TotalSeconds.ToString() + ", COMPARE TO: " + this.currentIdleInteractiveDuration.ToString());
                if (_idleTimeInfo.IdleTime.TotalSeconds >= this.currentIdleInteractiveDuration)
                {
                    if (this.currentIdleInteractiveAction == "previous")
                    {
                        this.openPreviousCampaign();
                    }
                    else if (this.currentIdleInteractiveAction == "home")
                    {
                        this.openHomeCampaign();
                    }
                    else
                    {
                        try
                        {
                            // Any other action is read as JSON with a content field, whose string
                            // form goes to findLinkCampaign with "home". Text that is not valid
                            // JSON is only logged, and the tick still returns below.
                            dynamic obj = Newtonsoft.Json.JsonConvert.DeserializeObject(this.currentIdleInteractiveAction);
                            Console.WriteLine("AcTION CONTENT: " + obj.content);
                            this.findLinkCampaign(Convert.ToString(obj.content), true, 0, "home");
                        }
                        catch(Exception ex)
                        {
                            Console.WriteLine("ERROR: " + ex.Message);
                        }
                    }

                    // Returning skips the timeline checks. The idle branch runs again on every
                    // later tick until the idle time drops below the limit or
                    // currentIdleInteractiveDuration changes.
                    return;
                }
            }
            //Check timeline
            this.checkLayoutTimeline();
            this.checkBlockTimeline();
        }
        /// <summary>
        /// Restarts the machine when the current hour and minute match the schedule, for example
        /// "03:30" or "3:30", both read as 3 and 30. The minute block calls it once per entry, so a
        /// matching entry fires once in its minute. A schedule without exactly one colon is
        /// ignored, and non-numeric parts make int.Parse throw.
        /// </summary>
        private void _tryRestart(string schedule)
        {
            string[] arrayTime = schedule.Split(':');
            if (arrayTime.Length == 2)
            {
                int hour = int.Parse(arrayTime[0]);
                int minute = int.Parse(arrayTime[1]);
                if (DateTime.Now.Hour == hour && DateTime.Now.Minute == minute)
                {
                    // -r restarts the machine, -t 0 removes the delay and -f forces running
                    // applications to close.
                    System.Diagnostics.Process.Start("Shutdown", "-t 0 -r -f");
                }
            }
        }
        /// <summary>
        /// Decides from the player config whether now falls outside today's active hours, and if so
        /// replaces this window with StandbyWindow. Policy "all" uses the "all" entry of
        /// standby_duration, and "specific" uses the entry for today's short lowercase day name.
        /// "disable" or a missing policy does nothing.
        /// </summary>
        private void _checkStandbyDuration()
        {
            if (!playerConfigObject.ContainsKey("standby_policy") || (string)playerConfigObject["standby_policy"] == "disable")
            {
                return;
            }
            string schedule = null;
            

            if((string)playerConfigObject["standby_policy"] == "all")
            {
                schedule = "all";
            } else if((string)playerConfigObject["standby_policy"] == "specific")
            {
                // DayOfWeek counts from Sunday as 0, so cases 0-6 map to sun through sat.
                switch ((int)DateTime.Now.DayOfWeek)
                {
                    case 0:
                        schedule = "sun";
                        break;
                    case 1:
                        schedule = "mon";
                        break;
                    case 2:
                        schedule = "tue";
                        break;
                    case 3:
                        schedule = "wed";
                        break;
                    case 4:
                        schedule = "thu";
                        break;
                    case 5:
                        schedule = "fri";
                        break;
                    case 6:
                        schedule = "sat";
                        break;
                }
            }
            // A policy other than "all" or "specific" leaves schedule null, and no standby
            // happens; so does a missing standby_duration or a day it has no entry for.
            if(schedule == null || !playerConfigObject.ContainsKey("standby_duration") || playerConfigObject["standby_duration"] == null || !playerConfigObject["standby_duration"].ContainsKey(schedule) || playerConfigObject["standby_duration"][schedule] == null)
            {
                return;
            }
            JsonObject standbyTime = (JsonObject)playerConfigObject["standby_duration"][schedule];
            // A null start or end turns standby off for that day, while a missing key makes the
            // indexer throw.
            if (standbyTime["start"] == null || standbyTime["end"] == null)
            {
                return;
            }
            // Formatting now as "HH:mm" and parsing it back drops the seconds, and ParseExact puts
            // time-only values on today's date. Now, start and end therefore compare on one day to
            // the minute. For example, with start 08:00 and end 20:00, at 20:00:45 the check sees
            // 20:00 and stays active, and from 20:01 it goes to standby.
            string chkTime = DateTime.Now.ToString("HH:mm");
            DateTime chkDateTime = DateTime.ParseExact(chkTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));

            string _startTime = (string)standbyTime["start"];
            Console.WriteLine("STARTTIME: " + _startTime);
            DateTime startTime;
            // Two-digit hours are tried first, and "H:mm" then accepts one-digit hours such as
            // "8:00"; text that neither format accepts throws out of this method.
            try
            {
                startTime = DateTime.ParseExact(_startTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));
            }
            catch(Exception ex)
            {
                startTime = DateTime.ParseExact(_startTime, "H:mm", new System.Globalization.CultureInfo("en-GB"));
            }
            
            string _endTime = (string)standbyTime["end"];
            DateTime endTime;
            try
            {
                endTime = DateTime.ParseExact(_endTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));
            }
            catch (Exception ex)
            {
                endTime = DateTime.ParseExact(_endTime, "H:mm", new System.Globalization.CultureInfo("en-GB"));
            }

            // The window is active when start <= now <= end, with both ends included. A range
            // crossing midnight, such as start 22:00 and end 06:00, is active after start or
            // before end.
            if (System.DateTime.Compare(startTime, endTime) > 0
                        ? (System.DateTime.Compare(chkDateTime, startTime) < 0 && System.DateTime.Compare(chkDateTime, endTime) > 0)
                        : (System.DateTime.Compare(chkDateTime, startTime) < 0
                        || System.DateTime.Compare(chkDateTime, endTime) > 0))
            {
                // Invoke blocks until the swap is done on the UI thread, so the swap works the
                // same from startShow and from the timer thread.
                Application.Current.Dispatcher.Invoke(new Action(
                        () => {
                            Console.WriteLine("NOT FOUND WEB BROWSER4");
                            GC.Collect();
                            GC.WaitForPendingFinalizers();
                            // Replaces this window with StandbyWindow. This runs from startShow
                            // and from the once-a-minute check.
                            var win = new StandbyWindow();
                            win.Show();
                            //Close current window.
                            this.Close();
                        }));
                System.Console.WriteLine("STANDBY ACTIVITY FIRED");
            }
            else
            {
                System.Console.WriteLine("NOT YET END OF ACTIVE");
            }
        }
        /// <summary>
        /// Only the first campaign in advance_and_schedule_campaigns that is marked permanent is
        /// considered, and the loop stops there whether or not its start has passed. Once its start
        /// date and time are reached, its campaign replaces data.campaign if their JSON texts
        /// differ, and the whole data object is saved through NorvaLixConfig.updateCampaignData. It
        /// runs after the constructor has set currentCampaign and does not change it directly.
        /// </summary>
        private void checkAndUpdateDefaultCampaign()
        {
            //Default campaign
            JsonObject currentPlayerCampaign = null;
            JsonObject looplistCampaign = null;
            int totalCampaigns = myJsonObject["data"]["advance_and_schedule_campaigns"].Count;
            for (int i = 0; i < totalCampaigns; i++)
            {
                if ((int)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["is_permanent"] == (int)AppLogic.ScheduledCampaign.IS_DEFAULT_CAMPAIGN.YES)
                {
                    DateTime chkDateTime = DateTime.Now;
                    // startdate and starttime are joined and must match "yyyy-MM-dd HH:mm"; a
                    // one-digit hour or any other date format throws, and the constructor does not
                    // catch it.
                    string _defaultDateTimeCampaign = (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["startdate"] + " " + (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["starttime"];
                    DateTime defaultDateTimeCampaign = DateTime.ParseExact(_defaultDateTimeCampaign, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));
                    if (System.DateTime.Compare(chkDateTime, defaultDateTimeCampaign) >= 0)
                    {
                        currentPlayerCampaign = myJsonObject["data"]["campaign"] as JsonObject;
                        looplistCampaign = myJsonObject["data"]["advance_and_schedule_campaigns"][i]["campaign"] as JsonObject;
                        if (currentPlayerCampaign.ToString() != looplistCampaign.ToString())
                        {
                            myJsonObject["data"]["campaign"] = looplistCampaign;
                            NorvaLixConfig.updateCampaignData(myJsonObject.ToString());
                        }
                    }
                    break;
                }
            }
        }
        /// <summary>
        /// Restarts playback from the first layout in the once-a-minute check and resizes the grid
        /// before rendering.
        /// </summary>
        private void RefreshCampaign()
        {
            initMyGridSize();
            cumulativeSecond = 0;
            layoutIndex = 0;
            renderLayout();
        }
    }
}
