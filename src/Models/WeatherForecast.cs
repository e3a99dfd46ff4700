/*
 * Fetches current-weather and daily-forecast JSON from NorvaLixConfig.WEATHER_HOSTNAME with
 * RestSharp. Both methods choose coordinates the same way, send a GET with 20-second timeouts and
 * wrap the outcome in a WeatherForecastJSONResp. The raw response is always attached; on failure
 * error is filled, and otherwise jsonObject holds the parsed body. The two methods differ only in
 * the request path.
 */
using Newtonsoft.Json;
using System;
using System.Json;
using JsonObject = System.Json.JsonObject;
using System.Threading.Tasks;
using RestSharp;
using NorvaLix.Models.RESTResponse;
using NorvaLix.Models.Binding;
using NorvaLix.Helpers;

namespace NorvaLix.Models
{
    class WeatherForecast
    {
        public static async Task<WeatherForecastJSONResp> getCurrent()
        {
            var client = new RestClient(NorvaLixConfig.WEATHER_HOSTNAME);
            RestRequest request;
            // The player's data coordinates are used only when both are non-null and non-empty;
            // e.g. data_latitude "1.3" with an empty data_longitude falls back to the configured
            // geolocation.
            if(NorvaLixConfig.player.data_latitude != null && NorvaLixConfig.player.data_latitude != "" && NorvaLixConfig.player.data_longitude != null && NorvaLixConfig.player.data_longitude != "")
            {
                // Coordinates are concatenated into the query without encoding, and units=metric
                // asks for Celsius values.
                request = new RestRequest("data/2.5/weather?lat=" + NorvaLixConfig.player.data_latitude + "&lon=" + NorvaLixConfig.player.data_longitude + "&appid=YOUR_OPENWEATHERMAP_API_KEY&units=metric", Method.GET);
            }
            else
            {
                request = new RestRequest("data/2.5/weather?lat=" + NorvaLixConfig.geoLatitude + "&lon=" + NorvaLixConfig.geoLongitude + "&appid=YOUR_OPENWEATHERMAP_API_KEY&units=metric", Method.GET);
            }
            
            // Both timeouts are in milliseconds; a timeout or transport failure ends in a non-OK
            // status and takes the error branch below.
            request.ReadWriteTimeout = 20000;
            client.Timeout = 20000;
            // Registers the JSON deserializer for every content type ("*").
            client.AddHandler("*", new RestSharp.Serialization.Json.JsonDeserializer());
            IRestResponse response = await client.ExecuteTaskAsync(request);

            WeatherForecastJSONResp weatherForecastJSONResp = new WeatherForecastJSONResp();
            weatherForecastJSONResp.response = response;
            // A non-200 status or a body that fails UtilityHelper.isValidJson yields error code
            // "0001"; jsonObject stays null, but the raw response is still attached for the
            // caller.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || !NorvaLix.Helpers.UtilityHelper.isValidJson(response.Content))
            {
                ServerError error = new ServerError();
                error.code = "0001";
                error.detail = "Please check your network connection and try again!";
                weatherForecastJSONResp.error = error;
                return weatherForecastJSONResp;
            }

            // Logs the raw body to the console only after it has passed validation.
            System.Console.WriteLine("CONTENT JSON: " + response.Content);

            var myJsonValue = JsonValue.Parse(response.Content);
            // The "as" cast gives null when the top-level JSON value is not an object, such as an
            // array, so jsonObject can be null even when error is unset.
            JsonObject responseObject = myJsonValue as JsonObject;

            weatherForecastJSONResp.jsonObject = responseObject;
            return weatherForecastJSONResp;
        }

        public static async Task<WeatherForecastJSONResp> getDaily()
        {
            var client = new RestClient(NorvaLixConfig.WEATHER_HOSTNAME);
            RestRequest request;
            if (NorvaLixConfig.player.data_latitude != null && NorvaLixConfig.player.data_latitude != "" && NorvaLixConfig.player.data_longitude != null && NorvaLixConfig.player.data_longitude != "")
            {
                // Uses the forecast/daily path with the same coordinate choice and query
                // parameters as getCurrent.
                request = new RestRequest("data/2.5/forecast/daily?lat=" + NorvaLixConfig.player.data_latitude + "&lon=" + NorvaLixConfig.player.data_longitude + "&appid=YOUR_OPENWEATHERMAP_API_KEY&units=metric", Method.GET);
            }
            else
            {
                request = new RestRequest("data/2.5/forecast/daily?lat=" + NorvaLixConfig.geoLatitude + "&lon=" + NorvaLixConfig.geoLongitude + "&appid=YOUR_OPENWEATHERMAP_API_KEY&units=metric", Method.GET);
            }
            
            // Same 20000 ms timeouts as getCurrent; a failed or timed-out request reaches the
            // error branch.
            request.ReadWriteTimeout = 20000;
            client.Timeout = 20000;
            client.AddHandler("*", new RestSharp.Serialization.Json.JsonDeserializer());
            IRestResponse response = await client.ExecuteTaskAsync(request);

            WeatherForecastJSONResp weatherForecastJSONResp = new WeatherForecastJSONResp();
            weatherForecastJSONResp.response = response;
            // The failure rule matches getCurrent: non-200 or invalid JSON gives code "0001" and
            // no jsonObject.
            if (response.StatusCode != System.Net.HttpStatusCode.OK || !NorvaLix.Helpers.UtilityHelper.isValidJson(response.Content))
            {
                ServerError error = new ServerError();
                error.code = "0001";
                error.detail = "Please check your network connection and try again!";
                weatherForecastJSONResp.error = error;
                return weatherForecastJSONResp;
            }

            System.Console.WriteLine("CONTENT JSON: " + response.Content);

            var myJsonValue = JsonValue.Parse(response.Content);
            // As in getCurrent, a non-object top-level value leaves jsonObject null without
            // setting error.
            JsonObject responseObject = myJsonValue as JsonObject;

            weatherForecastJSONResp.jsonObject = responseObject;
            return weatherForecastJSONResp;
        }
    }
}
