namespace NorvaLix.Control.WeatherForecast
{
    /// <summary>
    /// One WeatherForecastDay, as the weather layouts show each day.
    /// </summary>
    public partial class WeatherForecastDayControl : System.Windows.Controls.UserControl
    {
        public WeatherForecastDayControl()
        {
            InitializeComponent();
        }
    }
}
