/*
 * Builds the signage window's content and event wiring, creates positioned image and QR code
 * controls for layout blocks, checks that a campaign's media are already in the download cache,
 * and runs a periodic background download pass. The timer handler checkScheduleCampaign rebuilds
 * three shared fields from the repeating and advance schedules: filesToDownload, dictCampaignFiles
 * and dictTypeOfRemoteFiles. It then calls startDownloadFile, which notifies the server and hands
 * over to downloadNextFile. Files are fetched one at a time, and each WebClient completion calls
 * downloadNextFile again until finishDownload reports to the server. isRetryingDownload stays true
 * from the start of a pass until the finish notification succeeds, so timer ticks during a pass
 * return before they can replace those shared fields. Several paths call openMainWindow when a
 * needed file turns out not to be cached.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Json;
using System.Net;
using System.Runtime.InteropServices;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using Application = System.Windows.Application;
using HorizontalAlignment = System.Windows.HorizontalAlignment;
using UserControl = System.Windows.Controls.UserControl;
using NorvaLix.Control;
using NorvaLix.Helpers;
using NorvaLix.Models;
using NorvaLix.Models.Binding;

namespace NorvaLix
{
    /// <summary>
    /// The signage window's components, image and QR code blocks, cache check and background
    /// downloads.
    /// </summary>
    public partial class SignageWindow : Window
    {
        /// <summary>
        /// Managed copy of the Win32 DEVMODE structure in its display form: the position,
        /// orientation and fixed-output fields fill the union that printers use for paper settings.
        /// Field order and types must match the native layout, because a struct's fields marshal
        /// sequentially by default. The Win32 convention is that callers put the size of this
        /// struct in dmSize.
        /// </summary>
        public struct DEVMODE
        {
            /// <summary>
            /// 0x20 is 32 characters, the fixed length of the inline device-name buffer.
            /// </summary>
            private const int CCHDEVICENAME = 0x20;
            private const int CCHFORMNAME = 0x20;
            /// <summary>
            /// ByValTStr with SizeConst marshals the string as an inline fixed-length character
            /// array, not a pointer. With no CharSet given, the default ANSI set applies to these
            /// buffers.
            /// </summary>
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHDEVICENAME)]
            public string dmDeviceName;
            public short dmSpecVersion;
            public short dmDriverVersion;
            public short dmSize;
            public short dmDriverExtra;
            public int dmFields;

            public int dmPositionX;
            public int dmPositionY;
            /// <summary>
            /// Typed as the Windows Forms ScreenOrientation enum, which is int-based, so it takes
            /// the same four bytes as the native field and maps 0 to 3 onto Angle0 to Angle270.
            /// </summary>
            public ScreenOrientation dmDisplayOrientation;
            public int dmDisplayFixedOutput;

            public short dmColor;
            public short dmDuplex;
            public short dmYResolution;
            public short dmTTOption;
            public short dmCollate;
            [MarshalAs(UnmanagedType.ByValTStr, SizeConst = CCHFORMNAME)]
            public string dmFormName;
            public short dmLogPixels;
            public int dmBitsPerPel;
            public int dmPelsWidth;
            public int dmPelsHeight;

            public int dmDisplayFlags;
            public int dmDisplayFrequency;

            /// <summary>
            /// These fields and the panning sizes complete the native layout; they must stay even
            /// when unread, or the struct size stops matching.
            /// </summary>
            public int dmICMMethod;
            public int dmICMIntent;
            public int dmMediaType;
            public int dmDitherType;
            public int dmReserved1;
            public int dmReserved2;

            public int dmPanningWidth;
            public int dmPanningHeight;
        }

        /// <summary>
        /// Guarded by _contentLoaded so a second call cannot subscribe every handler twice or
        /// replace the content tree. The tree is built in code: rootGrid is the window content, and
        /// the Canvas myGrid sits inside it and is what Unloaded and Closed clear.
        /// </summary>
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;

            rootWindow = this;
            rootWindow.Loaded += new RoutedEventHandler(rootWindow_Loaded);
            rootWindow.SizeChanged += new SizeChangedEventHandler(DoSizeChanged);
            rootWindow.Unloaded += new RoutedEventHandler(RootWindow_Unloaded);
            rootWindow.Closed += new System.EventHandler(RootWindow_Closed);
            rootWindow.MouseRightButtonDown += new MouseButtonEventHandler(mouseRightButtonDown);
            rootWindow.MouseLeftButtonDown += new MouseButtonEventHandler(RootWindow_MouseLeftButtonDown);
            rootWindow.MouseDown += new MouseButtonEventHandler(RootWindow_MouseDown);
            rootWindow.Deactivated += new System.EventHandler(RootWindow_Deactivated);

            rootGrid = new Grid();
            myGrid = new Canvas();
            rootGrid.Children.Add(myGrid);
            rootWindow.Content = rootGrid;
        }

        /// <summary>
        /// Builds an ImageControl for one image block: it takes metadata from myData, points the
        /// control at the cached local copy of image.o, then applies scale type, background and
        /// animation. It wires at most one click action and places the control in pixels converted
        /// from the block's ratios. myData["image"]["o"] is the remote URL used as the cache key,
        /// the same key checkCampaignFiles and the download pass use.
        /// </summary>
        UserControl createImageElement
        (
            BlockDetail myBlockDetail, 
            JsonObject myData,
            string link_campaign,
            string link_inside_layout_direction,
            int idle_interactive_duration,
            string idle_interactive_action,
            string software_path
        )
        {
            var result = new ImageControl();
            result.setMetadata(myData);
            // Three outcomes. If the file is cached, the local path is set. If it is not cached
            // and the machine is online, openMainWindow is called and a control with only its
            // metadata is returned. If it is not cached and the machine is offline, the code falls
            // through and returns a styled, positioned control with no image set.
            if (!cachedDownloadFile.ContainsKey((string)myData["image"]["o"]))
            {
                // GO HOME
                if (NorvaLixConfig.IsConnectingToInternet())
                {
                    System.Console.WriteLine("OPEN MAIN WINDOWS AT createImageElement");
                    openMainWindow();
                    return result;
                }
            }
            else
            {
                // The cache maps a remote URL to a local file name, and the path is built by plain
                // string concatenation, so LOCAL_DIRECTORY has to end with a path separator.
                string localFile = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[(string)myData["image"]["o"]];
                result.SetImageURL(localFile);
            }
            result.SetScaleType((string)myData["scaletype"]);
            result.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            result.BeginImageAnimation((string)myData["animation"]);
            // set meta data for idle or interactive
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            {
                // Click actions follow a fixed priority, and only the first that applies is wired.
                // A non-empty link campaign comes first. Next is an in-layout direction of exactly
                // "1" or "-1"; any other value, such as "0", counts as none. Last is a non-empty
                // software path. Null and empty string are treated alike.
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    result.Click += new RoutedEventHandler(RunLinkCampaign);
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    result.Click += new RoutedEventHandler(RunLinkLayout);
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    result.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
                }
            }
            // The BlockDetail whose link and idle fields were just set travels with the control as
            // its Tag.
            result.Tag = myBlockDetail;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.VerticalAlignment = VerticalAlignment.Top;
            // With left and top alignment, only the left and top margins position the block.
            // Horizontal values (Left, Width) go through the width conversion and vertical values
            // (Top, Height) through the height conversion.
            result.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            result.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            result.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);            
            return result;
        }

        /// <summary>
        /// Same idle metadata, click priority and pixel placement as createImageElement, but there
        /// is no cache lookup and no metadata from myData. The scale type is always "inside".
        /// </summary>
        UserControl createDynamicQRCodeElement
        (
            BlockDetail myBlockDetail,
            JsonObject myData,
            string link_campaign,
            string link_inside_layout_direction,
            int idle_interactive_duration,
            string idle_interactive_action,
            string software_path
        )
        {
            var result = new DynamicQRCodeControl();
            result.SetScaleType("inside");
            // set meta data for idle or interactive
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            {
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    result.Click += new RoutedEventHandler(RunLinkCampaign);
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    result.Click += new RoutedEventHandler(RunLinkLayout);
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    result.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
                }
            }
            result.Tag = myBlockDetail;
            result.HorizontalAlignment = HorizontalAlignment.Left;
            result.VerticalAlignment = VerticalAlignment.Top;
            result.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            result.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            result.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return result;
        }

        /// <summary>
        /// Clears the block controls and releases the clock and screen monitoring timers and the
        /// media player. Each timer is set to null after Dispose, so running this handler or
        /// RootWindow_Closed later skips what is already gone. The media player is not nulled, so
        /// it is stopped and closed again if both handlers run.
        /// </summary>
        private void RootWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            myGrid.Children.Clear();
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }

            if (screenMonitoringTimer != null)
            {
                screenMonitoringTimer.Dispose();
                screenMonitoringTimer = null;
            }

            if (myMediaPlayer != null)
            {
                myMediaPlayer.Stop();
                myMediaPlayer.Close();
            }
            System.Console.WriteLine("NOT FOUND WEB BROWSER1");
            // releasing memory
            GC.Collect();
            // The forced full collection finds unreachable objects, and WaitForPendingFinalizers
            // then blocks until their finalizers have run.
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// Unlike Unloaded, this handler releases the ads report and schedule update timers and
        /// leaves screenMonitoringTimer alone. It uses the same dispose-then-null pattern.
        /// </summary>
        private void RootWindow_Closed(object sender, EventArgs e)
        {
            myGrid.Children.Clear();
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }
            if (adsReportTimer != null)
            {
                adsReportTimer.Dispose();
                adsReportTimer = null;
            }
            if (updateScheduleCampaignTimer != null)
            {
                updateScheduleCampaignTimer.Dispose();
                updateScheduleCampaignTimer = null;
            }
            if (myMediaPlayer != null)
            {
                myMediaPlayer.Stop();
                myMediaPlayer.Close();
            }
            System.Console.WriteLine("NOT FOUND WEB BROWSER2");
            // releasing memory
            GC.Collect();
            GC.WaitForPendingFinalizers();
        }
        /// <summary>
        /// The timestamp is seconds since 1970 computed from local time rather than UTC, so it
        /// differs from true Unix time by the local offset. It compares consistently only with
        /// stamps built the same way, and the Int32 cast keeps whole seconds.
        /// </summary>
        private void RootWindow_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // remember the last timestamp whenever a user interaction with the mouse
            lastInteractiveTimestamp = (Int32)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;
        }

        /// <summary>
        /// Subscribed in InitializeComponent; it takes no action on deactivation.
        /// </summary>
        private void RootWindow_Deactivated(object sender, EventArgs e)
        {
            
        }

        /// <summary>
        /// Exact-key lookup on the remote URL. Two URLs that differ only in case or query string
        /// count as different files.
        /// </summary>
        private bool isExistsInCache(string remoteFile)
        {
            if (cachedDownloadFile.ContainsKey(remoteFile))
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Walks every layout of the campaign and stops at the first referenced file that is not
        /// cached: it calls openMainWindow and returns. If everything is cached it does nothing.
        /// For each layout the order is background audio, then inserted audio, then every block
        /// timeline. Timelines without feature_name are skipped, and feature names not listed below
        /// are ignored.
        /// </summary>
        private void checkCampaignFiles(JsonObject targetCampaign)
        {            
            int countLayouts = targetCampaign["layouts"].Count;
            for (int i = 0; i < countLayouts; i++)
            {
                // Add background audio file for checking
                if (targetCampaign["layouts"][i].ContainsKey("audios"))
                {
                    // The "audios" list takes precedence; a layout that has it never has its
                    // single "audio_src" checked, because of the else-if.
                    int audioCount = targetCampaign["layouts"][i]["audios"].Count;
                    for(int n = 0; n < audioCount; n++)
                    {
                        string layoutAudioSrc = (string)targetCampaign["layouts"][i]["audios"][n];
                        if (!isExistsInCache(layoutAudioSrc))
                        {
                            Console.WriteLine("REMOTE URL: " + layoutAudioSrc);
                            System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 1");
                            openMainWindow();
                            return;
                        }
                    }
                }
                else if (targetCampaign["layouts"][i].ContainsKey("audio_src"))
                {
                    string layoutAudioSrc = (string)targetCampaign["layouts"][i]["audio_src"];
                    if (!isExistsInCache(layoutAudioSrc))
                    {
                        System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 2");
                        openMainWindow();
                        return;
                    }
                }

                // Add foreground audio file for checking
                if (targetCampaign["layouts"][i].ContainsKey("inserted_audios"))
                {
                    // Inserted audio entries are objects, so the URL is read from their "src"
                    // field rather than from the array item itself.
                    int audioCount = targetCampaign["layouts"][i]["inserted_audios"].Count;
                    for (int n = 0; n < audioCount; n++)
                    {
                        string insertedAudioSrc = (string)targetCampaign["layouts"][i]["inserted_audios"][n]["src"];
                        if (!isExistsInCache(insertedAudioSrc))
                        {
                            Console.WriteLine("REMOTE URL: " + insertedAudioSrc);
                            System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 1");
                            openMainWindow();
                            return;
                        }
                    }
                }



                // Every layout is expected to carry "blocks", and every block "timelines"; these
                // keys are read without a ContainsKey test.
                int layoutblockCount = targetCampaign["layouts"][i]["blocks"].Count;
                for (int j = 0; j < layoutblockCount; j++)
                {
                    int blockTimelineCount = (targetCampaign["layouts"][i]["blocks"][j]["timelines"].Count);
                    for (int k = 0; k < blockTimelineCount; k++)
                    {
                        if (!targetCampaign["layouts"][i]["blocks"][j]["timelines"][k].ContainsKey("feature_name"))
                        {
                            continue;
                        }
                        // ----- CHECK IMAGE FILE -----
                        else if ((string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "image")
                        {
                            string remote_json_data = (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["jsondata"];
                            // jsondata is a string holding the block's settings as JSON, so it is
                            // parsed a second time. The UTF-8 encode and decode round trip returns
                            // well-formed text unchanged before parsing.
                            JsonValue json_data = JsonValue.Parse(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(remote_json_data)));
                            var myData = json_data as JsonObject;
                            // The implicit JsonValue-to-string conversion yields the original
                            // image URL, the same key createImageElement looks up.
                            string remoteFileOriginal = myData["image"]["o"];
                            if (!isExistsInCache(remoteFileOriginal))
                            {
                                System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 3");
                                openMainWindow();
                                return;
                            }
                        }
                        // ----- CHECK IMAGE FILE -----
                        // ----- CHECK VIDEO FILE -----
                        else if ((string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "video")
                        {
                            string remote_json_data = (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["jsondata"];
                            JsonValue json_data = JsonValue.Parse(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(remote_json_data)));
                            var myData = json_data as JsonObject;
                            string remoteFileOriginal = myData["src"];
                            if (!isExistsInCache(remoteFileOriginal))
                            {
                                System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 4");
                                openMainWindow();
                                return;
                            }
                        }
                        // ----- CHECK VIDEO FILE -----
                        // ----- CHECK SLIDESHOW FILE -----
                        else if ((string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "slideshow")
                        {
                            string remote_json_data = (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["jsondata"];
                            JsonValue json_data = JsonValue.Parse(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(remote_json_data)));
                            var myData = json_data as JsonObject;
                            // A slideshow block fails on the first uncached slide; the slides
                            // after it are not checked.
                            var mySlideShowCount = myData["slideshow"].Count;
                            // loop for sources in slideshow
                            for (int l = 0; l < mySlideShowCount; l++)
                            {
                                string remoteFileOriginal = myData["slideshow"][l]["src"];
                                if (!isExistsInCache(remoteFileOriginal))
                                {
                                    System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 5");
                                    openMainWindow();
                                    return;
                                }
                            }
                        }
                        // ----- CHECK SLIDESHOW FILE -----
                        // ----- CHECK ANIMATION FILE -----
                        else if ((string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "animation")
                        {
                            string remote_json_data = (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["jsondata"];
                            JsonValue json_data = JsonValue.Parse(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(remote_json_data)));
                            var myData = json_data as JsonObject;
                            var remoteFileOriginal = myData["src"];
                            if (!isExistsInCache(remoteFileOriginal))
                            {
                                System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 6");
                                openMainWindow();
                                return;
                            }
                        }
                        // ----- CHECK ANIMATION FILE -----
                        // ----- CHECK VIDEO PROGRAM FILE -----
                        else if ((string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "video_program")
                        {
                            string remote_json_data = (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["jsondata"];
                            // Parsed straight from the string, with no encoding round trip, which
                            // gives the same result for well-formed text.
                            JsonValue json_data = JsonValue.Parse(remote_json_data);
                            var myData = json_data as JsonObject;
                            int videoProgramCount = myData["videoprogram"].Count;
                            for (int l = 0; l < videoProgramCount; l++)
                            {
                                string remoteVideoProgramOriginal = (string)myData["videoprogram"][l]["src"];
                                if (!isExistsInCache(remoteVideoProgramOriginal))
                                {
                                    System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 7");
                                    openMainWindow();
                                    return;
                                }
                            }
                        }
                        // ----- CHECK VIDEO PROGRAM FILE -----
                        // ----- CHECK MARQUEE & MESSAGE & WEBVIEW FILE -----
                        else if (
                                (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "marquee" ||
                                (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "message" ||
                                (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["feature_name"] == "htmleditor"
                            )
                        {
                            string remote_json_data = (string)targetCampaign["layouts"][i]["blocks"][j]["timelines"][k]["jsondata"];
                            JsonValue json_data = JsonValue.Parse(System.Text.Encoding.UTF8.GetString(System.Text.Encoding.UTF8.GetBytes(remote_json_data)));
                            var myData = json_data as JsonObject;
                            // Text blocks only reference a file when a custom font is attached.
                            // The test is a substring search on the raw JSON text, made before the
                            // parsed object is read.
                            if (remote_json_data.Contains("fontObject"))
                            {
                                string fontObjectRemoteFile = (string)myData["fontObject"]["file"];
                                if (!isExistsInCache(fontObjectRemoteFile))
                                {
                                    System.Console.WriteLine("OPEN MAIN WINDOWS AT checkCampaignFiles 8");
                                    openMainWindow();
                                    return;
                                }
                            }
                        }
                        // ----- CHECK MARQUEE & MESSAGE & WEBVIEW FILE -----
                    }
                }
            }
        }

        /// <summary>
        /// System.Timers Elapsed handler. It returns at once while a download pass or its retries
        /// are still running. Otherwise it starts fresh shared collections, sorts every scheduled
        /// campaign into force or no-force checks, and starts a new pass. Campaigns whose dates
        /// have fully passed are not collected at all.
        /// </summary>
        private void checkScheduleCampaign(Object source, ElapsedEventArgs e)
        {
            if (isRetryingDownload)
            {
                return;
            }
            filesToDownload = new List<string>();
            dictCampaignFiles = new Dictionary<string, List<string>>();
            dictTypeOfRemoteFiles = new Dictionary<string, string>();

            // repeating campaign
            string nowDate = (DateTime.Now.Date).ToString("yyyy-MM-dd", new CultureInfo("en-GB"));
            // Formatting and reparsing the date gives today at midnight, so the date comparisons
            // below ignore the time of day.
            DateTime today = DateTime.ParseExact(nowDate, "yyyy-MM-dd", new CultureInfo("en-GB"));
            string nowTime = (DateTime.Now).ToString("HH:mm");
            // A time-only ParseExact puts today's date on the parsed time, and the schedule times
            // get the same treatment, so comparisons cover hours and minutes only. For example, at
            // 09:30:45 the value is 09:30, which still lies inside a 09:00 to 09:30 window because
            // both ends are inclusive.
            DateTime nowTimeOfDay = DateTime.ParseExact(nowTime, "HH:mm", new CultureInfo("en-GB"));
            int countRepeatingCampaigns = myJsonObject["data"]["repeating_campaigns"].Count;
            for (int i = 0; i < countRepeatingCampaigns; i++)
            {
                string repeatingStartDate = (string)myJsonObject["data"]["repeating_campaigns"][i]["startdate"];
                DateTime repeatingStartDay = DateTime.ParseExact(repeatingStartDate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                string repeatingEndDate = (string)myJsonObject["data"]["repeating_campaigns"][i]["enddate"];
                DateTime repeatingEndDay = DateTime.ParseExact(repeatingEndDate, "yyyy-MM-dd", new CultureInfo("en-GB"));

                string repeatingStartTime = (string)myJsonObject["data"]["repeating_campaigns"][i]["starttime"];
                DateTime repeatingStartTimeOfDay = DateTime.ParseExact(repeatingStartTime, "HH:mm", new CultureInfo("en-GB"));
                string repeatingEndTime = (string)myJsonObject["data"]["repeating_campaigns"][i]["endtime"];
                DateTime repeatingEndTimeOfDay = DateTime.ParseExact(repeatingEndTime, "HH:mm", new CultureInfo("en-GB"));

                // The day number is matched as a substring of dow_string. With "1,3,5", Wednesday
                // (3) is found and Sunday (0) is not, giving -1. ToString on a string JsonValue
                // keeps its quotes, which does not affect a digit search.
                int nowDayOfWeek = (int)DateTime.Now.DayOfWeek;   // Return 0 --> Sunday, 1 --> Monday etc.
                var campaign = myJsonObject["data"]["repeating_campaigns"][i]["campaign"] as JsonObject;

                // Both date bounds are inclusive, so a campaign whose end date is today is still
                // in range.
                if (DateTime.Compare(today, repeatingStartDay) >= 0 && DateTime.Compare(today, repeatingEndDay) <= 0)
                {
                    // A weekly campaign on a day not in its list is still collected, without the
                    // force flag, so its files can be fetched ahead of time; the time check is
                    // skipped.
                    if 
                    (
                        (string)myJsonObject["data"]["repeating_campaigns"][i]["type"] == "weekly"
                        &&
                        myJsonObject["data"]["repeating_campaigns"][i]["dow_string"].ToString().IndexOf(nowDayOfWeek.ToString()) <= -1                        
                    )
                    {                        
                        // check files but it will not force download
                        collectCampaignResourceFiles(campaign);
                        continue;
                    }
                    // check time
                    if (DateTime.Compare(nowTimeOfDay, repeatingStartTimeOfDay) >= 0 && DateTime.Compare(nowTimeOfDay, repeatingEndTimeOfDay) <= 0)
                    {
                        collectCampaignResourceFiles(campaign, true);
                    }
                    else
                    {
                        // check files but it will not force download
                        collectCampaignResourceFiles(campaign);
                    }
                }
                else if (DateTime.Compare(today, repeatingStartDay) < 0)
                {
                    // check files but it will not force download
                    collectCampaignResourceFiles(campaign);
                }
            }

            // advance_and_schedule_campaigns
            int countAdvanceCampaigns = myJsonObject["data"]["advance_and_schedule_campaigns"].Count;
            // Permanent (default) campaigns are skipped here. Every other entry combines date and
            // time into one instant, and comparing it against DateTime.Now, seconds included,
            // decides its bucket. With end time 18:00, the moment 18:00:30 is already past the
            // end, so the campaign is neither current nor upcoming and is skipped.
            for (int i = 0; i < countAdvanceCampaigns; i++)
            {
                // not check playlist
                if((int)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["is_permanent"] == (int)AppLogic.ScheduledCampaign.IS_DEFAULT_CAMPAIGN.YES)
                {
                    continue;
                }
                string startDatetimeString = (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["startdate"] + " " + (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["starttime"];
                DateTime advanceStartdate = DateTime.ParseExact(startDatetimeString, "yyyy-MM-dd HH:mm", new CultureInfo("en-GB"));
                string endDatetimeString = (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["enddate"] + " " + (string)myJsonObject["data"]["advance_and_schedule_campaigns"][i]["endtime"];
                DateTime advanceEndDate = DateTime.ParseExact(endDatetimeString, "yyyy-MM-dd HH:mm", new CultureInfo("en-GB"));

                var campaign = myJsonObject["data"]["advance_and_schedule_campaigns"][i]["campaign"] as JsonObject;

                DateTime nowDateTime = DateTime.Now;
                
                if (DateTime.Compare(nowDateTime, advanceStartdate) >= 0 && DateTime.Compare(nowDateTime, advanceEndDate) <= 0)
                {
                    collectCampaignResourceFiles(campaign, true);
                }
                else if (DateTime.Compare(nowDateTime, advanceStartdate) < 0)
                {
                    // check files but it will not force download
                    collectCampaignResourceFiles(campaign);
                }
            }

            // START DOWNLOAD
            startDownloadFile();
        }

        /// <summary>
        /// Checks the campaign and each entry of its "link_campaigns" with the same flag, one level
        /// deep; linked campaigns of linked campaigns are not followed. Results accumulate in the
        /// shared download fields through the overload below.
        /// </summary>
        private void collectCampaignResourceFiles(JsonObject mainCampaign, bool isForceDownload = false)
        {
            var tmpCampaigns = new List<JsonObject>();
            tmpCampaigns.Add(mainCampaign);

            if (mainCampaign.ContainsKey("link_campaigns"))
            {
                for (int campaignIndex = 0; campaignIndex < mainCampaign["link_campaigns"].Count; campaignIndex++)
                {
                    tmpCampaigns.Add(mainCampaign["link_campaigns"][campaignIndex] as JsonObject);
                }
            }

            var campaigns = tmpCampaigns.ToArray();
            for (var campaignIndex = 0; campaignIndex < campaigns.Length; campaignIndex++)
            {
                this.checkCampaignFiles(campaigns[campaignIndex], isForceDownload);
            }
        }


        /// <summary>
        /// The flag is passed to ResourceFileHelper.checkCampaignFiles as isCheckLocalFile,
        /// together with the current type map and download list. The returned map and list replace
        /// the fields, so files from later campaigns in the same pass append to one queue.
        /// </summary>
        private void checkCampaignFiles(JsonObject targetCampaign, bool isCheckLocalFile)
        {            
            // get campaign uuid
            CampaignFileResource popResult = ResourceFileHelper.checkCampaignFiles(
                    targetCampaign,
                    NorvaLixConfig.GetAllCachedResourceFiles(),
                    isCheckLocalFile,
                    dictTypeOfRemoteFiles,
                    null,
                    filesToDownload
                );
            dictTypeOfRemoteFiles = popResult.dictTypeOfRemoteFiles;
            filesToDownload = popResult.filesToDownload;
            // One campaign can be reached by two schedule entries or links in one pass: it is
            // added once.
            if (!dictCampaignFiles.ContainsKey(popResult.campaign_uuid))
            {
                dictCampaignFiles.Add(popResult.campaign_uuid, popResult.fileList);
            }
        }

        /// <summary>
        /// Marks the pass as running before anything else, so a timer tick arriving during the
        /// awaits cannot rebuild the queue. Position -1 makes the first downloadNextFile call fetch
        /// index 0. If the server rejects the start notice, it waits 60 seconds and calls itself
        /// again, and the queue is kept.
        /// </summary>
        private async void startDownloadFile()
        {
            isRetryingDownload = true;
            currentPositionFileDownloading = -1;
            // notify server start download
            var task = NorvaLix.Models.Player.notifyStartDownloadCampaign(dictCampaignFiles);
            ServerError error = await task;
            if (error != null)
            {
                Thread.Sleep(60000); // sleep 60 seconds before retry
                startDownloadFile();
                return;
            }
            downloadNextFile();
        }


        /// <summary>
        /// Advances one file per call and ends the pass once the position reaches the end. With 3
        /// files, position 2 gives 2 + 1 &gt;= 3, so finishDownload runs. An empty queue finishes
        /// at once (0 &gt;= 0), and the server still receives both the start and the finish
        /// notices.
        /// </summary>
        private async void downloadNextFile()
        {
            isRetryingDownload = true;
            if (currentPositionFileDownloading + 1 >= filesToDownload.Count)
            {
                finishDownload();
            }
            else
            {
                currentPositionFileDownloading++;
                // notify this campagin download file currentPositionFileDownloading
                var task = NorvaLix.Models.Player.notifyDownloadingFileInCampaign(dictCampaignFiles);
                ServerError error = await task;
                if (error != null)
                {
                    // The increment is rolled back so the retry after 20 seconds targets the same
                    // index.
                    currentPositionFileDownloading--;
                    Thread.Sleep(20000); // sleep 20 seconds before retry
                    downloadNextFile();
                    return;
                }
                using (var myWebClient = new System.Net.WebClient())
                {
                    // ServicePointManager is process-wide, so this setting limits every later
                    // connection it governs to TLS 1.2.
                    System.Net.ServicePointManager.SecurityProtocol = System.Net.SecurityProtocolType.Tls12;
                    // The file is written under its URL file name first, for example
                    // ".../clip.mp4" becomes LOCAL_DIRECTORY + "clip.mp4", and it is renamed only
                    // when the download succeeds.
                    string localFilename = NorvaLixConfig.LOCAL_DIRECTORY + Path.GetFileName(filesToDownload[currentPositionFileDownloading]);
                    Console.WriteLine("URL: " + filesToDownload[currentPositionFileDownloading]);

                    // Add the value of "position" variable
                    myWebClient.QueryString.Add("position", currentPositionFileDownloading.ToString());
                    myWebClient.QueryString.Add("remote_url", filesToDownload[currentPositionFileDownloading]);
                    myWebClient.QueryString.Add("filename", Path.GetFileName(filesToDownload[currentPositionFileDownloading]));

                    System.Console.WriteLine("REFRESH DOWNLOAD FIRED1");
                    myWebClient.DownloadFileCompleted += DownloadFileCompleted_Handler;
                    myWebClient.DownloadProgressChanged += DownloadFileProgressChanged_Handler;
                    // Returns immediately; the completion handler continues the chain by calling
                    // downloadNextFile.
                    myWebClient.DownloadFileAsync(new System.Uri(filesToDownload[currentPositionFileDownloading]), localFilename);
                }
            }
        }

        /// <summary>
        /// Progress is shown 1-based: a stored position of "0" prints as file 1 of the queue's
        /// count. Dispatcher.Invoke runs the output on the UI thread and waits for it. The type
        /// label comes from dictTypeOfRemoteFiles, keyed by remote URL.
        /// </summary>
        private void DownloadFileProgressChanged_Handler(object sender, DownloadProgressChangedEventArgs e)
        {
            var myWebClient = sender as WebClient;
            int position = Int32.Parse(myWebClient.QueryString["position"]);
            position++;
            Application.Current.Dispatcher.Invoke(
                new Action(
                    () =>
                    {
                        System.Console.WriteLine("Downloading " + dictTypeOfRemoteFiles[myWebClient.QueryString["remote_url"]] + " file " + position + " / " + filesToDownload.Count + " files");
                        System.Console.WriteLine(UtilityHelper.FormatBytes(e.BytesReceived) + " of " + UtilityHelper.FormatBytes(e.TotalBytesToReceive));
                    }
                )
            );
        }

        /// <summary>
        /// Reads the file's position from the WebClient rather than from
        /// currentPositionFileDownloading, then retries, skips or stores the file.
        /// </summary>
        private void DownloadFileCompleted_Handler(object sender, AsyncCompletedEventArgs e)
        {
            var myWebClient = sender as WebClient;
            int tmpPosition = Int32.Parse(myWebClient.QueryString["position"]);
            System.Console.WriteLine("COMPLETED DOWNLOAD HANDLER");
            string downloadingFile = NorvaLixConfig.LOCAL_DIRECTORY + Path.GetFileName(filesToDownload[tmpPosition]);
            // On failure or cancel, the partial file is deleted and the position is moved back, so
            // the same file is tried again, up to three tries in all; then the pass goes on with the
            // next file, and the failed one, not cached, is tried again by the next pass.
            if (e.Cancelled || e.Error != null)
            {
                System.Console.WriteLine("DOWNLOAD FAILED");
                myWebClient.CancelAsync();
                try
                {
                    if (File.Exists(downloadingFile))
                    {
                        // download new file again
                        File.Delete(downloadingFile);
                    }
                }
                catch (IOException ex)
                {
                    Console.WriteLine(ex.ToString());
                }


                // failedAttemptsOfFile is one counter shared by the whole queue and reset by any
                // success. First failure: 1 < 3, step back. Second: 2, step back. Third: 3, reset
                // to 0 and keep the position, so downloadNextFile moves on to the next file.
                failedAttemptsOfFile++;
                if (failedAttemptsOfFile < 3)
                {
                    currentPositionFileDownloading--;
                }
                else
                {
                    failedAttemptsOfFile = 0;
                }
                downloadNextFile();
            }
            else
            {
                failedAttemptsOfFile = 0;
                // download finished
                string localCacheFilename = UtilityHelper.RandomString(15) + Path.GetExtension(filesToDownload[tmpPosition]);
                // check if file exists in local
                if (!File.Exists(downloadingFile))
                {
                    // The download reported success but no file exists; openMainWindow is called,
                    // and this branch does not continue the chain.
                    openMainWindow();
                }
                else
                {
                    File.Move(downloadingFile, NorvaLixConfig.LOCAL_DIRECTORY + localCacheFilename);
                    // Records the remote URL against the new local name, the mapping that cache
                    // checks read.
                    NorvaLixConfig.addNewDownloadCache(filesToDownload[tmpPosition], localCacheFilename);
                    downloadNextFile();
                }
            }
        }

        /// <summary>
        /// Sends the finish notice. On success it clears isRetryingDownload so the next timer tick
        /// may start a new pass; on failure it keeps the flag set, waits 20 seconds and sends the
        /// notice again.
        /// </summary>
        private async void finishDownload()
        {
             // notify server finish download
            var task = NorvaLix.Models.Player.notifyFinishDownloadCampaign(dictCampaignFiles);
            ServerError error = await task;
            if (error != null)
            {
                isRetryingDownload = true;
                Thread.Sleep(20000); // sleep 20 seconds before retry
                finishDownload();
                return;
            }
            isRetryingDownload = false;
        }

        /// <summary>
        /// DragMove needs the left button held, which this handler's event guarantees. It is only
        /// called in the Normal state, so a maximized or minimized window is not moved.
        /// </summary>
        private void RootWindow_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            // Begin dragging the window
            if (WindowState == WindowState.Normal)
            {
                this.DragMove();
            }
        }
    }
}
