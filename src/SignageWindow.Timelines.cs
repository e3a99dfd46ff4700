/*
 * Picks which campaign should play now from repeating, dated and fallback schedules, and keeps the
 * signage window's layouts, blocks and layout audio moving through that campaign.
 * GetCampaignEveryMinute asks the server, or reads the stored campaign data when offline, and
 * switches the main campaign when the scheduled choice changes; GetCurrentCampaign makes that
 * choice from the shared myJsonObject. KeepDictCumulative must run on the current campaign before
 * the timeline checks, because checkLayoutTimeline and checkBlockTimeline compare elapsed counters
 * against the running duration totals it stores per layout and per timeline. renderLayout rebuilds
 * the grid for layoutIndex and starts layout audio, while renderBlock swaps one block's control
 * when its timeline advances. Most UI work goes through the application dispatcher, and the
 * methods share fields such as currentCampaign, layoutIndex, cumulativeSecond and the per-block
 * dictionaries.
 */
using Microsoft.Web.WebView2.Core;
using NorvaLix.Control;
using NorvaLix.Models;
using NorvaLix.Models.RESTResponse;
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.Device.Location;
using System.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using WpfAnimatedGif;
using Vlc.DotNet.Core;
using Vlc.DotNet.Wpf;
using Matrix = System.Windows.Media.Matrix;
using TextPointer = System.Windows.Documents.TextPointer;
using System.Globalization;
using Microsoft.Win32;

