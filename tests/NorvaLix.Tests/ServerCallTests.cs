/*
 * Runs the player's CoreModel and Player calls against a SignageServer whose Url the constructor
 * writes into NorvaLixConfig's static host settings, so every call in a test reaches that server.
 * Each test also gets a fresh folder and store from TestFolder. The results are checked against
 * the returned data and against what the server recorded for a device. Verification must follow
 * registration, and the download notices need the verified settings in place. Because the settings
 * are static, the tests rely on the assembly-wide switch that turns off parallel runs.
 */
using System.Collections.Generic;
using System.Linq;
using NorvaLix.Models;
using NorvaLix.Models.RESTResponse;
using RestSharp;
using Xunit;

namespace NorvaLix.Tests
{
    /// <summary>
    /// The player's server calls against the stand-in signage server, reached through
    /// NorvaLixConfig's settings.
    /// </summary>
    public class ServerCallTests : TestFolder
    {
        /// <summary>
        /// xUnit builds a new class instance for each test, so each test starts its own server.
        /// </summary>
        readonly SignageServer.SignageServer server = new SignageServer.SignageServer();
        /// <summary>
        /// This single campaign "camp-1" with one file is passed to every notice call, and the
        /// server's Notices are read back under the same key.
        /// </summary>
        readonly Dictionary<string, List<string>> campaignFiles = new Dictionary<string, List<string>> { { "camp-1", new List<string> { "http://host/a.jpg" } } };

        public ServerCallTests()
        {
            // API_HOSTNAME_SERVICE is built from the server Url plus API_SERVICE_URL, so the two
            // must agree. The ads report path is the one the tracking test blanks and then
            // restores.
            NorvaLixConfig.API_HOSTNAME = server.Url;
            NorvaLixConfig.API_HOSTNAME_SERVICE = server.Url + NorvaLixConfig.API_SERVICE_URL;
            NorvaLixConfig.adsReportServer = server.Url + "/ads/report";
            NorvaLixConfig.adsReportAPIKey = "ads-key";
        }

        public override void Dispose()
        {
            // Stops the server first, then lets the base class delete the temporary folder.
            server.Dispose();
            base.Dispose();
        }

        /// <summary>Registers and verifies this screen, keeping what the server answers as start-up does.</summary>
        string RegisterAndVerify()
        {
            // The issued device_id is verified at once. The answer's business, player, package and
            // token are copied into the static settings, where the later Player calls in the test
            // find them.
            string deviceId = CoreModel.getDeviceID().Result.Data.data.device_id;
            var data = CoreModel.verifyDeviceID(deviceId).Result.Data.data;
            NorvaLixConfig.business = data.business;
            NorvaLixConfig.player = data.player;
            NorvaLixConfig.package = data.package;
            NorvaLixConfig.ACCESS_TOKEN = data.access_token;
            return deviceId;
        }

        [Fact]
        public void RegistrationGivesTheSameDeviceIdToTheSameMac()
        {
            // Both registrations are made with nothing changed between them, so the second must
            // return the id issued by the first.
            IRestResponse<DeviceRegistrationResp> first = CoreModel.getDeviceID().Result;
            IRestResponse<DeviceRegistrationResp> again = CoreModel.getDeviceID().Result;

            Assert.Equal(1, first.Data.status);
            Assert.False(string.IsNullOrEmpty(first.Data.data.device_id));
            Assert.Equal(0, first.Data.data.is_embedded_license);
            Assert.Equal(first.Data.data.device_id, again.Data.data.device_id);
        }

