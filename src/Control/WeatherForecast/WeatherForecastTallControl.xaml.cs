namespace NorvaLix.Control.WeatherForecast
{
    /// <summary>
    /// Today above the next days, down.
    /// </summary>
    public partial class WeatherForecastTallControl : WeatherForecastControl
    {
        public WeatherForecastTallControl()
        {
            InitializeComponent();
        }
    }
}
