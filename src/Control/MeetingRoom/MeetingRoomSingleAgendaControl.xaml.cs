/*
 * Shows only the earliest upcoming agenda across the given meeting rooms, in four text blocks,
 * refreshed at the start of each minute. setRooms gathers every room's agendas and must run before
 * the control loads; the values from setFontSize, SetColor and SetFontFamily are read at that
 * point too, because OnLoaded sizes the text from the control's width and then runs
 * filterAgendaAndShow. That method drops past, off-day and repeated-room agendas, writes style and
 * a time label onto the rest and sorts them by start. It then writes the first one straight into
 * the text blocks, or hides them all when none remain. A one-second timer repeats the pass on the
 * UI thread at second zero until Unloaded disposes it, and a left-button release raises the
 * bubbling Click routed event.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Json;
using System.Runtime.CompilerServices;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using NorvaLix.Helpers;
using NorvaLix.Models;

namespace NorvaLix.Control.MeetingRoom
{
    /// <summary>
    /// Interaction logic for MeetingRoomSingleAgendaControl.xaml
    /// </summary>
    
    public partial class MeetingRoomSingleAgendaControl : System.Windows.Controls.UserControl
    {
        
        /// <summary>
        /// Parsed rooms from setRooms; having more than one sets isMultipleRoom on each kept
        /// agenda.
        /// </summary>
        List<Models.MeetingRoom> masterRoomInfoes;
        /// <summary>
        /// Every room's agendas, collected by setRooms and filtered again each minute. It stays
        /// null until setRooms runs, and the first pass in OnLoaded reads its Count.
        /// </summary>
        List<MeetingRoomAgenda> allAgendas;
        /// <summary>
        /// All agendas left by the last pass, sorted by start; only the first is drawn, and the
        /// whole list is exposed through MeetingRoomAgenda.
        /// </summary>
        List<MeetingRoomAgenda> showingAgendas;
        
        JsonArray meetingRoom;
        
        /// <summary>
        /// Scale factor set by setFontSize and turned into actual sizes in OnLoaded.
        /// </summary>
        int fontSize = 0;

        /// <summary>
        /// Colors with a leading '#', stored by SetColor. filterAgendaAndShow copies them onto the
        /// agenda and parses them back into brushes, so SetColor must run before any pass that
        /// finds an agenda.
        /// </summary>
        string titleColor;
        string subtitleColor;
        string dateColor;
        string roomColor;
        string roomBGColor;
        string dividerColor;

        /// <summary>
        /// Null means the text blocks keep their own font, because the font is only assigned when
        /// this is set.
        /// </summary>
        FontFamily fontFamily = null;

        /// <summary>
        /// 1 turns a filter on; any other value means off.
        /// </summary>
        int showOnlyCurrentDate = 0;
        int oneAgendaPerRoom = 0;

        /// <summary>
        /// Bubbling routed event, so Click can be handled on an ancestor as well as on the control.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(
                "Click",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(MeetingRoomSingleAgendaControl));
        

        public string layout { get; set; }

        public MeetingRoomSingleAgendaControl()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            this.Unloaded += MeetingRoomSingleAgendaControl_Unloaded;
            // Preview tunnelling means the release is seen here before any child element can
            // handle it.
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler((sender, args) => OnClick());
        }


        /// <summary>
        /// Sizes from OnLoaded: the title uses the base, the subtitle base minus 1, the date base
        /// minus 3 and the room base minus 5 with a floor of 6.
        /// </summary>
        int baseFontSize;
        int agendaFontSize;
        int subtitleFontSize;
        int roomFontSize;
        /// <summary>
        /// Exists only between load and unload.
        /// </summary>
        private Timer zeroSecondTimer = null;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {

            // Example: fontSize 7 at ActualWidth 1200 gives (7/7)*12 = 12, so the subtitle is 11
            // and the date 9; the int cast truncates, so 12.9 becomes 12.
            baseFontSize = (int)((fontSize / 7.0) * (this.ActualWidth / 100.0));
            subtitleFontSize = (baseFontSize - 1);
            agendaFontSize = (baseFontSize - 3);

            // Tests the scaled size, as the single column control does: below 11 the room size
            // stays at 6, otherwise it is base minus 5.
            if ((baseFontSize - 5) < 6)
            {
                roomFontSize = 6;
            }
            else
            {
                roomFontSize = (baseFontSize - 5);
            }

            // The first pass fills the text blocks; the sizes must be computed before it, because
            // the pass copies them onto the agenda and into the blocks.
            filterAgendaAndShow();

            // Ticks every second on a thread-pool thread; only a tick at second zero does any
            // work.
            zeroSecondTimer = new Timer();
            zeroSecondTimer.Elapsed += CheckAndRefreshData;
            zeroSecondTimer.Interval = 1000;
            zeroSecondTimer.Enabled = true;
        }

        private void CheckAndRefreshData(object source, ElapsedEventArgs e)
        {
            // One refresh per minute, which matches filterAgendaAndShow ignoring seconds when it
            // decides whether an agenda has ended.
            if (DateTime.Now.Second == 0)
            {
                // The pass writes to text blocks, which only the UI thread may touch, so it runs
                // through the dispatcher; no ItemsSource needs resetting because the blocks are
                // filled directly.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    filterAgendaAndShow();
                }));
            }
        }

        private void MeetingRoomSingleAgendaControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Stops refreshing once the control leaves the tree; clearing the field lets OnLoaded
            // start a new timer if the control is shown again.
            if (zeroSecondTimer != null)
            {
                zeroSecondTimer.Dispose();
                zeroSecondTimer = null;
            }
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            // Only the exact string 'transparent' selects a transparent brush. Otherwise color is
            // hex without '#', such as '336699', and BrushConverter throws on text it cannot
            // parse.
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                var converter = new System.Windows.Media.BrushConverter();
                this.Background = (Brush)converter.ConvertFrom("#" + color);
            }
        }

        public void setFontSize(int fontSize)
        {
            // Only stored here; OnLoaded turns it into the actual sizes.
            this.fontSize = fontSize;
        }

        public void SetColor(string titleColor, string subtitleColor, string dateColor, string roomColor, string roomBGColor, string dividerColor)
        {
            // A '#' is prepended here, so callers pass bare hex such as 'FFFFFF'; the later
            // ConvertFrom calls depend on the prefix.
            this.titleColor = "#"+titleColor;
            this.subtitleColor = "#"+subtitleColor;
            this.dateColor = "#"+dateColor;
            this.roomColor = "#"+roomColor;
            this.roomBGColor = "#"+roomBGColor;
            this.dividerColor = "#"+dividerColor;

            Console.WriteLine("TITLE COLOR: " + this.titleColor);
        }

        public void SetFontFamily(string fontFamilyName)
        {
            // With no font object, the GUID branch cannot match; any name except 'default' is
            // looked up among the packaged fonts.
            SetFontFamily(fontFamilyName, null);
        }

        public void SetFontFamily(string fontFamilyName, JsonObject fontObject) {
            Dictionary<string, string> cachedFiles = NorvaLixConfig.GetAllCachedResourceFiles();

            FontFamily ff = null;

            // Custom fonts: if UtilityHelper.IsGuid accepts the name and a font object is given,
            // WPF looks in the files in NorvaLixConfig.LOCAL_DIRECTORY and picks the family named
            // by the object's 'name' value.
            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
            {
                ff = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (string)fontObject["name"]);
                
                Console.WriteLine("CUSTOM FONT: file:///" + NorvaLixConfig.LOCAL_DIRECTORY +"/#" + (string)fontObject["name"]);
            }
            else if (fontFamilyName != "default")
            {

                // Packaged fonts live under Fonts/<name>/ in the application resources and have
                // the family <name>.
                ff = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }

            // 'default' stores null and clears an earlier choice; text blocks styled by an earlier
            // pass keep that font, because null is never assigned to them.
            fontFamily = ff;
        }

        public void setRooms(JsonArray jsonRooms, int showOnlyCurrentDate, int oneAgendaPerRoom)
        {
            // The switches only take effect on the next filter pass.
            this.showOnlyCurrentDate = showOnlyCurrentDate;
            this.oneAgendaPerRoom = oneAgendaPerRoom;

            masterRoomInfoes = Models.MeetingRoom.convertJsonToList(jsonRooms);

            allAgendas = new List<MeetingRoomAgenda>();

            for (int i = 0; i < masterRoomInfoes.Count; i++)
            {
                Console.WriteLine("ADDING AGENDA OF ROOM: " + masterRoomInfoes[i].name + " HAS TOTAL AGENDA: " + masterRoomInfoes[i].agendas.Count);
                // Room order, then each room's own order, decides which agenda stands for a room
                // when one agenda per room is on.
                allAgendas.AddRange(masterRoomInfoes[i].agendas);
            }

        }

        private void filterAgendaAndShow()
        {
            // Rooms already represented, checked only when oneAgendaPerRoom is 1.
            Dictionary<string, bool> roomMap = new Dictionary<string, bool>();

            showingAgendas = new List<MeetingRoomAgenda>();

            // Compared as text with startdate and enddate, so those must use this yyyy-MM-dd form.
            String now = DateTime.Now.Date.ToString("yyyy-MM-dd", new CultureInfo("en-GB"));

            String nowString = DateTime.Now.ToString("yyyy-MM-dd HH:mm", new CultureInfo("en-GB"));
            // Going through a format with no seconds truncates them: 14:05:59 becomes 14:05:00, so
            // an agenda ending at 14:05:00 stays shown until 14:06.
            DateTime now2 = DateTime.ParseExact(nowString, "yyyy-MM-dd HH:mm", new CultureInfo("en-GB"));

            for (int i = 0; i < allAgendas.Count; i++)
            {
                // check unique room
                Console.WriteLine("ALL AGENDA AT: " + i);
                if (oneAgendaPerRoom == 1)
                {
                    Console.WriteLine("     - One Agenda Per Room");
                    // A room is marked only when one of its agendas is kept, so the first upcoming
                    // agenda in allAgendas order stands for the room, even if a later one in that
                    // list starts earlier.
                    if (roomMap.ContainsKey(allAgendas[i].meetingRoom.uuid))
                    {
                        Console.WriteLine("         - Already has this room to show");
                        // skip because has shown the same room
                        continue;
                    }
                }

                // check current date filter
                if (showOnlyCurrentDate == 1)
                {
                    Console.WriteLine("     - Show only current date");
                    // Kept if it starts or ends today; a multi-day agenda that covers today only
                    // in its middle is skipped.
                    if (now != allAgendas[i].startdate && now != allAgendas[i].enddate)
                    {
                        Console.WriteLine("         - It is not today");
                        // if not today
                        continue;
                    }
                }

                Console.WriteLine("AGENDA DATE TIME: " + allAgendas[i].startdatetime);

                // ParseExact requires exactly yyyy-MM-dd HH:mm:ss and throws on any other form.
                DateTime endDatetime = DateTime.ParseExact(allAgendas[i].enddatetime, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-GB"));

                // Kept while its end is at or after the current minute, so agendas already running
                // stay.
                if (DateTime.Compare(now2, endDatetime) <= 0)
                {

                    // The style is written onto the shared agenda object and read back below when
                    // the first agenda is drawn.
                    Console.WriteLine("     - It is upcoming event");
                    
                    // upcoming
                    allAgendas[i].roomColor = roomColor;
                    allAgendas[i].roomBGColor = roomBGColor;
                    allAgendas[i].titleColor = titleColor;
                    allAgendas[i].subtitleColor = subtitleColor;
                    allAgendas[i].dateColor = dateColor;
                    allAgendas[i].dividerColor = dividerColor;
                    allAgendas[i].fontFamily = fontFamily;
                    allAgendas[i].titleFontSize = baseFontSize;
                    allAgendas[i].subtitleFontSize = subtitleFontSize;
                    allAgendas[i].dateFontSize = agendaFontSize;
                    allAgendas[i].roomFontSize = roomFontSize;
                    // Counts the rooms given to setRooms, not the rooms with kept agendas.
                    allAgendas[i].isMultipleRoom = masterRoomInfoes.Count > 1;

                    // Four label shapes come from two questions: does it start today, and does it
                    // end on its start day. Day parts use the current culture's short month name.
                    if (now == allAgendas[i].startdate && allAgendas[i].startdate == allAgendas[i].enddate)
                    {
                        // finish on the same day
                        allAgendas[i].agendaDateTime = allAgendas[i].starttime + " - " + allAgendas[i].endtime;
                    }
                    else if (now == allAgendas[i].startdate && allAgendas[i].startdate != allAgendas[i].enddate)
                    {
                        // finish on different day
                        DateTime nextday = DateTime.ParseExact(allAgendas[i].enddate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        // Starts today and ends later: the end day is inserted before endtime.
                        allAgendas[i].agendaDateTime = allAgendas[i].starttime + " - " + String.Format("{0:dd MMM},", nextday) + " " + allAgendas[i].endtime;
                    }
                    else if (now != allAgendas[i].startdate && allAgendas[i].startdate == allAgendas[i].enddate)
                    {
                        // start on different day
                        DateTime isday = DateTime.ParseExact(allAgendas[i].startdate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        // A single-day agenda on another day, possible only with
                        // showOnlyCurrentDate off: its day leads the label.
                        allAgendas[i].agendaDateTime = String.Format("{0:dd MMM},", isday) + " " + allAgendas[i].starttime + " - " + allAgendas[i].endtime;
                    }
                    else if (now != allAgendas[i].startdate && allAgendas[i].startdate != allAgendas[i].enddate)
                    {
                        // start and finish on different day
                        DateTime isday = DateTime.ParseExact(allAgendas[i].startdate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        DateTime nextday = DateTime.ParseExact(allAgendas[i].enddate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        // A multi-day agenda that started on an earlier day: both the start day
                        // and the end day are shown.
                        allAgendas[i].agendaDateTime = String.Format("{0:dd MMM},", isday) + " " + allAgendas[i].starttime + " - " + String.Format("{0:dd MMM},", nextday) + " " + allAgendas[i].endtime; ;
                    }
                    else
                    {
                        // fall back
                        allAgendas[i].agendaDateTime = allAgendas[i].startdatetime + " - " + allAgendas[i].enddatetime;
                    }
                    showingAgendas.Add(allAgendas[i]);

                    if (oneAgendaPerRoom == 1)
                    {
                        roomMap[allAgendas[i].meetingRoom.uuid] = true;
                    }
                }
                else
                {
                    Console.WriteLine("     - It is past event");
                }
            }

            // sort by start date
            showingAgendas.Sort(delegate (MeetingRoomAgenda x, MeetingRoomAgenda y) {
                // Orders by parsed startdatetime; List.Sort is not stable, so among equal starts
                // any one may end up first and be drawn.
                DateTime xDate = DateTime.ParseExact(x.startdatetime, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-GB"));
                DateTime yDate = DateTime.ParseExact(y.startdatetime, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-GB"));
                return DateTime.Compare(xDate, yDate);
            });

            // Only the earliest agenda is drawn; an empty result hides all four blocks.
            if (showingAgendas.Count > 0)
            {
                MeetingRoomAgenda ag = showingAgendas[0];
                txtRoom.Text = ag.meetingRoom.name;
                txtTitle.Text = ag.title;
                txtSubtitle.Text = ag.subtitle;
                txtDate.Text = ag.agendaDateTime;

                if (fontFamily != null)
                {
                    txtRoom.FontFamily = fontFamily;
                    txtTitle.FontFamily = fontFamily;
                    txtSubtitle.FontFamily = fontFamily;
                    txtDate.FontFamily = fontFamily;
                }

                // Sizes are applied again on every pass.
                txtRoom.FontSize = roomFontSize;
                txtTitle.FontSize = baseFontSize;
                txtSubtitle.FontSize = subtitleFontSize;
                txtDate.FontSize = agendaFontSize;

                // A null or empty subtitle collapses its block so it takes no space.
                if ((ag.subtitle == null) || (ag.subtitle == ""))
                {
                    txtSubtitle.Visibility = Visibility.Collapsed;
                }
                else
                {
                    txtSubtitle.Visibility = Visibility.Visible;
                }
                

                // These parse the '#'-prefixed strings that SetColor stored and that were copied
                // onto ag above.
                var converter = new BrushConverter();

                txtRoom.Foreground = (Brush)converter.ConvertFrom(ag.roomColor);
                txtRoom.Background = (Brush)converter.ConvertFrom(ag.roomBGColor);
                txtTitle.Foreground = (Brush)converter.ConvertFrom(ag.titleColor);
                txtSubtitle.Foreground = (Brush)converter.ConvertFrom(ag.subtitleColor);
                txtDate.Foreground = (Brush)converter.ConvertFrom(ag.dateColor);

                // The room block is filled and colored but stays collapsed, while the title and
                // date are shown whenever an agenda exists.
                txtRoom.Visibility = Visibility.Collapsed;
                txtTitle.Visibility = Visibility.Visible;
                txtDate.Visibility = Visibility.Visible;
            }
            else
            {
                txtRoom.Visibility = Visibility.Collapsed;
                txtTitle.Visibility = Visibility.Collapsed;
                txtSubtitle.Visibility = Visibility.Collapsed;
                txtDate.Visibility = Visibility.Collapsed;
            }
        }

        public List<MeetingRoomAgenda> MeetingRoomAgenda
        {
            // Exposes every kept agenda, even though only the first is drawn.
            get => showingAgendas;
        }

        // Provide CLR accessors for the event
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        // This method raises the Click event
        private void RaiseClickEvent()
        {
            // The bubbling event starts at this control, so handlers on ancestors run after any
            // attached to the control itself.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MeetingRoomSingleAgendaControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        private void OnClick()
        {
            RaiseClickEvent();
        }
    }
    
}
