/*
 * A WeatherForecastControl whose layout shows today's weather alone.
 */
namespace NorvaLix.Control.WeatherForecast
{
    /// <summary>
    /// Today's weather alone.
    /// </summary>
    public partial class WeatherForecastCurrentControl : WeatherForecastControl
    {
        public WeatherForecastCurrentControl()
        {
            InitializeComponent();
        }
    }
}
