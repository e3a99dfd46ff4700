/*
 * Holds a campaign JSON object together with the idle duration and idle action that go with the
 * next campaign.
 */
using System.Json;

namespace NorvaLix.Models
{
    class HistoryCampaign
    {
        public JsonObject campaign
        {
            get;
            set;
        }

        public int idle_duration_next_campaign
        {
            get;
            set;
        }

        public string idle_action_next_campaign
        {
            get;
            set;
        }
    }
}
