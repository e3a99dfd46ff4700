/*
 * Calls WeatherForecast.getCurrent and getDaily against a SignageServer whose Url replaces
 * WEATHER_HOSTNAME. The constructor gives the screen an empty Player and device coordinates 13.75
 * and 100.5. The coordinates echoed back in the JSON then show which pair each request used.
 * Blanking the latitude makes the server refuse the call.
 */
using System.Json;
using NorvaLix.Models.RESTResponse;
using Xunit;

namespace NorvaLix.Tests
{
    /// <summary>
    /// The weather calls against the stand-in weather service of stubs/SignageServer.
    /// </summary>
    public class WeatherForecastTests : TestFolder
    {
        readonly SignageServer.SignageServer server = new SignageServer.SignageServer();

        /// <summary>
        /// TestFolder leaves player null. The current-weather test sets fields on this empty one.
        /// </summary>
        public WeatherForecastTests()
        {
            NorvaLixConfig.WEATHER_HOSTNAME = server.Url;
            NorvaLixConfig.player = new Models.Binding.Player();
            NorvaLixConfig.geoLatitude = "13.75";
            NorvaLixConfig.geoLongitude = "100.5";
        }

        public override void Dispose()
        {
            server.Dispose();
            base.Dispose();
        }

        [Fact]
        public void CurrentWeatherIsAskedForThePlayersOwnCoordinatesWhenBothAreSet()
        {
            // With neither player coordinate set, or only the latitude, the device's pair is used.
            // Only when both are set does the player's own pair, 51.5 and -0.12, take over.
            WeatherForecastJSONResp geolocated = Models.WeatherForecast.getCurrent().Result;
            NorvaLixConfig.player.data_latitude = "51.5";
            WeatherForecastJSONResp halfSet = Models.WeatherForecast.getCurrent().Result;
            NorvaLixConfig.player.data_longitude = "-0.12";
            WeatherForecastJSONResp own = Models.WeatherForecast.getCurrent().Result;

            Assert.Null(geolocated.error);
            Assert.Equal(13.75, (double)geolocated.jsonObject["coord"]["lat"]);
            Assert.Equal(13.75, (double)halfSet.jsonObject["coord"]["lat"]);
            Assert.Equal(51.5, (double)own.jsonObject["coord"]["lat"]);
            Assert.Equal(-0.12, (double)own.jsonObject["coord"]["lon"]);
            Assert.True(own.jsonObject["main"].ContainsKey("temp"));
        }

        [Fact]
        public void DailyForecastReturnsTheDays()
        {
            WeatherForecastJSONResp daily = Models.WeatherForecast.getDaily().Result;

            Assert.Null(daily.error);
            // The daily answer lists seven days, each with a min/max temperature and a weather
            // icon.
            JsonArray days = (JsonArray)daily.jsonObject["list"];
            Assert.Equal(7, days.Count);
            Assert.True((double)days[0]["temp"]["max"] > (double)days[0]["temp"]["min"]);
            Assert.False(string.IsNullOrEmpty((string)days[0]["weather"][0]["icon"]));
        }

        [Fact]
        public void AnErrorAnswerGivesTheOfflineErrorAndNoJson()
        {
            // A blank latitude draws a BadRequest. The result then keeps the raw response, gives
            // error "0001" and leaves jsonObject null.
            NorvaLixConfig.geoLatitude = "";

            WeatherForecastJSONResp refused = Models.WeatherForecast.getDaily().Result;

            Assert.Equal(System.Net.HttpStatusCode.BadRequest, refused.response.StatusCode);
            Assert.Equal("0001", refused.error.code);
            Assert.Null(refused.jsonObject);
        }
    }
}
