/*
 * Business record carried in DeviceVerification: identifier, API key and secret, two integer
 * settings and a config string.
 */
namespace NorvaLix.Models.Binding
{
    public class Business
    {
        public string uuid { get; set; }
        public string api_key { get; set; }
        public string api_secret { get; set; }
        public int override_download_page { get; set; }
        public int refresh_rate { get; set; }
        public string config { get; set; }
    }
}
