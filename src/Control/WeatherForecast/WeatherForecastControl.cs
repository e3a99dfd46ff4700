/*
 * Fetches today's weather and the daily forecast, turns each into WeatherForecastDay rows, and
 * exposes them as Today and Days for the derived controls' XAML layouts to bind. Loading the
 * control starts a repeating ten-minute System.Timers.Timer and fetches once at once. Each tick
 * hands showWeather back to the UI thread through the Dispatcher, and unloading disposes the
 * timer. showWeather rebuilds only the parts whose call succeeded, then resets DataContext so the
 * bindings read the new objects. The colour setters should run before a fetch, because newDay
 * copies the brushes current at that moment into each day.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using NorvaLix.Helpers;
using NorvaLix.Models.RESTResponse;

namespace NorvaLix.Control.WeatherForecast
{
    /// <summary>
    /// One day of the forecast as the weather layouts show it.
    /// </summary>
    public class WeatherForecastDay
    {
        /// <summary>
        /// Weekday abbreviation then day of month in the current culture, from newDay's "ddd d"
        /// format.
        /// </summary>
        public string day { get; set; }
        /// <summary>
        /// One of the glyphs iconGlyph returns, not the service's icon code.
        /// </summary>
        public string icon { get; set; }
        public string description { get; set; }
        /// <summary>
        /// Set only on Today; the forecast days leave it null.
        /// </summary>
        public string temp { get; set; }
        public string tempMax { get; set; }
        public string tempMin { get; set; }
        /// <summary>
        /// Copied from the control's brush fields when the day is built, so a later SetFontColor
        /// reaches only days built after it.
        /// </summary>
        public Brush tempMaxBrush { get; set; }
        public Brush tempMinBrush { get; set; }
    }

    /// <summary>
    /// The weather block: when it is loaded, and every 10 minutes while it stays loaded, it
    /// fetches today's weather and the daily forecast and shows them (Today, and Days after
    /// today); a call that fails keeps what was shown. The four shapes differ only in their layout.
    /// </summary>
    public class WeatherForecastControl : UserControl
    {
        /// <summary>
        /// Bubbling event raised on each left-button release anywhere inside the control, so a
        /// handler added through Click or on an ancestor sees a press on any child.
        /// </summary>
        public static readonly RoutedEvent ClickEvent = EventManager.RegisterRoutedEvent(
            "Click",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(WeatherForecastControl));

        private Brush tempMaxBrush;
        private Brush tempMinBrush;
        /// <summary>
        /// Created on Loaded, disposed and cleared on Unloaded; its Elapsed handler runs off the UI
        /// thread.
        /// </summary>
        private System.Timers.Timer myTimer = null;

        public WeatherForecastControl()
        {
            this.PreviewMouseLeftButtonUp += (sender, args) => RaiseEvent(new RoutedEventArgs(ClickEvent));
            this.Loaded += WeatherForecastControl_Loaded;
            this.Unloaded += WeatherForecastControl_Unloaded;
        }

        private async void WeatherForecastControl_Loaded(object sender, RoutedEventArgs e)
        {
            myTimer = new System.Timers.Timer();
            myTimer.Elapsed += refreshWeather;
            // 600000 ms is 10 minutes; the timer keeps repeating because AutoReset stays at its
            // default of true.
            myTimer.Interval = 600000;
            myTimer.Enabled = true;
            await showWeather();
        }

        private void WeatherForecastControl_Unloaded(object sender, RoutedEventArgs e)
        {
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }
        }

        /// <summary>
        /// This runs on a timer thread, so the weather is fetched and shown through the Dispatcher.
        /// </summary>
        private void refreshWeather(object source, System.Timers.ElapsedEventArgs e)
        {
            // Invoke holds the timer thread only until showWeather reaches its first await; the
            // rest of it continues on the UI thread.
            this.Dispatcher.Invoke(() => showWeather());
        }

        public event RoutedEventHandler Click
        {
            add { AddHandler(ClickEvent, value); }
            remove { RemoveHandler(ClickEvent, value); }
        }

        /// <summary>
        /// Kept from the last successful fetch when the current-weather call fails; null until one
        /// succeeds.
        /// </summary>
        public WeatherForecastDay Today { get; private set; }

        public List<WeatherForecastDay> Days { get; private set; }

        private async Task showWeather()
        {
            WeatherForecastJSONResp current = await Models.WeatherForecast.getCurrent();
            if (current.error == null)
            {
                JsonValue main = current.jsonObject["main"];
                // dt is Unix seconds; weather[0] is the first condition the service lists.
                Today = newDay((long)current.jsonObject["dt"], current.jsonObject["weather"][0], main["temp_max"], main["temp_min"]);
                Today.temp = degrees(main["temp"]);
            }

            WeatherForecastJSONResp daily = await Models.WeatherForecast.getDaily();
            if (daily.error == null)
            {
                List<WeatherForecastDay> days = new List<WeatherForecastDay>();
                // Daily entries carry temp.max and temp.min, where the current answer carries
                // main.temp_max and main.temp_min.
                JsonValue list = daily.jsonObject["list"];
                // The first entry is today, which Today shows.
                for (int i = 1; i < list.Count; i++)
                {
                    days.Add(newDay((long)list[i]["dt"], list[i]["weather"][0], list[i]["temp"]["max"], list[i]["temp"]["min"]));
                }
                // Replaced as a whole list, so a failed daily call keeps the previous days.
                Days = days;
            }

            if (current.error != null || daily.error != null)
            {
                // When both calls fail, only the current-weather error is printed.
                Console.WriteLine("WEATHER ERROR: " + (current.error ?? daily.error).detail);
            }
            // Setting DataContext to the object it already holds would not refresh the bindings,
            // and neither Today nor Days raises change notifications, so clearing it first makes
            // every binding read them again.
            this.DataContext = null;
            this.DataContext = this;
        }

        private WeatherForecastDay newDay(long unixTime, JsonValue weather, JsonValue tempMax, JsonValue tempMin)
        {
            WeatherForecastDay day = new WeatherForecastDay();
            // Seconds after the Unix epoch in UTC, converted to the machine's local time zone
            // before formatting.
            day.day = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(unixTime).ToLocalTime().ToString("ddd d");
            day.description = (string)weather["description"];
            day.icon = iconGlyph((string)weather["icon"]);
            day.tempMax = degrees(tempMax);
            day.tempMin = degrees(tempMin);
            day.tempMaxBrush = tempMaxBrush;
            day.tempMinBrush = tempMinBrush;
            return day;
        }

        private static string degrees(JsonValue temperature)
        {
            // Math.Round rounds halves to even: 21.5 gives "22°", and 22.5 also gives "22°".
            return Math.Round((double)temperature) + "°";
        }

        /// <summary>
        /// The weather service's icon code ("10d") as a symbol of its sky.
        /// </summary>
        private static string iconGlyph(string icon)
        {
            // Only the first two characters choose the glyph, so "10d" and "10n" both give "☂";
            // null, one-character and unknown codes give "≡".
            switch (icon == null || icon.Length < 2 ? "" : icon.Substring(0, 2))
            {
                case "01": return "☀";
                case "02": return "⛅";
                case "03":
                case "04": return "☁";
                case "09":
                case "10": return "☂";
                case "11": return "⚡";
                case "13": return "❄";
                default: return "≡";
            }
        }

        /// <summary>
        /// color is hex digits without the leading '#'; "transparent" overrides it.
        /// </summary>
        public void SetBackgroundColor(string color, string transparent)
        {
            if (transparent == "transparent")
            {
                this.Background = new SolidColorBrush(Colors.Transparent);
            }
            else
            {
                // "FF8800" becomes "#FF8800"; eight digits are read as alpha followed by RGB.
                this.Background = (Brush)new BrushConverter().ConvertFrom("#" + color);
            }
        }

        /// <summary>
        /// The text colour, and the colours of each day's maximum and minimum, without '#'.
        /// </summary>
        public void SetFontColor(string color, string tempMaxColor, string tempMinColor)
        {
            var bc = new BrushConverter();
            this.Foreground = (Brush)bc.ConvertFrom("#" + color);
            tempMaxBrush = (Brush)bc.ConvertFrom("#" + tempMaxColor);
            tempMinBrush = (Brush)bc.ConvertFrom("#" + tempMinColor);
        }

        public void SetFontFamily(string fontFamilyName)
        {
            this.SetFontFamily(fontFamilyName, null);
        }

        public void SetFontFamily(string fontFamilyName, JsonObject fontObject)
        {
            // A GUID name with its font record loads the font file from the local directory under
            // the record's name; "default" keeps the inherited font; any other name is looked up
            // in the application's packed Fonts/<name>/ folder.
            if (UtilityHelper.IsGuid(fontFamilyName) && fontObject != null)
            {
                this.FontFamily = new FontFamily(new Uri("file:///" + NorvaLixConfig.LOCAL_DIRECTORY + "/"), "./#" + (string)fontObject["name"]);
            }
            else if (fontFamilyName != "default")
            {
                this.FontFamily = new FontFamily(new Uri("pack://application:,,,/"), "./Fonts/" + fontFamilyName + "/#" + fontFamilyName);
            }
        }
    }
}
