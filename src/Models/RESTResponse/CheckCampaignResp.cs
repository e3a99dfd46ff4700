/*
 * Campaign-check response: an optional error, the isUpdated flag and campaign data as a raw
 * string.
 */
using NorvaLix.Models.Binding;

namespace NorvaLix.Models.RESTResponse
{
    public class CheckCampaignResp
    {
        public ServerError error { get; set; }
        public bool isUpdated { get; set; }
        public string campaignData { get; set; }
    }
}
