namespace NorvaLix.Control.WeatherForecast
{
    /// <summary>
    /// Today above the next days in a grid.
    /// </summary>
    public partial class WeatherForecastSquareControl : WeatherForecastControl
    {
        public WeatherForecastSquareControl()
        {
            InitializeComponent();
        }
    }
}
