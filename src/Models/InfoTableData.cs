/*
 * Row model for an info table. It holds text fields (title, three subtitles and a value), a
 * sequence number, timestamps kept as strings, colors for each part as strings, a WPF FontFamily
 * and three font sizes. It has no logic.
 */
using System;

namespace NorvaLix.Models
{
    public class InfoTableData
    {
        public int id { get; set; }
        public String uuid { get; set; }
        public String title { get; set; }
        public String subtitle { get; set; }
        public String subtitle2 { get; set; }
        public String subtitle3 { get; set; }
        public String value { get; set; }
        public int seq { get; set; }
        public String created { get; set; }
        public String updated { get; set; }
        public String titleColor { get; set; }
        public String subtitleColor { get; set; }
        public String valueColor { get; set; }
        public String dividerColor { get; set; }
        public System.Windows.Media.FontFamily fontFamily { get; set; }
        public int titleFontSize { get; set; }
        public int subtitleFontSize { get; set; }
        public int valueFontSize { get; set; }

    }
}
