namespace NorvaLix.Models
{
    /// <summary>
    /// One meeting of a room. Dates are "yyyy-MM-dd", times are shown as they are, and the
    /// datetimes ("yyyy-MM-dd HH:mm:ss") sort the agendas and tell when one is over. The display
    /// fields below them are written by the meeting room controls and bound by their lists.
    /// </summary>
    public class MeetingRoomAgenda
    {
        public MeetingRoom meetingRoom { get; set; }
        public string title { get; set; }
        public string subtitle { get; set; }
        public string startdate { get; set; }
        public string enddate { get; set; }
        public string starttime { get; set; }
        public string endtime { get; set; }
        public string startdatetime { get; set; }
        public string enddatetime { get; set; }

        public string agendaDateTime { get; set; }
        public string titleColor { get; set; }
        public string subtitleColor { get; set; }
        public string dateColor { get; set; }
        public string roomColor { get; set; }
        public string roomBGColor { get; set; }
        public string dividerColor { get; set; }
        /// <summary>
        /// A WPF FontFamily object, so this type needs the WPF assemblies.
        /// </summary>
        public System.Windows.Media.FontFamily fontFamily { get; set; }
        public int titleFontSize { get; set; }
        public int subtitleFontSize { get; set; }
        public int dateFontSize { get; set; }
        public int roomFontSize { get; set; }
        public bool isMultipleRoom { get; set; }
    }
}
