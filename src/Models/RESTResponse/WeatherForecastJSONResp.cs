/*
 * Result of a weather request: the raw RestSharp response, a ServerError filled on failure, and
 * the parsed top-level JSON object on success.
 */
using Newtonsoft.Json;
using RestSharp;
using NorvaLix.Models.Binding;
using System.Json;
using JsonObject = System.Json.JsonObject;

namespace NorvaLix.Models.RESTResponse
{
    class WeatherForecastJSONResp
    {
        public IRestResponse response { get; set; }
        public ServerError error { get; set; }
        public JsonObject jsonObject { get; set; }
    }
}
