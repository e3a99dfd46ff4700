namespace NorvaLix.AppLogic
{
    /// <summary>
    /// Values of an advance or schedule campaign.
    /// </summary>
    class ScheduledCampaign
    {
        /// <summary>is_permanent: the campaign becomes the default campaign from its start.</summary>
        public enum IS_DEFAULT_CAMPAIGN
        {
            NO = 0,
            YES = 1
        }
    }
}