        [Fact]
        public void VerificationGivesTheScreenItsSettingsOnlyForTheIssuedId()
        {
            string deviceId = CoreModel.getDeviceID().Result.Data.data.device_id;

            DeviceVerificationResp verified = CoreModel.verifyDeviceID(deviceId).Result.Data;
            // Prefixing "not-" gives an id the server never issued. It must answer status 0 with a
            // non-empty error detail instead of settings.
            DeviceVerificationResp refused = CoreModel.verifyDeviceID("not-" + deviceId).Result.Data;

            Assert.Equal(1, verified.status);
            Assert.NotNull(verified.data.business.uuid);
            Assert.Equal(deviceId, verified.data.player.device_id);
            Assert.NotNull(verified.data.package);
            Assert.False(string.IsNullOrEmpty(verified.data.access_token));
            Assert.Equal(0, refused.status);
            Assert.False(string.IsNullOrEmpty(refused.error.detail));
        }

        [Fact]
        public void DownloadNoticesAreAcceptedForAVerifiedPaidScreen()
        {
            string deviceId = RegisterAndVerify();
            // Marking the device paid is what lets the notices through. The next test shows that
            // without it the server refuses them.
            server.MarkPaid(deviceId);

            // A null result means the server accepted the notice. A refusal comes back as an
            // object with code and detail.
            Assert.Null(Player.notifyStartDownloadCampaign(campaignFiles).Result);
            Assert.Null(Player.notifyDownloadingFileInCampaign(campaignFiles).Result);
            Assert.Null(Player.notifyFinishDownloadCampaign(campaignFiles).Result);

            // The server keeps each device's notices per campaign in arrival order, so this also
            // checks the calls reached it in sequence.
            Assert.Equal(new[] { "notifyStartDownloadCampaign", "notifyDownloadingFileInCampaign", "notifyFinishDownloadCampaign" }, server.Notices(deviceId, "camp-1"));
        }

        [Fact]
        public void DownloadNoticeErrorsComeBackAsTheServerSentThem()
        {
            string deviceId = RegisterAndVerify();

            // Verified but unpaid, the screen gets the server's expiration code unchanged, and no
            // notice is recorded.
            Assert.Equal(NorvaLixConfig.SERVER_ERROR.ERROR_EXPIRATION_CODE, Player.notifyStartDownloadCampaign(campaignFiles).Result.code);
            Assert.Empty(server.Notices(deviceId, "camp-1"));

            // With the server stopped, the request cannot connect. The result is the local error
            // "0001" with the network message, not a server code.
            server.Dispose();
            var offline = Player.notifyFinishDownloadCampaign(campaignFiles).Result;
            Assert.Equal("0001", offline.code);
            Assert.Equal("Please check your network connection and try again!", offline.detail);
        }

        [Fact]
        public void TrackingAdsSendsTheStoredRowsAndAnswersTheHighestId()
        {
            // In the fresh store these two rows get ids 1 and 2, which the server and lastID later
            // report.
            AdsDisplayReport.insert(new AdsDisplayReport("ad-1", "First", 1000, 6000, 5));
            AdsDisplayReport.insert(new AdsDisplayReport("ad-2", "Second", 6000, 16000, 10));

            // An empty report address makes trackingAds answer error "0001" without sending. The
            // address is restored before the real send.
            NorvaLixConfig.adsReportServer = "";
            Assert.Equal("0001", Player.trackingAds().Result.error.code);
            NorvaLixConfig.adsReportServer = server.Url + "/ads/report";

            AdsTrackingResp sent = Player.trackingAds().Result;
            // ad-3 is stored after the send but before the cleanup. removeCurrentAndBefore(2)
            // removes rows 1 and 2 only, so ad-3 survives for the next report.
            AdsDisplayReport.insert(new AdsDisplayReport("ad-3", "Third", 16000, 17000, 1));
            AdsDisplayReport.removeCurrentAndBefore(sent.lastID);

            Assert.Null(sent.error);
            Assert.Equal(2, sent.lastID);
            Assert.Equal(new[] { 1, 2 }, server.AdsRowIds());
            Assert.Equal(new[] { "ad-3" }, AdsDisplayReport.GetAllReports().Cast<AdsDisplayReport>().Select(r => r.ad_uuid));
        }
    }
}