namespace NorvaLix
{
    /// <summary>
    /// The signage window's schedule, layout and block timelines, and layout audio.
    /// </summary>
    public partial class SignageWindow : Window
    {
        /// <summary>
        /// Runs the periodic campaign check. It is async void, so an exception thrown after the
        /// await is not returned to any caller. Online, the server decides whether the whole
        /// campaign changed; otherwise, or when offline, the scheduled choice is worked out again
        /// locally and applied only when it differs from what is playing.
        /// </summary>
        private async void GetCampaignEveryMinute()
        {
            Console.WriteLine("DEBUG -> GET CAMPAIGN EVERY MINUTE");
            if (NorvaLixConfig.IsConnectingToInternet())
            {
                Console.WriteLine("DEBUG -> BEFORE CHECK CAMPAIGN");
                // The null-conditional access passes null as the uuid when currentCampaign is
                // null.
                Task<CheckCampaignResp> task = NorvaLix.Models.Player.checkCampaign((string)currentCampaign?["uuid"]);
                Console.WriteLine("DEBUG -> AFTER CHECK CAMPAIGN");
                CheckCampaignResp myResult = await task;
                Console.WriteLine("DEBUG -> AFTER GET BACK RESULT");
                // A server-side update goes through openMainWindow, and the local schedule check
                // in the else branch is skipped in that case.
                if (myResult.isUpdated)
                {
                    Console.WriteLine("OPEN MAIN WINDOWS AT GetCampaignEveryMinute");
                    openMainWindow();
                }
                else
                {
                    Console.WriteLine("DEBUG -> NOT NEED TO UPDATE BECAUSE CAMPAIGN NOT CHANGE");
                    Console.WriteLine("DEBUG -> Check and update default campaign");
                    // This runs before GetCurrentCampaign so that the choice below sees whatever
                    // it updates.
                    checkAndUpdateDefaultCampaign();
                    Console.WriteLine("DEBUG -> Check and update default campaign");
                    JsonObject newCurrentCampaign = GetCurrentCampaign();
                    // The two campaigns are compared by their full JSON text, so a change to any
                    // field, not only the uuid, forces the switch; an identical campaign leaves
                    // playback untouched.
                    if (currentCampaignMain.ToString() != newCurrentCampaign.ToString())
                    {
                        forceChangeCurrentCampaignMain(newCurrentCampaign);
                    }
                }
            }
            else
            {
                // Offline, the schedule comes from the stored CURRENT_CAMPAIGN_DATA text, which
                // replaces myJsonObject, the object GetCurrentCampaign reads.
                myJsonObject = JsonValue.Parse(NorvaLixConfig.CURRENT_CAMPAIGN_DATA) as JsonObject;
                // The status value is compared as its ToString text with "1"; any other status
                // skips the local reselection and leaves the current campaign playing.
                if (myJsonObject["status"].ToString() == "1")
                {
                    checkAndUpdateDefaultCampaign();
                    JsonObject newCurrentCampaign = GetCurrentCampaign();
                    if (currentCampaignMain.ToString() != newCurrentCampaign.ToString())
                    {
                        forceChangeCurrentCampaignMain(newCurrentCampaign);
                    }
                }
            }
        }
        /// <summary>
        /// Chooses the campaign for the current moment in a fixed order: the first repeating
        /// campaign whose dates, day rule and time window all match, else the first dated campaign
        /// not marked as default whose start and end moments enclose now, else data.campaign. It
        /// then reloads the cached file map and runs checkCampaignFiles on the chosen campaign
        /// before returning it.
        /// </summary>
        private JsonObject GetCurrentCampaign()
        {
            Console.WriteLine("DEBUG -> GET CURRENT CAMPAIGN");
            JsonObject scheduleCampaign = null;
            if (scheduleCampaign == null)
            {
                // Repeating entries are tried in array order and the first match wins, so earlier
                // entries take priority when their windows overlap.
                int length = myJsonObject["data"]["repeating_campaigns"].Count;
                for (int i = 0; i < length; i++)
                {
                    // Today's date is formatted and parsed back so it has no time part, which lets
                    // it be compared inclusively with the date-only values parsed from startdate
                    // and enddate.
                    var myCurrentDate = DateTime.Now.Date.ToString("yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));
                    Console.WriteLine("CURRENT DATE: " + myCurrentDate);
                    DateTime currentDate = DateTime.ParseExact(myCurrentDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));
                    string myFromDate = (string)myJsonObject["data"]["repeating_campaigns"][i]["startdate"];
                    // An entry with an empty start date, or with an empty end date below, is
                    // skipped entirely rather than treated as open-ended.
                    if (myFromDate.Equals(""))
                    {
                        continue;
                    }
                    DateTime fromDate = DateTime.ParseExact(myFromDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));
                    string myToDate = (string)myJsonObject["data"]["repeating_campaigns"][i]["enddate"];
                    if (myToDate.Equals(""))
                    {
                        continue;
                    }
                    DateTime toDate = DateTime.ParseExact(myToDate, "yyyy-MM-dd", new System.Globalization.CultureInfo("en-GB"));
                    // The clock is cut to whole minutes, and values parsed with only HH:mm all
                    // fall on the same day, so the window check compares time of day only. At
                    // 17:00:45 the current value is 17:00, which still matches an end time of
                    // 17:00 until 17:01; a window whose end is earlier than its start matches no
                    // time.
                    var myCurrentTime = DateTime.Now.ToString("HH:mm");
                    DateTime checkCurrentTime = DateTime.ParseExact(myCurrentTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));
                    string myStartTime = (string)myJsonObject["data"]["repeating_campaigns"][i]["starttime"];
                    DateTime scheduleStartTime = DateTime.ParseExact(myStartTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));
                    string myEndTime = (string)myJsonObject["data"]["repeating_campaigns"][i]["endtime"];
                    DateTime scheduleEndTime = DateTime.ParseExact(myEndTime, "HH:mm", new System.Globalization.CultureInfo("en-GB"));
                    // DayOfWeek counts Sunday as 0 through Saturday as 6, and the weekly rule
                    // looks for that digit inside dow_string.
                    var currentDOW = (int)(DateTime.Now.DayOfWeek);
                    if (DateTime.Compare(currentDate, fromDate) >= 0 && DateTime.Compare(currentDate, toDate) <= 0)
                    {
                        // Types other than weekly and monthly add no day rule, so only the date
                        // range and the time window apply to them.
                        if ((string)myJsonObject["data"]["repeating_campaigns"][i]["type"] == "weekly")
                        {
                            // The test is a substring search on the JSON text of dow_string: on a
                            // Wednesday currentDOW is 3, so a value holding "1,3,5" passes and one
                            // holding "1,5" skips the entry.
                            if (myJsonObject["data"]["repeating_campaigns"][i]["dow_string"].ToString().IndexOf(currentDOW.ToString()) <= -1)
                            {
                                continue;
                            }
                        }
                        else if ((string)myJsonObject["data"]["repeating_campaigns"][i]["type"] == "monthly")
                        {
                            Console.WriteLine("DATE OF MONTH: " + myJsonObject["data"]["repeating_campaigns"][i]["date_of_month"] + " COMPARE TO: " + DateTime.Now.ToString("dd"));
                            // Both sides are parsed as integers, so a date_of_month of "05"
                            // matches the fifth day of the month; a month without that day never
                            // matches.
                            if (int.Parse((string)myJsonObject["data"]["repeating_campaigns"][i]["date_of_month"]) != int.Parse(DateTime.Now.ToString("dd")))
                            {
                                continue;
                            }
                        }
                        // Both ends of the time window are inclusive.
                        if (DateTime.Compare(checkCurrentTime, scheduleStartTime) >= 0 && DateTime.Compare(checkCurrentTime, scheduleEndTime) <= 0)
                        {
                            scheduleCampaign = myJsonObject["data"]["repeating_campaigns"][i]["campaign"] as JsonObject;
                            break;
                        }
                    }
                }
            }
            if (scheduleCampaign == null)
            {
                // Dated campaigns are tried only when no repeating campaign matched.
                int length = myJsonObject["data"]["advance_and_schedule_campaigns"].Count;
                for (int i = 0; i < length; i++)
                {
                    // Entries whose is_permanent equals IS_DEFAULT_CAMPAIGN.YES are skipped in
                    // this pass.
                    if ((int)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["is_permanent"] != (int)AppLogic.ScheduledCampaign.IS_DEFAULT_CAMPAIGN.YES)
                    {
                        // Now is cut to whole minutes, and the start and end each join a date and
                        // a time into one moment, so a dated window may span midnight: a start at
                        // 22:00 on one day and an end at 06:00 the next day matches at 23:30.
                        var myCurrentDateTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));
                        DateTime currentDateTime = DateTime.ParseExact(myCurrentDateTime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));
                        string scheduleStartDateTime = (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["startdate"] + " " + (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["starttime"];
                        DateTime scheduleStartDatetime = DateTime.ParseExact(scheduleStartDateTime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));
                        string scheduleEndDateTime = (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["enddate"] + " " + (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["endtime"];
                        DateTime scheduleEndDatetime = DateTime.ParseExact(scheduleEndDateTime, "yyyy-MM-dd HH:mm", new System.Globalization.CultureInfo("en-GB"));
                        // The first entry whose inclusive window holds now wins.
                        if (DateTime.Compare(currentDateTime, scheduleStartDatetime) >= 0 && DateTime.Compare(currentDateTime, scheduleEndDatetime) <= 0)
                        {
                            scheduleCampaign = myJsonObject["data"]["advance_and_schedule_campaigns"][i]["campaign"] as JsonObject;
                            break;
                        }
                    }
                }
            }
            if (scheduleCampaign == null)
            {
                // With nothing scheduled, data.campaign is used; the as JsonObject cast gives null
                // if that value is not an object.
                scheduleCampaign = myJsonObject["data"]["campaign"] as JsonObject;
            }
            // The cached file map is reloaded on every choice, before checkCampaignFiles runs;
            // playAudioLayout later looks up audio file names in it.
            cachedDownloadFile = NorvaLixConfig.GetAllCachedResourceFiles();
            Console.WriteLine("DEBUG -> BEFORE CHECK CAMPAIGN FILES");
            checkCampaignFiles(scheduleCampaign);
            return scheduleCampaign;
        }
        /// <summary>
        /// Builds the lookup tables that the timeline checks read for currentCampaign, and sets the
        /// screen ratio and orientation from its ratio fields. It must run again whenever
        /// currentCampaign changes, since every dictionary is replaced with a fresh one and the old
        /// entries are gone.
        /// </summary>
        private void KeepDictCumulative()
        {
            dictCumulativeLayout = new Dictionary<string, int>();
            dictCurrentCumulativeOfBlock = new Dictionary<string, int>();
            dictCurrentTimelineOfBlock = new Dictionary<string, int>();
            dictCumulativeTimeline = new Dictionary<string, int>();
            dictDynamicQRTimelineOfBlock = new Dictionary<string, string>();
            screenRatioWidth = (double)currentCampaign["ratio_width"];
            screenRatioHeight = (double)currentCampaign["ratio_height"];
            // Equal width and height count as landscape.
            if (screenRatioWidth > screenRatioHeight || screenRatioWidth == screenRatioHeight)
            {
                screenType = "landscape";
            }
            else
            {
                screenType = "portrait";
            }
            int cumulativeLayout = 0;
            int cumulativeBlock = 0;
            int cumulativeTimeline = 0;
            cumulativeLayout = 0;
            // A campaign with no layouts leaves every dictionary empty.
            int layoutLength = currentCampaign["layouts"].Count;
            for (int iLayout = 0; iLayout < layoutLength; iLayout++)
            {
                string layoutID = currentCampaign["layouts"][iLayout]["id"].ToString();
                int duration = (int)currentCampaign["layouts"][iLayout]["duration"];
                // Layout totals run across the whole campaign: durations 30, 20 and 10 store ends
                // of 30, 50 and 60, which checkLayoutTimeline compares with cumulativeSecond.
                cumulativeLayout += duration;
                // Dictionary.Add throws on a repeated key, so layout IDs must be unique within the
                // campaign; the same holds for block and timeline IDs below.
                dictCumulativeLayout.Add(layoutID, cumulativeLayout);
                cumulativeBlock = 0;
                int blockLength = currentCampaign["layouts"][iLayout]["blocks"].Count;
                for (int iBlock = 0; iBlock < blockLength; iBlock++)
                {
                    string blockID = currentCampaign["layouts"][iLayout]["blocks"][iBlock]["id"].ToString();
                    int blockDuration = (int)currentCampaign["layouts"][iLayout]["blocks"][iBlock]["duration"];
                    cumulativeBlock += blockDuration;
                    // Each block starts at its first timeline with nothing elapsed; renderLayout
                    // resets these again whenever a layout is shown.
                    dictCurrentCumulativeOfBlock.Add(blockID, 0);
                    dictCurrentTimelineOfBlock.Add(blockID, 0);
                    Console.WriteLine("ADD BLOCK ID: " + blockID + " TO DICT");
                    // Timeline totals restart for each block: durations 5, 10 and 15 store ends of
                    // 5, 15 and 30, which are matched against the block's own elapsed count in
                    // checkBlockTimeline.
                    cumulativeTimeline = 0;
                    int timelineLength = currentCampaign["layouts"][iLayout]["blocks"][iBlock]["timelines"].Count;
                    for (int iTimeline = 0; iTimeline < timelineLength; iTimeline++)
                    {
                        string timelineID = currentCampaign["layouts"][iLayout]["blocks"][iBlock]["timelines"][iTimeline]["id"].ToString();
                        int timelineDuration = (int)currentCampaign["layouts"][iLayout]["blocks"][iBlock]["timelines"][iTimeline]["duration"];
                        cumulativeTimeline += timelineDuration;
                        dictCumulativeTimeline.Add(timelineID, cumulativeTimeline);
                    }
                }
            }
        }
        /// <summary>
        /// Sizes myGrid on the UI thread to fit the campaign orientation and the window shape, and
        /// rotates it only when a portrait campaign plays in a wide window.
        /// </summary>
        private void initMyGridSize()
        {
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                if (screenType == "landscape")
                {
                    // A landscape campaign in a wide window fills the window unrotated; the
                    // zero-length animation sets the angle to 0 and holds it there.
                    if (rootWindow.Width > rootWindow.Height)
                    {
                        myGrid.Width = rootWindow.Width;
                        myGrid.Height = rootWindow.Height;
                        DoubleAnimation rotateAnimation = new DoubleAnimation();
                        rotateAnimation.From = 0;
                        rotateAnimation.To = 0;
                        rotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(0));
                        RotateTransform rotation = new RotateTransform();
                        rotation.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
                        myGrid.RenderTransformOrigin = new System.Windows.Point(0, 0);
                        myGrid.RenderTransform = rotation;
                    }
                    else
                    {
                        // Here a landscape campaign sits in a taller window and is scaled by the
                        // window width. For example, width 1080 with a 1920x1080 ratio gives a
                        // factor of 0.5625 and a 1080x607.5 grid.
                        double currentDeviceDimension = rootWindow.Width / screenRatioWidth;
                        myGrid.Width = screenRatioWidth * currentDeviceDimension;
                        myGrid.Height = screenRatioHeight * currentDeviceDimension;
                    }
                }
                else
                {
                    // A portrait campaign in a wide window swaps width and height and is turned by
                    // -90 degrees.
                    if (rootWindow.Width > rootWindow.Height)
                    {
                        myGrid.Width = rootWindow.Height;
                        myGrid.Height = rootWindow.Width;
                        DoubleAnimation rotateAnimation = new DoubleAnimation();
                        rotateAnimation.From = 0;
                        rotateAnimation.To = -90;
                        rotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(0));
                        RotateTransform rotation = new RotateTransform();
                        rotation.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
                        // The origin is chosen so the turned grid lands on the window. With a
                        // 1920x1080 window and a 1080x1920 ratio the grid is 1080x1920 and the
                        // origin is (0.5, 0.5 / 1.777…) = (0.5, 0.28125), the point (540, 540);
                        // turning about it maps the corners (0, 0) and (1080, 1920) to (0, 1080)
                        // and (1920, 0), exactly the window.
                        myGrid.RenderTransformOrigin = new System.Windows.Point(0.5, 0.5 / (screenRatioHeight / screenRatioWidth));
                        myGrid.RenderTransform = rotation;
                    }
                    else
                    {
                        // A portrait campaign in a tall or square window fills the window
                        // unrotated.
                        myGrid.Width = rootWindow.Width;
                        myGrid.Height = rootWindow.Height;
                        DoubleAnimation rotateAnimation = new DoubleAnimation();
                        rotateAnimation.From = 0;
                        rotateAnimation.To = 0;
                        rotateAnimation.Duration = new Duration(TimeSpan.FromSeconds(0));
                        RotateTransform rotation = new RotateTransform();
                        rotation.BeginAnimation(RotateTransform.AngleProperty, rotateAnimation);
                        myGrid.RenderTransformOrigin = new System.Windows.Point(0, 0);
                        myGrid.RenderTransform = rotation;
                    }
                }
            }));
        }
        /// <summary>
        /// Moves to the next layout once cumulativeSecond reaches the running end stored for the
        /// current one. With durations 30 and 20 the ends are 30 and 50: at 30 layoutIndex becomes
        /// 1, and at 50 it wraps to 0 with cumulativeSecond reset to 0.
        /// </summary>
        private void checkLayoutTimeline()
        {
            int dictTimeline = dictCumulativeLayout[currentCampaign["layouts"][layoutIndex]["id"].ToString()];
            if (cumulativeSecond >= dictTimeline)
            {
                layoutIndex++;
                int layoutCount = currentCampaign["layouts"].Count;
                if (layoutIndex >= layoutCount)
                {
                    cumulativeSecond = 0;
                    layoutIndex = 0;
                }
                // With a single layout the counters still wrap but nothing is redrawn, so that one
                // layout stays on screen.
                if (layoutCount > 1)
                {
                    renderLayout();
                }
            }
        }
        /// <summary>
        /// Rebuilds the grid for the layout at layoutIndex. It clears every child, stops layout
        /// audio, renders the first timeline of each block, adds the network status icon when
        /// configured, then starts the layout's audio.
        /// </summary>
        private void renderLayout()
        {
            // lastInteractiveTimestamp is set to whole seconds counted from the base date above on
            // the local clock.
            System.DateTime oldDate = new System.DateTime(1970, 1, 1);
            System.TimeSpan oldDifference = System.DateTime.Now.Subtract(oldDate);
            lastInteractiveTimestamp = (int)oldDifference.TotalSeconds;
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                bool isFoundWeb = false;
                for (int childrenIndex = 0; childrenIndex < myGrid.Children.Count; childrenIndex++)
                {
                    System.Windows.Controls.UserControl element = myGrid.Children[childrenIndex] as System.Windows.Controls.UserControl;
                    if (element == null)
                    {
                        continue;
                    }
                    // Web controls are unsubscribed from the dynamic QR handler before removal, so
                    // removed controls no longer call into this window.
                    if (element is WebURLControl || element is WebBrowserControl)
                    {
                        if (element is WebURLControl)
                        {
                            WebURLControl myElementNew = (WebURLControl)element;
                            myElementNew.DynamicQRContentEventHandler -= MyUserControl_DynamicQRContentEventHandler;
                        }
                        else if (element is WebBrowserControl)
                        {
                            WebBrowserControl myElementNew = (WebBrowserControl)element;
                            myElementNew.DynamicQRContentEventHandler -= MyUserControl_DynamicQRContentEventHandler;
                        }
                        isFoundWeb = true;
                    }
                    myGrid.Children.Remove(element);
                    // The next child has moved into this index.
                    childrenIndex--;
                }
                // Children that are not UserControls, such as the network icon Image added below,
                // are skipped by the loop and removed here.
                myGrid.Children.Clear();
                // A forced garbage collection runs only when no web control was removed.
                if (isFoundWeb == false)
                {
                    Console.WriteLine("NOT FOUND WEB BROWSER");
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                }
                else
                {
                    Console.WriteLine("FOUND WEB BROWSER");
                }
                // The shared player is stopped and closed so audio from the old layout does not
                // carry over; playAudioLayout reopens it at the end.
                if (myMediaPlayer != null)
                {
                    myMediaPlayer.Stop();
                    myMediaPlayer.Close();
                }
                int blockCount = currentCampaign["layouts"][layoutIndex]["blocks"].Count;
                for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
                {
                    // Invoke from the dispatcher's own thread runs the delegate at once, so each
                    // block is built with the current blockIndex before the loop moves on.
                    Application.Current.Dispatcher.Invoke(new Action(() =>
                    {
                        // Blocks without timelines get no control.
                        if (currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"].Count > 0)
                        {
                            //BLOCK TIMELINE INITIATE
                            BlockDetail blockDetail = new BlockDetail();
                            blockDetail.ID = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["id"];
                            blockDetail.Ordering = (int)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["ordering"];
                            blockDetail.Top = (double)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["top"];
                            blockDetail.Left = (double)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["left"];
                            // Top and Left are copied as given, while width and height are
                            // percentages of the campaign ratio: a width of 50 with a ratio width
                            // of 1920 gives 960.
                            blockDetail.Width = ((double)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["width"] / 100) * screenRatioWidth;
                            blockDetail.Height = ((double)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["height"] / 100) * screenRatioHeight;
                            // Every shown layout restarts its blocks at timeline 0 with nothing
                            // elapsed, so returning to a layout replays it from the start.
                            dictCurrentTimelineOfBlock[blockDetail.ID] = 0;
                            dictCurrentCumulativeOfBlock[blockDetail.ID] = 0;
                            int dictTimelineOfBlock = dictCurrentTimelineOfBlock[blockDetail.ID];
                            // The first timeline is rendered only if it has a feature_name;
                            // otherwise the block stays empty until checkBlockTimeline advances
                            // it.
                            if (currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock].ContainsKey("feature_name"))
                            {
                                string feature = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["feature_name"];
                                string jsondata = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["jsondata"];
                                string link_campaign = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["link_campaign"];
                                string link_layout_direction = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["link_inside_layout_direction"];
                                string software_path = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["windows_software_path"];
                                int idle_interactive_duration = (int)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["idle_interaction_duration"];
                                string idle_interaction_action = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["idle_interaction_action"];
                                renderTimeline(blockDetail, feature, jsondata, link_campaign, link_layout_direction, idle_interactive_duration, idle_interaction_action, software_path);
                            }
                        }
                    }));
                }
                // The network status icon appears only when the config has a player section;
                // style1 and topright are used when the style or position is not given.
                if (configObject.ContainsKey("player"))
                {
                    JsonObject playerJSON = configObject["player"] as JsonObject;
                    string style = "style1";
                    string position = "topright";
                    if (playerJSON.ContainsKey("network_status_style"))
                    {
                        style = (string)playerJSON["network_status_style"];
                    }
                    if (playerJSON.ContainsKey("network_status_position"))
                    {
                        position = (string)playerJSON["network_status_position"];
                    }
                    if (NorvaLixConfig.IsConnectingToInternet())
                    {
                        if (playerJSON.ContainsKey("network_connected"))
                        {
                            // network_connected may arrive as a string or a number: int.Parse
                            // handles the string, and the catch falls back to reading it as a
                            // number.
                            int networkConnected = 0;
                            try
                            {
                                networkConnected = int.Parse((string)playerJSON["network_connected"]);
                            }
                            catch
                            {
                                networkConnected = (int)playerJSON["network_connected"];
                            }
                            if (networkConnected == 1)
                            {
                                Application.Current.Dispatcher.Invoke(new Action(() => {
                                    Image img = new Image();
                                    BitmapImage logo = new BitmapImage();
                                    logo.BeginInit();
                                    logo.UriSource = new Uri("Resources/network_connect_" + style + ".png", UriKind.RelativeOrAbsolute);
                                    logo.EndInit();
                                    img.Source = logo;
                                    // The 60x60 icon is placed by its top and left margins, 10
                                    // from the chosen corner: with a grid width of 1920, topright
                                    // gives a left margin of 1920 - 70 = 1850. Any other position
                                    // value sets no margin.
                                    img.Width = 60;
                                    img.Height = 60;
                                    if (position == "topright")
                                    {
                                        img.Margin = new Thickness(myGrid.Width - (img.Width + 10), 10, 0, 0);
                                    }
                                    else if (position == "topleft")
                                    {
                                        img.Margin = new Thickness(10, 10, 0, 0);
                                    }
                                    else if (position == "bottomright")
                                    {
                                        img.Margin = new Thickness(myGrid.Width - (img.Width + 10), myGrid.Height - (img.Height + 10), 0, 0);
                                    }
                                    else if (position == "bottomleft")
                                    {
                                        img.Margin = new Thickness(10, myGrid.Height - (img.Height + 10), 0, 0);
                                    }
                                    // The large z-index draws the icon above children with lower
                                    // z-index values.
                                    Panel.SetZIndex(img, 11222);
                                    myGrid.Children.Add(img);
                                }));
                            }
                        }
                    }
                    else
                    {
                        // Unlike network_connected, network_disconnected is read only as a number.
                        if (playerJSON.ContainsKey("network_disconnected") && (int)playerJSON["network_disconnected"] == 1)
                        {
                            Application.Current.Dispatcher.Invoke(new Action(() => {
                                Image img = new Image();
                                BitmapImage logo = new BitmapImage();
                                logo.BeginInit();
                                logo.UriSource = new Uri("Resources/network_disconnect_" + style + ".png", UriKind.RelativeOrAbsolute);
                                logo.EndInit();
                                img.Source = logo;
                                img.Width = 60;
                                img.Height = 60;
                                if (position == "topright")
                                {
                                    img.Margin = new Thickness(myGrid.Width - (img.Width + 10), 10, 0, 0);
                                }
                                else if (position == "topleft")
                                {
                                    img.Margin = new Thickness(10, 10, 0, 0);
                                }
                                else if (position == "bottomright")
                                {
                                    img.Margin = new Thickness(myGrid.Width - (img.Width + 10), myGrid.Height - (img.Height + 10), 0, 0);
                                }
                                else if (position == "bottomleft")
                                {
                                    img.Margin = new Thickness(10, myGrid.Height - (img.Height + 10), 0, 0);
                                }
                                Panel.SetZIndex(img, 11222);
                                myGrid.Children.Add(img);
                            }));
                        }
                    }
                }
            }));
            // Audio starts after the grid rebuild, once the player has been stopped and closed
            // above.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                playAudioLayout();
            }));
        }
        /// <summary>
        /// Plays the current layout's sound. A non-empty audios list takes priority and rotates
        /// through its tracks, one track per call; otherwise a single audio_src loops. Source
        /// values are looked up in cachedDownloadFile and joined to LOCAL_DIRECTORY, so a source
        /// that is not in the map throws KeyNotFoundException. With neither key, nothing plays.
        /// </summary>
        private void playAudioLayout()
        {
            if (currentCampaign["layouts"][layoutIndex].ContainsKey("audios"))
            {
                // An empty audios list returns without playing anything and without trying
                // audio_src.
                int countAudios = currentCampaign["layouts"][layoutIndex]["audios"].Count;
                if (countAudios == 0)
                {
                    return;
                }
                if (countAudios == 1)
                {
                    currentAudioIndexPlaying = 0;
                }
                else
                {
                    // The index moves one step and wraps, so it stays in range even after a layout
                    // with more tracks: with 3 tracks, index 2 goes back to 0. It also moves each
                    // time a layout is shown, since renderLayout calls this method.
                    if (currentAudioIndexPlaying + 1 >= countAudios)
                    {
                        currentAudioIndexPlaying = 0;
                    }
                    else
                    {
                        currentAudioIndexPlaying = currentAudioIndexPlaying + 1;
                    }
                }
                Console.WriteLine("CURRENT AUDIO INDEX PLAYING: " + currentAudioIndexPlaying);
                string localAudioPath = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[(string)currentCampaign["layouts"][layoutIndex]["audios"][currentAudioIndexPlaying]];
                if (myMediaPlayer == null)
                {
                    myMediaPlayer = new System.Windows.Media.MediaPlayer();
                }
                // Only this end handler stays on the shared player, whichever branch made it. Each
                // time a track ends, playAudioLayout runs again to start the next one.
                myMediaPlayer.MediaEnded -= MyMediaPlayer_MediaEnded;
                myMediaPlayer.MediaEnded -= LayoutAudio_MediaEnded;
                myMediaPlayer.MediaEnded += LayoutAudio_MediaEnded;
                myMediaPlayer.Open(new Uri(localAudioPath, UriKind.Absolute));
                myMediaPlayer.Play();
            }
            else if (currentCampaign["layouts"][layoutIndex].ContainsKey("audio_src"))
            {
                // A single audio_src repeats through MyMediaPlayer_MediaEnded, which rewinds and
                // replays it; the layout-audio handler is detached first so only one end handler
                // runs.
                string localAudioPath = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[(string)currentCampaign["layouts"][layoutIndex]["audio_src"]];
                if (myMediaPlayer == null)
                {
                    myMediaPlayer = new System.Windows.Media.MediaPlayer();
                }
                myMediaPlayer.Open(new Uri(localAudioPath, UriKind.Absolute));
                myMediaPlayer.MediaEnded -= LayoutAudio_MediaEnded;
                myMediaPlayer.MediaEnded -= MyMediaPlayer_MediaEnded;
                myMediaPlayer.MediaEnded += MyMediaPlayer_MediaEnded;
                myMediaPlayer.Play();
            }
        }
        /// <summary>
        /// Loops the single audio_src track by rewinding to zero and playing again.
        /// </summary>
        private void MyMediaPlayer_MediaEnded(object sender, EventArgs e)
        {
            myMediaPlayer.Position = System.TimeSpan.Zero;
            myMediaPlayer.Play();
        }
        /// <summary>
        /// When a track from the audios list ends, this calls playAudioLayout again, which moves to
        /// the next track in the rotation.
        /// </summary>
        private void LayoutAudio_MediaEnded(object sender, EventArgs e)
        {
            playAudioLayout();
        }
        /// <summary>
        /// Advances each block of the current layout by one tick. A block moves to its next
        /// timeline once its elapsed count reaches that timeline's running end from
        /// KeepDictCumulative, and wraps to the first timeline after the last. With timelines of 5
        /// and 10 the ends are 5 and 15: counts 0 to 4 show the first timeline, at 5 the second
        /// starts, and at 15 the block wraps with its count reset, so each timeline gets its full
        /// number of ticks.
        /// </summary>
        private void checkBlockTimeline()
        {
            int blockCount = currentCampaign["layouts"][layoutIndex]["blocks"].Count;
            for (int blockIndex = 0; blockIndex < blockCount; blockIndex++)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    if (currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"].Count > 0)
                    {
                        //BLOCK TIMELINE INITIATE
                        var blockID = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["id"];
                        // A block that is not in the dictionaries is skipped; returning from the
                        // delegate ends only this block's step.
                        if (!dictCurrentCumulativeOfBlock.ContainsKey(blockID))
                        {
                            return;
                        }
                        int dictTimelineOfBlock = dictCurrentTimelineOfBlock[blockID];
                        int dictCumulativeOfBlock = dictCurrentCumulativeOfBlock[blockID];
                        int dictCurrentTimeline = dictCumulativeTimeline[currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["id"].ToString()];
                        // The count is checked before the increment below, so a timeline whose end
                        // is 5 is replaced on the tick when the count is 5.
                        if (dictCumulativeOfBlock >= dictCurrentTimeline)
                        {
                            dictTimelineOfBlock++;
                            dictCurrentTimelineOfBlock[blockID] = dictTimelineOfBlock;
                            int countTimeline = currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"].Count;
                            // After the last timeline the block returns to timeline 0 and its
                            // count is reset to 0; the increment below then makes it 1.
                            if (dictTimelineOfBlock >= countTimeline)
                            {
                                dictTimelineOfBlock = 0;
                                dictCurrentTimelineOfBlock[blockID] = dictTimelineOfBlock;
                                dictCumulativeOfBlock = 0;
                                dictCurrentCumulativeOfBlock[blockID] = dictCumulativeOfBlock;
                            }
                            // A block with a single timeline keeps its control and is never
                            // redrawn.
                            if (countTimeline > 1)
                            {
                                string feature = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["feature_name"];
                                string jsondata = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["jsondata"];
                                string link_campaign = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["link_campaign"];
                                string link_layout_direction = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["link_inside_layout_direction"];
                                int idle_interactive_duration = (int)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["idle_interaction_duration"];
                                string idle_interaction_action = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["idle_interaction_action"];
                                string software_path = (string)currentCampaign["layouts"][layoutIndex]["blocks"][blockIndex]["timelines"][dictTimelineOfBlock]["windows_software_path"];
                                // The block's existing control is swapped for one showing the new
                                // timeline.
                                renderBlock(blockID, feature, jsondata, link_campaign, link_layout_direction, idle_interactive_duration, idle_interaction_action, software_path);
                            }
                        }
                        dictCumulativeOfBlock++;
                        dictCurrentCumulativeOfBlock[blockID] = dictCumulativeOfBlock;
                    }
                }));
            }
        }
        /// <summary>
        /// Replaces the control of block blockID with one for the given timeline. Each UserControl
        /// child must carry its BlockDetail in Tag, and that same BlockDetail is passed to
        /// renderTimeline, so the new control keeps the block's position, size and ordering.
        /// </summary>
        private void renderBlock(string blockID, string feature, string jsondata, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            for (int childrenIndex = 0; childrenIndex < myGrid.Children.Count; childrenIndex++)
            {
                Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    System.Windows.Controls.UserControl element = myGrid.Children[childrenIndex] as System.Windows.Controls.UserControl;
                    if (element == null)
                    {
                        return;
                    }
                    BlockDetail currentBlockData = (BlockDetail)element.GetValue(System.Windows.FrameworkContentElement.TagProperty);
                    if (currentBlockData.ID == blockID)
                    {
                        myGrid.Children.Remove(element);
                        renderTimeline(currentBlockData, feature, jsondata, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
                    }
                }));
            }
        }
    }
}
