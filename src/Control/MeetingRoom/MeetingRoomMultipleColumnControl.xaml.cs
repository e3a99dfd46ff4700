/*
 * Shows the upcoming agendas of one or more meeting rooms as a list, refreshed at the start of
 * every minute. setRooms must run before the control loads, and the values from setFontSize,
 * SetColor and SetFontFamily are read at load, because OnLoaded sizes the text from the control's
 * width and then runs filterAgendaAndShow over the agendas that setRooms gathered.
 * filterAgendaAndShow drops past, off-day or repeated-room agendas. It writes the stored colors,
 * font, sizes and a formatted time label onto each agenda it keeps, then sorts them by start into
 * showingAgendas, which the MeetingRoomAgenda property exposes for binding. A one-second timer
 * repeats that pass on the UI thread when the clock's seconds read zero, and Unloaded disposes the
 * timer. Releasing the left mouse button anywhere on the control raises the bubbling Click routed
 * event.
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
    /// Interaction logic for MeetingRoomMultipleColumnControl.xaml
    /// </summary>
    
    public partial class MeetingRoomMultipleColumnControl : System.Windows.Controls.UserControl
    {
        
        /// <summary>
        /// Rooms parsed by setRooms; whether there is more than one sets isMultipleRoom on every
        /// kept agenda.
        /// </summary>
        List<Models.MeetingRoom> masterRoomInfoes;
        /// <summary>
        /// Every agenda of every room, built by setRooms and filtered again on each refresh; it
        /// stays null until setRooms runs, and OnLoaded reads its Count, so setRooms must come
        /// before the control loads.
        /// </summary>
        List<MeetingRoomAgenda> allAgendas;
        /// <summary>
        /// A new list is built on every filter pass and exposed through MeetingRoomAgenda.
        /// </summary>
        List<MeetingRoomAgenda> showingAgendas;
        
        JsonArray meetingRoom;
        
        /// <summary>
        /// Scale factor from setFontSize, turned into actual sizes in OnLoaded.
        /// </summary>
        int fontSize = 0;

        /// <summary>
        /// Hex colors with a leading '#', stored by SetColor and copied onto each kept agenda; null
        /// until SetColor runs.
        /// </summary>
        string titleColor;
        string subtitleColor;
        string dateColor;
        string roomColor;
        string roomBGColor;
        string dividerColor;

        /// <summary>
        /// Null means no font choice; SetFontFamily sets it.
        /// </summary>
        FontFamily fontFamily = null;

        /// <summary>
        /// Switches stored by setRooms: 1 turns a filter on, and any other value leaves it off.
        /// </summary>
        int showOnlyCurrentDate = 0;
        int oneAgendaPerRoom = 0;

        /// <summary>
        /// Bubbling routed event, so an ancestor element can handle Click from any instance of this
        /// control.
        /// </summary>
        public static readonly RoutedEvent ClickEvent =
            EventManager.RegisterRoutedEvent(
                "Click",
                RoutingStrategy.Bubble,
                typeof(RoutedEventHandler),
                typeof(MeetingRoomMultipleColumnControl));
        

        public string layout { get; set; }

        public MeetingRoomMultipleColumnControl()
        {
            InitializeComponent();
            this.Loaded += OnLoaded;
            this.Unloaded += MeetingRoomMultipleColumnControl_Unloaded;
            // The preview event tunnels down before child elements see the release, so a release
            // anywhere on the control raises Click, even if a child later handles the mouse.
            this.PreviewMouseLeftButtonUp += new MouseButtonEventHandler((sender, args) => OnClick());
        }


        /// <summary>
        /// Set by OnLoaded and copied onto agendas: titles use baseFontSize, dates agendaFontSize,
        /// subtitles subtitleFontSize and room labels roomFontSize.
        /// </summary>
        int baseFontSize;
        int agendaFontSize;
        int subtitleFontSize;
        int roomFontSize;
        /// <summary>
        /// Created on each load and disposed on unload; null while the control is not loaded.
        /// </summary>
        private Timer zeroSecondTimer = null;

        private void OnLoaded(object sender, RoutedEventArgs e)
        {

            // fontSize counts in sevenths per 100 pixels of rendered width, so text scales with
            // the control: fontSize 14 at ActualWidth 1000 gives (14/7)*10 = 20, and the cast
            // truncates. ActualWidth is only known after layout, which is why this runs in Loaded.
            baseFontSize = (int)((fontSize / 7.0) * (this.ActualWidth / 100.0));
            // Subtitles are 3 smaller: a base of 20 gives 17.
            subtitleFontSize = (baseFontSize - 3);
            agendaFontSize = baseFontSize;

            // The room labels never drop below 6: a scaled size below 11 pins them at 6.
            if ((baseFontSize - 5) < 6)
            {
                roomFontSize = 6;
            }
            else
            {
                roomFontSize = baseFontSize;
            }

            // Runs before DataContext is set, so the first binding pass already sees the filtered
            // list.
            filterAgendaAndShow();

            // Bindings that have no source of their own resolve against this control's properties.
            this.DataContext = this;

            // System.Timers.Timer raises Elapsed on a thread-pool thread, so the handler marshals
            // back to the UI thread; a one-second tick lets it catch the start of each minute.
            zeroSecondTimer = new Timer();
            zeroSecondTimer.Elapsed += CheckAndRefreshData;
            zeroSecondTimer.Interval = 1000;
            zeroSecondTimer.Enabled = true;
        }

        private void CheckAndRefreshData(object source, ElapsedEventArgs e)
        {
            // Only the tick at second zero does any work, so the list refreshes once per minute.
            // This matches filterAgendaAndShow, which ignores seconds when it decides whether an
            // agenda has ended.
            if (DateTime.Now.Second == 0)
            {
                // Invoke blocks the timer thread until the UI thread has rebuilt the list and
                // reset ItemsSource, since both touch UI-bound objects.
                Application.Current.Dispatcher.Invoke(new System.Action(() =>
                {
                    filterAgendaAndShow();
                    // The binding read the old list once; the new one is handed on.
                    lvMeetingRoom.ItemsSource = MeetingRoomAgenda;
                }));
            }
        }

        private void MeetingRoomMultipleColumnControl_Unloaded(object sender, RoutedEventArgs e)
        {
            // Disposing stops further Elapsed calls, so a removed control no longer refreshes;
            // clearing the field lets a later load start a new timer.
            if (zeroSecondTimer != null)
            {
                zeroSecondTimer.Dispose();
                zeroSecondTimer = null;
            }
        }

        public void SetBackgroundColor(string color, string transparent)
        {
            // Only the exact string 'transparent' gives a transparent background. Any other value,
            // null included, parses color as hex after a '#' (for example 'FF0000' for red), and
            // BrushConverter throws on text it cannot parse.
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
            // Only stored here; OnLoaded derives the sizes from it, so a change takes effect at
            // the next load.
            this.fontSize = fontSize;
        }

        public void SetColor(string titleColor, string subtitleColor, string dateColor, string roomColor, string roomBGColor, string dividerColor)
        {
            // Callers pass bare hex and a '#' is added so BrushConverter can parse it, so 'FF0000'
            // becomes '#FF0000'. Agendas only pick up the values on the next filter pass.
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
            // With no font object, the GUID branch cannot match, so any name except 'default' is
            // looked up among the packaged fonts.
            SetFontFamily(fontFamilyName, null);
        }

        public void SetFontFamily(string fontFamilyName, JsonObject fontObject) {
            Dictionary<string, string> cachedFiles = NorvaLixConfig.GetAllCachedResourceFiles();

            FontFamily ff = null;

            // If UtilityHelper.IsGuid accepts the name and a font object is given, the font comes
            // from the files in NorvaLixConfig.LOCAL_DIRECTORY, using WPF's '#Family' syntax with
            // the object's 'name' value.
            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
            {
                ff = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (string)fontObject["name"]);
                
                Console.WriteLine("CUSTOM FONT: file:///" + NorvaLixConfig.LOCAL_DIRECTORY +"/#" + (string)fontObject["name"]);
            }
            else if (fontFamilyName != "default")
            {

                // Any other name except 'default' loads from the application resources under
                // Fonts/<name>/, with a family also called <name>.
                ff = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }

            // 'default' leaves ff null, which clears any earlier choice.
            fontFamily = ff;
        }

        public void setRooms(JsonArray jsonRooms, int showOnlyCurrentDate, int oneAgendaPerRoom)
        {
            // The switches are only stored here; nothing is filtered until the next
            // filterAgendaAndShow.
            this.showOnlyCurrentDate = showOnlyCurrentDate;
            this.oneAgendaPerRoom = oneAgendaPerRoom;

            masterRoomInfoes = Models.MeetingRoom.convertJsonToList(jsonRooms);

            allAgendas = new List<MeetingRoomAgenda>();

            for (int i = 0; i < masterRoomInfoes.Count; i++)
            {
                Console.WriteLine("ADDING AGENDA OF ROOM: " + masterRoomInfoes[i].name + " HAS TOTAL AGENDA: " + masterRoomInfoes[i].agendas.Count);
                // Agendas are appended room by room, each in its room's own order; this order
                // decides which agenda stands for a room when oneAgendaPerRoom is 1.
                allAgendas.AddRange(masterRoomInfoes[i].agendas);
            }

        }

        private void filterAgendaAndShow()
        {
            // Uuids of rooms already shown, used only when oneAgendaPerRoom is 1.
            Dictionary<string, bool> roomMap = new Dictionary<string, bool>();

            showingAgendas = new List<MeetingRoomAgenda>();

            // Today's date as yyyy-MM-dd text; startdate and enddate are compared with it as
            // strings, so they must use the same form.
            String now = DateTime.Now.Date.ToString("yyyy-MM-dd", new CultureInfo("en-GB"));

            String nowString = DateTime.Now.ToString("yyyy-MM-dd HH:mm", new CultureInfo("en-GB"));
            // Formatting to minutes and parsing back drops the seconds: at 10:30:45 now2 is
            // 10:30:00, so an agenda ending at 10:30:00 still counts as upcoming for the rest of
            // that minute.
            DateTime now2 = DateTime.ParseExact(nowString, "yyyy-MM-dd HH:mm", new CultureInfo("en-GB"));

            for (int i = 0; i < allAgendas.Count; i++)
            {
                // check unique room
                Console.WriteLine("ALL AGENDA AT: " + i);
                if (oneAgendaPerRoom == 1)
                {
                    Console.WriteLine("     - One Agenda Per Room");
                    // A room is marked only after one of its agendas is kept, so its past or
                    // off-day agendas do not block a later one. The agenda kept is the first
                    // upcoming one in allAgendas order, not necessarily the one that starts
                    // earliest.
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
                    // An agenda counts as today if it starts or ends today; one that only spans
                    // today in the middle of several days is dropped.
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

                // Keeps agendas that end at or after the current minute, which includes agendas
                // already running.
                if (DateTime.Compare(now2, endDatetime) <= 0)
                {

                    // The style, the sizes and the time label are written onto the agenda object
                    // itself, which is the same object held in masterRoomInfoes.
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
                    // True whenever setRooms received more than one room, even if only one of them
                    // has agendas kept.
                    allAgendas[i].isMultipleRoom = masterRoomInfoes.Count > 1;

                    // The label takes one of four shapes, chosen by whether the agenda starts
                    // today and whether it ends on its start day. A same-day agenda today reads
                    // 'starttime - endtime'; the other shapes add a day and short month in the
                    // current culture, plus a comma.
                    if (now == allAgendas[i].startdate && allAgendas[i].startdate == allAgendas[i].enddate)
                    {
                        // finish on the same day
                        allAgendas[i].agendaDateTime = allAgendas[i].starttime + " - " + allAgendas[i].endtime;
                    }
                    else if (now == allAgendas[i].startdate && allAgendas[i].startdate != allAgendas[i].enddate)
                    {
                        // finish on different day
                        DateTime nextday = DateTime.ParseExact(allAgendas[i].enddate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        // Starts today and ends on a later day: the end day goes before endtime.
                        allAgendas[i].agendaDateTime = allAgendas[i].starttime + " - " + String.Format("{0:dd MMM},", nextday) + " " + allAgendas[i].endtime;
                    }
                    else if (now != allAgendas[i].startdate && allAgendas[i].startdate == allAgendas[i].enddate)
                    {
                        // start on different day
                        DateTime isday = DateTime.ParseExact(allAgendas[i].startdate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        // A single-day agenda on another day, which passes only with
                        // showOnlyCurrentDate off: its day comes before both times.
                        allAgendas[i].agendaDateTime = String.Format("{0:dd MMM},", isday) + " " + allAgendas[i].starttime + " - " + allAgendas[i].endtime;
                    }
                    else if (now != allAgendas[i].startdate && allAgendas[i].startdate != allAgendas[i].enddate)
                    {
                        // start and finish on different day
                        DateTime isday = DateTime.ParseExact(allAgendas[i].startdate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        DateTime nextday = DateTime.ParseExact(allAgendas[i].enddate, "yyyy-MM-dd", new CultureInfo("en-GB"));
                        // Spans several days and did not start today: both the start day and the
                        // end day are shown.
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
                // Each comparison parses startdatetime, so every value must be yyyy-MM-dd
                // HH:mm:ss. List.Sort is not stable, so agendas with equal starts may come out in
                // either order.
                DateTime xDate = DateTime.ParseExact(x.startdatetime, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-GB"));
                DateTime yDate = DateTime.ParseExact(y.startdatetime, "yyyy-MM-dd HH:mm:ss", new CultureInfo("en-GB"));
                return DateTime.Compare(xDate, yDate);
            });

        }

        /// <summary>
        /// Returns the list built by the last filter pass; it raises no change notification.
        /// </summary>
        public List<MeetingRoomAgenda> MeetingRoomAgenda
        {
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
            // RaiseEvent makes this control the source, and the event bubbles up from here.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MeetingRoomMultipleColumnControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        private void OnClick()
        {
            RaiseClickEvent();
        }
    }
    
}
