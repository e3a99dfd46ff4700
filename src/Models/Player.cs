using System;
using System.Collections.Generic;
using System.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using RestSharp;
using NorvaLix.Helpers;
using NorvaLix.Models.Binding;
using NorvaLix.Models.RESTResponse;
using JsonObject = System.Json.JsonObject;

namespace NorvaLix.Models
{
    /// <summary>
    /// REST calls of a verified screen to the signage server (campaign check and download
    /// notices) and to the ads report server. Every call returns an answer: a failed call or an
    /// unreadable answer gives the error "0001", which callers read as offline.
    /// </summary>
    class Player
    {
        /// <summary>
        /// The server's last campaign data in this run. The stored data can differ from it while a
        /// permanent campaign that the windows swapped in is playing, so a change is judged
        /// against this answer once there is one.
        /// </summary>
        private static string lastCampaignData;

        /// <summary>
        /// Asks the server for this screen's campaign data, sending the playing campaign and the
        /// device details. Data that differs from the server's last answer (from the stored
        /// campaign before the first one) is saved, and isUpdated is then true.
        /// </summary>
        public static async Task<CheckCampaignResp> checkCampaign(string campaignUuid = null)
        {
            RestRequest request = newServiceRequest("checkCampaign");
            request.AddParameter("playing_campaign", campaignUuid ?? "");
            request.AddParameter("device_info", DeviceInfoHelper.GetDeviceInfo(campaignUuid));
            IRestResponse response = await execute(NorvaLixConfig.API_HOSTNAME_SERVICE, request);

            CheckCampaignResp checkCampaignResp = new CheckCampaignResp();
            checkCampaignResp.error = getError(response);
            if (checkCampaignResp.error != null)
            {
                return checkCampaignResp;
            }

            checkCampaignResp.campaignData = response.Content;
            if (response.Content != (lastCampaignData ?? NorvaLixConfig.CURRENT_CAMPAIGN_DATA))
            {
                Console.WriteLine("CAMPAIGN DATA UPDATED");
                NorvaLixConfig.updateCampaignData(response.Content);
                checkCampaignResp.isUpdated = true;
            }
            lastCampaignData = response.Content;

            return checkCampaignResp;
        }

        public static Task<ServerError> notifyStartDownloadCampaign(Dictionary<string, List<string>> campaignFiles)
        {
            return notifyDownload("notifyStartDownloadCampaign", campaignFiles);
        }

        public static Task<ServerError> notifyDownloadingFileInCampaign(Dictionary<string, List<string>> campaignFiles)
        {
            return notifyDownload("notifyDownloadingFileInCampaign", campaignFiles);
        }

        public static Task<ServerError> notifyFinishDownloadCampaign(Dictionary<string, List<string>> campaignFiles)
        {
            return notifyDownload("notifyFinishDownloadCampaign", campaignFiles);
        }

        /// <summary>
        /// Sends every stored ad display row to the ads report server; lastID is the highest id
        /// the server took, so the caller can delete the rows up to it.
        /// </summary>
        public static async Task<AdsTrackingResp> trackingAds()
        {
            RestRequest request = new RestRequest(Method.POST);
            request.AddParameter("api_key", NorvaLixConfig.adsReportAPIKey);
            request.AddParameter("reports", JsonConvert.SerializeObject(AdsDisplayReport.GetAllReports()));
            IRestResponse response = await execute(NorvaLixConfig.adsReportServer, request);

            AdsTrackingResp adsTrackingResp = new AdsTrackingResp();
            adsTrackingResp.error = getError(response);
            if (adsTrackingResp.error == null)
            {
                adsTrackingResp.lastID = (int)JsonValue.Parse(response.Content)["data"]["last_id"];
            }

            return adsTrackingResp;
        }

        /// <summary>
        /// Sends the campaign uuid to file list map; null means the server accepted it.
        /// </summary>
        private static async Task<ServerError> notifyDownload(string resource, Dictionary<string, List<string>> campaignFiles)
        {
            RestRequest request = newServiceRequest(resource);
            request.AddParameter("campaign_files", JsonConvert.SerializeObject(campaignFiles));
            IRestResponse response = await execute(NorvaLixConfig.API_HOSTNAME_SERVICE, request);
            return getError(response);
        }

        /// <summary>
        /// A POST request to the signage service that identifies this screen with the saved
        /// access token and device ID, as CoreModel's requests identify it with its MAC address.
        /// </summary>
        private static RestRequest newServiceRequest(string resource)
        {
            var request = new RestRequest(resource, Method.POST);
            request.AddParameter("access_token", NorvaLixConfig.ACCESS_TOKEN);
            request.AddParameter("device_id", NorvaLixConfig.player?.device_id);
            return request;
        }

        /// <summary>
        /// A host that is not a URL, such as an ads report server the campaign leaves empty,
        /// gives a response without an answer, as a call that failed.
        /// </summary>
        private static async Task<IRestResponse> execute(string host, RestRequest request)
        {
            RestClient client;
            try
            {
                client = new RestClient(host);
            }
            catch (ArgumentException e)
            {
                return new RestResponse { ErrorMessage = e.Message };
            }
            catch (UriFormatException e)
            {
                return new RestResponse { ErrorMessage = e.Message };
            }
            request.ReadWriteTimeout = 20000;
            client.Timeout = 20000;
            return await client.ExecuteTaskAsync(request);
        }

        /// <summary>
        /// null for an answer of status 1; the server's own error otherwise; "0001" when the call
        /// failed or the answer is not a JSON object with a status.
        /// </summary>
        private static ServerError getError(IRestResponse response)
        {
            JsonObject result = null;
            if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Content != null && UtilityHelper.isValidJson(response.Content))
            {
                result = JsonValue.Parse(response.Content) as JsonObject;
            }

            if (result != null && result.ContainsKey("status") && result["status"].ToString() == "1")
            {
                return null;
            }

            ServerError error = new ServerError();
            JsonObject serverError = null;
            if (result != null && result.ContainsKey("error"))
            {
                serverError = result["error"] as JsonObject;
            }

            if (serverError != null)
            {
                error.code = (string)serverError["code"];
                error.detail = (string)serverError["detail"];
                return error;
            }

            Console.WriteLine("SERVER CALL FAILED: " + response.ErrorMessage);
            error.code = "0001";
            error.detail = "Please check your network connection and try again!";
            return error;
        }
    }
}
