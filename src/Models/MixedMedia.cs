namespace NorvaLix.Models
{
    /// <summary>
    /// One item of a mixed playlist. source is the remote URL and the cache key (the page URL for
    /// a website); localSource is set by the playlist controls to the cached file. The content
    /// uuid and name go into the ads report. Times are in seconds.
    /// </summary>
    public class MixedMedia
    {
        public string type { get; set; }
        public string source { get; set; }
        public string localSource { get; set; }
        public string content_uuid { get; set; }
        public string content_name { get; set; }
        public int image_slide_time { get; set; } = 5;
        public int website_time { get; set; } = 5;
    }

    public class MixedMediaImage : MixedMedia
    {
    }

    public class MixedMediaVideo : MixedMedia
    {
    }

    public class MixedMediaWebsite : MixedMedia
    {
    }
}
