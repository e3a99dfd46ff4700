/*
 * Shows upcoming meeting room agendas as one list that refreshes itself each minute. Callers pass
 * in the font size, colours, font family and room JSON through the setter methods, and setRooms
 * flattens every room's agendas into one list. All of these must be in place before the control
 * loads, because OnLoaded derives the font sizes from the stored size and the control's width,
 * then runs the first filter. filterAgendaAndShow drops ended agendas and, depending on flags,
 * agendas from other days or extra agendas per room. It then stamps styling and a date text on
 * each kept agenda and sorts them by start. A one-second timer reruns that filter on the UI thread
 * at each minute's zero second, and clicks are re-raised as a bubbling Click event.
 */
using NorvaLix.Models;
using System;
using System.Windows;
using System.Windows.Media;
using System.Json;
using System.Collections.Generic;
using NorvaLix.Helpers;
using System.Globalization;
using System.Timers;

namespace NorvaLix.Control.MeetingRoom
{
    /// <summary>
    /// Interaction logic for MeetingRoomSingleColumnControl.xaml
    /// </summary>
    public partial class MeetingRoomSingleColumnControl : System.Windows.Controls.UserControl
    {
        /// <summary>
        /// Created in OnLoaded and disposed in Unloaded. It ticks on a thread-pool thread, so its
        /// handler must go through the dispatcher before touching the list or the control.
        /// </summary>
        private System.Timers.Timer zeroSecondTimer = null;

        /// <summary>
        /// Rooms parsed by setRooms; their count decides isMultipleRoom on each shown agenda.
        /// </summary>
        private List<Models.MeetingRoom> masterRoomInfoes;
        /// <summary>
        /// Every agenda of every room, in room order and then each room's own order.
        /// filterAgendaAndShow reads it and fails on a null list if setRooms has not run before the
        /// control loads.
        /// </summary>
        private List<MeetingRoomAgenda> allAgendas;
        /// <summary>
        /// Rebuilt as a new list on each filter and exposed through MeetingRoomAgenda.
        /// </summary>
        private List<MeetingRoomAgenda> showingAgendas;

        private JsonArray meetingRoom;
        private int fontSize;

        private string titleColor;
        private string subtitleColor;
        private string dateColor;
        private string roomColor;
        private string roomBGColor;
        private string dividerColor;

        private FontFamily fontFamily;

        /// <summary>
        /// Both flags are only compared against 1, so any other value turns that filter off.
        /// </summary>
        private int showOnlyCurrentDate;
        private int oneAgendaPerRoom;

        /// <summary>
        /// Font sizes derived once in OnLoaded and copied onto each shown agenda.
        /// </summary>
        private int baseFontSize;
        private int agendaFontSize;
        private int subtitleFontSize;
        private int roomFontSize;

        public string layout { get; set; }

        public MeetingRoomSingleColumnControl()
        {
            this.InitializeComponent();
            this.Loaded += OnLoaded;
            this.Unloaded += MeetingRoomSingleColumnControl_Unloaded;
            // Any left-button release inside the control raises Click, including one over its list
            // items, because the Preview event arrives before child elements can mark it handled.
            this.PreviewMouseLeftButtonUp += (sender, args) => OnClick();
        }

        private void MeetingRoomSingleColumnControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (zeroSecondTimer != null)
            {
                zeroSecondTimer.Dispose();
                zeroSecondTimer = null;
            }
        }

        private void OnLoaded(object sender, RoutedEventArgs e)
        {
            // Scales the configured size by the width in hundreds of pixels, divided by 7. For
            // example, fontSize 14 and ActualWidth 500 give 14/7*5 = 10, and the cast truncates. A
            // fontSize of 0, the default when setFontSize is never called, gives 0.
            baseFontSize = (int)(fontSize / 7.0 * (this.ActualWidth / 100.0));

            subtitleFontSize = baseFontSize - 1;
            agendaFontSize = baseFontSize - 3;

            // Room text is five points below the base but never under 6. With base 10, subtitle is
            // 9, agenda is 7 and room would be 5, so it becomes 6. With base 15, room is 10.
            if (baseFontSize - 5 < 6)
            {
                roomFontSize = 6;
            }
            else
            {
                roomFontSize = baseFontSize - 5;
            }

            // Filters before DataContext is set, so anything reading MeetingRoomAgenda from the
            // new context gets a filled list.
            filterAgendaAndShow();
            this.DataContext = this;

            // Ticks each second and acts only at second zero, so data refreshes about once a
            // minute without aligning the timer to the clock.
            zeroSecondTimer = new System.Timers.Timer
            {
                Interval = 1000
            };
            zeroSecondTimer.Elapsed += CheckAndRefreshData;
            zeroSecondTimer.Enabled = true;
        }

