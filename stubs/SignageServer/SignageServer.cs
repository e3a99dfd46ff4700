// Stand-in of the signage back office (device registration, verification, campaign check and
// download notices), of the ads report server and of the outside weather service. It answers from what it is sent and what it
// holds; its licence check always refuses and its billing answers unpaid until a test's own call
// marks a screen paid.
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Web;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace SignageServer
{
    /// <summary>
    /// Unlike the public weather service, which reports measured weather in kelvin by default and
    /// refuses a request without a valid API key, this stub computes its weather from the
    /// coordinates alone. It ignores any units or key in the query.
    /// </summary>
    public class SignageServer : IDisposable
    {
        class Screen
        {
            public string deviceId;
            public string macAddress;
            public string accessToken;
            public bool paid;
            public string campaignData;
        }

        private readonly HttpListener listener = new HttpListener();
        private readonly object sync = new object();
        private readonly List<Screen> screens = new List<Screen>();
        private readonly Dictionary<string, List<string>> notices = new Dictionary<string, List<string>>();
        private readonly SortedDictionary<int, JObject> adsRows = new SortedDictionary<int, JObject>();

        public string Url { get; }

        /// <summary>
        /// Listens on 127.0.0.1 at the given port, or at a free one when the port is 0.
        /// </summary>
        public SignageServer(int port = 0)
        {
            if (port == 0)
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
            }
            Url = "http://127.0.0.1:" + port;
            listener.Prefixes.Add(Url + "/");
            listener.Start();
            new Thread(Serve) { IsBackground = true }.Start();
        }

        /// <summary>Marks the screen's package paid (billing answers unpaid until then).</summary>
        public void MarkPaid(string deviceId)
        {
            lock (sync) FindScreen(s => s.deviceId == deviceId).paid = true;
        }

        /// <summary>Gives the screen the campaign data ({campaign, repeating_campaigns, ...}) that checkCampaign answers.</summary>
        public void SetCampaign(string deviceId, string campaignDataJson)
        {
            lock (sync) FindScreen(s => s.deviceId == deviceId).campaignData = campaignDataJson;
        }

        /// <summary>The download notices a screen sent for a campaign, in order, by call name.</summary>
        public List<string> Notices(string deviceId, string campaignUuid)
        {
            lock (sync) return notices.TryGetValue(deviceId + "/" + campaignUuid, out var list) ? list.ToList() : new List<string>();
        }

        /// <summary>The ids of the ad display rows the ads report server took.</summary>
        public List<int> AdsRowIds()
        {
            lock (sync) return adsRows.Keys.ToList();
        }

        private Screen FindScreen(Func<Screen, bool> match)
        {
            return screens.FirstOrDefault(match);
        }

        private void Serve()
        {
            while (listener.IsListening)
            {
                HttpListenerContext context;
                try
                {
                    context = listener.GetContext();
                }
                catch (Exception)
                {
                    return;
                }
                string path = context.Request.Url.AbsolutePath.Trim('/');
                JObject answer;
                try
                {
                    if (path.StartsWith("data/2.5/"))
                    {
                        answer = Weather(path, context.Request.QueryString["lat"], context.Request.QueryString["lon"]);
                        context.Response.StatusCode = answer == null ? 404 : answer.ContainsKey("cod") ? 400 : 200;
                    }
                    else
                    {
                        string body = new StreamReader(context.Request.InputStream).ReadToEnd();
                        lock (sync) answer = Answer(path, HttpUtility.ParseQueryString(body));
                    }
                }
                catch (Exception e)
                {
                    answer = Error("9999", e.Message);
                }
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(answer == null ? "Not found" : answer.ToString(Formatting.None));
                context.Response.ContentType = answer == null ? "text/plain" : "application/json";
                context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                context.Response.Close();
            }
        }

        private JObject Answer(string path, NameValueCollection form)
        {
            string call = path.Substring(path.LastIndexOf('/') + 1);
            if (path.StartsWith("index.php/api/service/V2/"))
            {
                return call == "verifyDeviceID" ? Verify(form["device_id"], form["mac_address"]) : Register(form["mac_address"]);
            }
            if (path == "ads/report")
            {
                return Report(form["api_key"], form["reports"]);
            }

            Screen screen = FindScreen(s => s.accessToken != null && s.accessToken == form["access_token"] && s.deviceId == form["device_id"]);
            if (screen == null)
            {
                return Error("1001", "Your session is not valid, please register this screen again");
            }
            if (!screen.paid)
            {
                return Error("0009", "The package of this screen has expired");
            }
            if (call == "checkCampaign")
            {
                if (screen.campaignData == null)
                {
                    return Error("1003", "No campaign is set for this screen yet");
                }
                return new JObject { ["status"] = 1, ["data"] = JObject.Parse(screen.campaignData) };
            }

            // Download notices: kept per screen and campaign.
            var campaignFiles = JsonConvert.DeserializeObject<Dictionary<string, List<string>>>(form["campaign_files"] ?? "null");
            if (campaignFiles == null)
            {
                return Error("1004", "campaign_files is missing");
            }
            foreach (var campaign in campaignFiles)
            {
                string key = screen.deviceId + "/" + campaign.Key;
                if (!notices.ContainsKey(key)) notices[key] = new List<string>();
                notices[key].Add(call);
            }
            return new JObject { ["status"] = 1 };
        }

        private JObject Register(string macAddress)
        {
            if (string.IsNullOrEmpty(macAddress))
            {
                return Error("2001", "A MAC address is needed to register this screen");
            }
            Screen screen = FindScreen(s => s.macAddress == macAddress);
            if (screen == null)
            {
                screen = new Screen { macAddress = macAddress, deviceId = (100001 + screens.Count).ToString() };
                screens.Add(screen);
            }
            return new JObject { ["status"] = 1, ["data"] = new JObject { ["device_id"] = screen.deviceId, ["is_embedded_license"] = 0 } };
        }

        private JObject Verify(string deviceId, string macAddress)
        {
            Screen screen = FindScreen(s => s.deviceId == deviceId && s.macAddress == macAddress);
            if (screen == null)
            {
                return Error("2000", "This device ID is not registered for this screen");
            }
            screen.accessToken = Guid.NewGuid().ToString("N");
            return new JObject
            {
                ["status"] = 1,
                ["data"] = new JObject
                {
                    ["business"] = new JObject { ["uuid"] = "business-" + screen.deviceId, ["refresh_rate"] = 60 },
                    ["player"] = new JObject { ["uuid"] = "player-" + screen.deviceId, ["device_id"] = screen.deviceId, ["mac_registered"] = screen.macAddress },
                    ["package"] = new JObject(),
                    ["access_token"] = screen.accessToken
                }
            };
        }

        private JObject Report(string apiKey, string reports)
        {
            if (string.IsNullOrEmpty(apiKey) || reports == null)
            {
                return Error("3001", "An API key and reports are needed");
            }
            int lastId = 0;
            foreach (JObject row in JArray.Parse(reports))
            {
                adsRows[(int)row["id"]] = row;
                lastId = Math.Max(lastId, (int)row["id"]);
            }
            return new JObject { ["status"] = 1, ["data"] = new JObject { ["last_id"] = lastId } };
        }

        private static readonly string[][] Skies =
        {
            new[] { "clear sky", "01d" }, new[] { "few clouds", "02d" }, new[] { "broken clouds", "04d" },
            new[] { "light rain", "10d" }, new[] { "thunderstorm", "11d" }, new[] { "snow", "13d" }
        };

        /// <summary>
        /// The weather at the coordinates: warmer nearer the equator, the sky and the day-to-day
        /// swing taken from the longitude. Coordinates that are not numbers get a 400 answer with
        /// "cod", as the weather service gives; another call gets null (404).
        /// </summary>
        private static JObject Weather(string path, string lat, string lon)
        {
            // The public weather service also gives this 400 answer for a latitude outside -90 to
            // 90. This stub takes any number, so latitude 100 gives a warmth of 32 - 45 = -13.
            if (!double.TryParse(lat, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double latitude)
                || !double.TryParse(lon, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out double longitude))
            {
                return new JObject { ["cod"] = "400", ["message"] = "wrong latitude or longitude" };
            }
            var coord = new JObject { ["lat"] = latitude, ["lon"] = longitude };
            double warmth = Math.Round(32 - Math.Abs(latitude) * 0.45, 1);
            long today = (long)(DateTime.UtcNow.Date - new DateTime(1970, 1, 1)).TotalSeconds;
            Func<int, JArray> sky = day =>
            {
                string[] s = Skies[(int)(Math.Abs(longitude) + day) % Skies.Length];
                return new JArray(new JObject { ["description"] = s[0], ["icon"] = s[1] });
            };
            if (path == "data/2.5/weather")
            {
                return new JObject
                {
                    ["coord"] = coord,
                    ["name"] = lat + "," + lon,
                    ["dt"] = today,
                    ["weather"] = sky(0),
                    ["main"] = new JObject { ["temp"] = warmth, ["temp_min"] = warmth - 4, ["temp_max"] = warmth + 3 }
                };
            }
            if (path == "data/2.5/forecast/daily")
            {
                var list = new JArray();
                for (int day = 0; day < 7; day++)
                {
                    double swing = (Math.Abs(longitude) + day * 3) % 5 - 2;
                    list.Add(new JObject
                    {
                        ["dt"] = today + day * 86400L,
                        ["temp"] = new JObject { ["day"] = warmth + swing, ["min"] = warmth + swing - 4, ["max"] = warmth + swing + 3 },
                        ["weather"] = sky(day)
                    });
                }
                return new JObject { ["city"] = new JObject { ["name"] = lat + "," + lon, ["coord"] = coord }, ["cnt"] = list.Count, ["list"] = list };
            }
            return null;
        }

        private static JObject Error(string code, string detail)
        {
            return new JObject { ["status"] = 0, ["error"] = new JObject { ["code"] = code, ["detail"] = detail } };
        }

        public void Dispose()
        {
            listener.Close();
        }
    }
}
