namespace NorvaLix.Control.WeatherForecast
{
    /// <summary>
    /// Today and the next days across.
    /// </summary>
    public partial class WeatherForecastWideControl : WeatherForecastControl
    {
        public WeatherForecastWideControl()
        {
            InitializeComponent();
        }
    }
}