        private void CheckAndRefreshData(Object source, ElapsedEventArgs e)
        {
            // The check runs on the timer's thread. The filter and the ItemsSource write touch the
            // control, so they go through Invoke onto the UI thread, which also holds this tick
            // until they finish.
            if (DateTime.Now.Second == 0)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    filterAgendaAndShow();
                    // The binding read the old list once; the new one is handed on.
                    lvMeetingRoom.ItemsSource = MeetingRoomAgenda;
                });
            }
        }

        /// <summary>
        /// Any value other than the exact string "transparent" is treated as a hex colour without
        /// its '#', so "FF0000" becomes "#FF0000". A value BrushConverter cannot parse makes
        /// ConvertFrom throw.
        /// </summary>
        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            } else
            {
                var converter = new BrushConverter();
                this.Background = (Brush)converter.ConvertFrom("#" + color);
            }
            
        }

        /// <summary>
        /// Only stores the value. Sizes are derived from it in OnLoaded, so a call after the
        /// control has loaded does not change them.
        /// </summary>
        public void setFontSize(int fontSize)
        {
            this.fontSize = fontSize;
        }

        /// <summary>
        /// Prefixes each hex value with '#'. The strings are applied to agendas only when
        /// filterAgendaAndShow runs.
        /// </summary>
        public void SetColor(string titleColor, string subtitleColor, string dateColor,string roomColor,string roomBGColor,string dividerColor)
        {
            this.titleColor = "#" + titleColor;
            this.subtitleColor = "#" + subtitleColor;
            this.dateColor = "#" + dateColor;
            this.roomColor = "#" + roomColor;
            this.roomBGColor = "#" + roomBGColor;
            this.dividerColor = "#" + dividerColor;
            Console.WriteLine("TITLE COLOR: " + this.titleColor);
        }

        public void SetFontFamily(string fontFamilyName)
        {
            // Passes no font object, so a GUID name falls through to the bundled-font branch.
            this.SetFontFamily(fontFamilyName, null);
        }

        public void SetFontFamily(string fontFamilyName, JsonObject fontObject)
        {
            Dictionary<string, string> localFiles = NorvaLixConfig.GetAllCachedResourceFiles();

            FontFamily fontFamily = null;

            // A GUID name with a font object loads the font named by the object's "name" entry
            // from the local directory. Any other name except "default" loads a font bundled under
            // Fonts/<name>/ in the application. "default" leaves null, which is stored and copied
            // onto agendas as is.
            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
            {
                fontFamily = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (string)fontObject["name"]);
                Console.WriteLine("CUSTOM FONT: file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/#" + (string)fontObject["name"]);
            }
            else if (fontFamilyName!= "default")
            {
                fontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }
            this.fontFamily = fontFamily;
        }

        /// <summary>
        /// Replaces all agendas but does not refilter, so the shown list changes only on the next
        /// load or minute refresh.
        /// </summary>
        public void setRooms(JsonArray jsonRooms, int showOnlyCurrentDate, int oneAgendaPerRoom)
        {
            this.showOnlyCurrentDate = showOnlyCurrentDate;
            this.oneAgendaPerRoom = oneAgendaPerRoom;

            masterRoomInfoes = Models.MeetingRoom.convertJsonToList(jsonRooms);

            allAgendas = new List<MeetingRoomAgenda>();
            // This room order decides which agenda wins when oneAgendaPerRoom is on, because
            // sorting happens only after filtering.
            for (int i = 0; i < masterRoomInfoes.Count; i++)
            {
                Console.WriteLine("ADDING AGENDA OF ROOM: " + masterRoomInfoes[i].name + " HAS TOTAL AGENDA: " + masterRoomInfoes[i].agendas.Count.ToString());
                allAgendas.AddRange(masterRoomInfoes[i].agendas);
            }

        }

        private void filterAgendaAndShow()
        {
            // Holds room uuids that already have a shown agenda; it is filled only when
            // oneAgendaPerRoom is 1.
            Dictionary<string, bool> gotAgenda = new Dictionary<string, bool>();

            showingAgendas = new List<MeetingRoomAgenda>();


            // Both values are formatted and parsed in one fixed culture to match the agenda
            // strings. The round trip through "HH:mm" drops the seconds, so at 10:30:45
            // currentTime is 10:30:00.
            string currentDate = DateTime.Now.Date.ToString("yyyy-MM-dd", CultureInfo.CreateSpecificCulture("en-GB"));
            string tempCurrentTime = DateTime.Now.ToString("yyyy-MM-dd HH:mm", CultureInfo.CreateSpecificCulture("en-GB"));

            DateTime currentTime = DateTime.ParseExact(tempCurrentTime, "yyyy-MM-dd HH:mm", CultureInfo.CreateSpecificCulture("en-GB"));

            for (int q = 0; q < allAgendas.Count; q++)
            {
                Console.WriteLine("ALL AGENDA AT: " + q.ToString());
                if (oneAgendaPerRoom == 1)
                {
                    Console.WriteLine("     - One Agenda Per Room");
                    // A room is marked only when one of its agendas is actually shown, so its
                    // ended agendas do not block its next upcoming one.
                    if (gotAgenda.ContainsKey(allAgendas[q].meetingRoom.uuid) == true)
                    {
                        Console.WriteLine("         - Already has this room to show");
                        continue;
                    }
                }

                if (showOnlyCurrentDate == 1)
                {
                    Console.WriteLine("     - Show only current date");
                    // Keeps agendas that start or end today. One that starts before today and ends
                    // after it matches neither and is skipped.
                    if (currentDate != allAgendas[q].startdate && currentDate != allAgendas[q].enddate)
                    {
                        Console.WriteLine("         - It is not today");
                        continue;
                    }
                }

                Console.WriteLine("AGENDA DATE TIME: " + allAgendas[q].startdatetime);

                DateTime agendaEndTime = DateTime.ParseExact(allAgendas[q].enddatetime, "yyyy-MM-dd HH:mm:ss", CultureInfo.CreateSpecificCulture("en-GB"));
                Console.WriteLine("CURRENT DATE: " + currentTime.Date.ToLocalTime().ToString());
                Console.WriteLine("AGENDA END DATE: " + agendaEndTime.Date.ToLocalTime().ToString());
                // Compare <= 0 keeps agendas ending at or after the current minute: one ending at
                // 10:30:00 is still shown at 10:30:45 and is dropped from 10:31. An enddatetime
                // not in "yyyy-MM-dd HH:mm:ss" makes ParseExact throw.
                if (DateTime.Compare(currentTime, agendaEndTime) <= 0)
                {
                    Console.WriteLine("     - It is upcoming event");

                    // Styling is written onto the same agenda objects that masterRoomInfoes holds,
                    // since AddRange copied references into allAgendas.
                    allAgendas[q].roomColor = roomColor;
                    allAgendas[q].roomBGColor = roomBGColor;
                    allAgendas[q].titleColor = titleColor;
                    allAgendas[q].subtitleColor = subtitleColor;
                    allAgendas[q].dateColor = dateColor;
                    allAgendas[q].dividerColor = dividerColor;
                    allAgendas[q].fontFamily = fontFamily;

                    allAgendas[q].titleFontSize = baseFontSize;
                    allAgendas[q].subtitleFontSize = subtitleFontSize;
                    allAgendas[q].dateFontSize = agendaFontSize;
                    allAgendas[q].roomFontSize = roomFontSize;
                    // True whenever more than one room was passed, even if only one room ends up
                    // with shown agendas.
                    allAgendas[q].isMultipleRoom = masterRoomInfoes.Count > 1;

                    // The date text depends on whether the agenda starts today and whether it
                    // spans days. Starting and ending today shows only the times. Starting today
                    // and ending another day adds the end day as "dd MMM,". A single day that is
                    // not today adds the start day, and a multi-day agenda not starting today adds
                    // both days. The month names use the current culture, since string.Format gets
                    // no culture here.
                    if (currentDate == allAgendas[q].startdate && allAgendas[q].startdate == allAgendas[q].enddate)
                    {
                        allAgendas[q].agendaDateTime = allAgendas[q].starttime + " - " + allAgendas[q].endtime;
                    }
                    else if (currentDate == allAgendas[q].startdate && allAgendas[q].startdate != allAgendas[q].enddate)
                    {
                        DateTime tempEnd = DateTime.ParseExact(allAgendas[q].enddate, "yyyy-MM-dd", CultureInfo.CreateSpecificCulture("en-GB"));
                        allAgendas[q].agendaDateTime = allAgendas[q].starttime + " - " + string.Format("{0:dd MMM},", tempEnd) + " " + allAgendas[q].endtime;
                    }
                    else if (currentDate != allAgendas[q].startdate && allAgendas[q].startdate == allAgendas[q].enddate)
                    {
                        DateTime tempStart = DateTime.ParseExact(allAgendas[q].startdate, "yyyy-MM-dd", CultureInfo.CreateSpecificCulture("en-GB"));
                        allAgendas[q].agendaDateTime = string.Format("{0:dd MMM},", tempStart) + " " + allAgendas[q].starttime + " - " + allAgendas[q].endtime;
                    }
                    else if (currentDate != allAgendas[q].startdate && allAgendas[q].startdate != allAgendas[q].enddate)
                    {
                        DateTime tempStart = DateTime.ParseExact(allAgendas[q].startdate, "yyyy-MM-dd", CultureInfo.CreateSpecificCulture("en-GB"));
                        DateTime tempEnd = DateTime.ParseExact(allAgendas[q].enddate, "yyyy-MM-dd", CultureInfo.CreateSpecificCulture("en-GB"));
                        allAgendas[q].agendaDateTime = string.Format("{0:dd MMM},", tempStart) + " " + allAgendas[q].starttime + " - " + string.Format("{0:dd MMM},", tempEnd) + " " + allAgendas[q].endtime;
                    }
                    else
                    {
                        allAgendas[q].agendaDateTime = allAgendas[q].startdatetime + " - " + allAgendas[q].enddatetime;
                    }


                    showingAgendas.Add(allAgendas[q]);
                    
                    if (oneAgendaPerRoom == 1)
                    {
                        gotAgenda[allAgendas[q].meetingRoom.uuid] = true;
                    }
                }
                else
                {
                    Console.WriteLine("     - It is past event");
                }
                
            }

            // Sorts ascending by start only after filtering, and each compare re-parses both
            // strings. List.Sort is not stable, so agendas with equal starts may appear in any
            // order.
            showingAgendas.Sort((x, y) => {
                
                DateTime startX = DateTime.ParseExact(x.startdatetime, "yyyy-MM-dd HH:mm:ss",
                                                                        CultureInfo.CreateSpecificCulture("en-GB"));
                DateTime startY = DateTime.ParseExact(y.startdatetime, "yyyy-MM-dd HH:mm:ss",
                                                                        CultureInfo.CreateSpecificCulture("en-GB"));


                return DateTime.Compare(startX, startY);
            });
        }

        /// <summary>
        /// Null until filterAgendaAndShow first runs in OnLoaded; the timer handler hands this list
        /// to lvMeetingRoom.
        /// </summary>
        public List<Models.MeetingRoomAgenda> MeetingRoomAgenda
        {
            get
            {
                return showingAgendas;
            }
        }

        // Create a custom routed event by first registering a RoutedEventID
        // This event uses the bubbling routing strategy
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click", RoutingStrategy.Bubble, typeof(RoutedEventHandler), typeof(MeetingRoomSingleColumnControl));

        // Provide CLR accessors for the event
        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }
        void RaiseClickEvent()
        {
            // Raised from this control, so as it bubbles, handlers on this control and on any
            // ancestor receive it.
            RoutedEventArgs newEventArgs = new RoutedEventArgs(MeetingRoomSingleColumnControl.ClickEvent);
            RaiseEvent(newEventArgs);
        }

        // Raise the event when the control is clicked
        void OnClick()
        {
            RaiseClickEvent();
        }

    }
}
