/*
 * Player record with string and integer settings for identity, scheduling, screen-lock, location,
 * screen geometry and engines. Properties with these names are read from the configured player
 * elsewhere: screen_size_width and screen_size_height size the screen capture bitmap, and
 * data_latitude and data_longitude choose the weather coordinates.
 */
namespace NorvaLix.Models.Binding
{
    public class Player
    {
        public string uuid { get; set; }
        public string device_id { get; set; }
        public string serial_number { get; set; }
        public string platform { get; set; }
        public string device_info { get; set; }
        public string command { get; set; }
        public string app_version { get; set; }
        public string shutdown_time { get; set; }
        public string daily_restart { get; set; }
        public int lock_screen_app { get; set; }
        public string unlock_screen_passcode { get; set; }
        public string preferred_wifi_ssid { get; set; }
        public string mac_registered { get; set; }
        public string latitude { get; set; }
        public string longitude { get; set; }
        public int screen_mode { get; set; }
        public int screen_which { get; set; }
        public int screen_scale { get; set; }
        public int screen_size_width { get; set; }
        public int screen_size_height { get; set; }
        public int screen_position_top { get; set; }
        public int screen_position_left { get; set; }
        public int hidden_cursor { get; set; }
        /// <summary>
        /// Both data coordinates must be non-null and non-empty for the weather requests to use
        /// them; otherwise those requests fall back to the configured geolocation.
        /// </summary>
        public string data_latitude { get; set; }
        public string data_longitude { get; set; }
        public string config { get; set; }
        public string web_engine { get; set; }
        public string media_player { get; set; }
        public int program_on_top { get; set; }
    }
}
