using System;
using System.Collections;
using System.Collections.Generic;
using NorvaLix.Models;

namespace NorvaLix.Control
{
    /// <summary>
    /// What the mixed playlist controls do alike: which items play, the time stamps of the ads
    /// report and the report row of an item that was shown.
    /// </summary>
    static class MixedPlaylistItems
    {
        /// <summary>
        /// Builds the playable list. Website items are always kept. Image and video items are kept
        /// only when their source is in the download cache, and they then get a local path from
        /// the config directory plus the cached file name. Other types and uncached media are
        /// dropped. The item objects passed in are modified in place.
        /// </summary>
        public static ArrayList playable(ArrayList mixedMediaItems, Dictionary<string, string> cachedDownloadFile)
        {
            ArrayList playableItems = new ArrayList();
            foreach (MixedMedia item in mixedMediaItems)
            {
                if (item.type == "website")
                {
                    // localSource is not needed
                    playableItems.Add(item);
                }
                else if ((item.type == "image" || item.type == "video") && item.source != null && cachedDownloadFile.ContainsKey(item.source))
                {
                    item.localSource = NorvaLixConfig.LOCAL_DIRECTORY + cachedDownloadFile[item.source];
                    playableItems.Add(item);
                }
            }

            return playableItems;
        }

        /// <summary>
        /// Local wall-clock milliseconds since 1970 minus the current UTC offset, which gives a
        /// UTC-based epoch value. At UTC+7, 07:00 local maps to 00:00 UTC.
        /// </summary>
        public static long now()
        {
            return (long)(DateTime.Now.Subtract(new DateTime(1970, 1, 1)).TotalMilliseconds - TimeZoneInfo.Local.GetUtcOffset(DateTime.UtcNow).TotalMilliseconds);
        }

        /// <summary>
        /// Reports the item at shownIndex as shown from tsStartShowing until now. Nothing is
        /// reported before the first item started (tsStartShowing -1), for an index outside the
        /// list, or for a span of zero or less, for example when the clock moves back. Seconds are
        /// rounded with Math.Round, which rounds halves to even: 4500 ms reports 4 s.
        /// </summary>
        public static void reportShown(ArrayList mixedMediaItems, int shownIndex, long tsStartShowing)
        {
            if (shownIndex > -1 && mixedMediaItems != null && mixedMediaItems.Count > shownIndex && tsStartShowing > -1)
            {
                long tsEndShowing = now();
                long difftime = tsEndShowing - tsStartShowing;
                if (difftime > 0)
                {
                    MixedMedia shownMediaItem = (MixedMedia)mixedMediaItems[shownIndex];
                    AdsDisplayReport.insert(new AdsDisplayReport(shownMediaItem.content_uuid, shownMediaItem.content_name, tsStartShowing, tsEndShowing, (int)Math.Round(difftime / 1000f)));
                }
            }
        }
    }
}
