/*
 * Counts, for each campaign, how many media files the current campaign data references and how
 * many of them are already in the local resource cache. getLogs parses
 * NorvaLixConfig.CURRENT_CAMPAIGN_DATA and takes the cached file names from the keys of
 * GetAllCachedResourceFiles. It then calls getLogByCampaign for the main campaign, each repeating
 * campaign and each advance-and-schedule campaign, in that order. getLogByCampaign walks every
 * layout's audio fields and every block timeline, raising total_file for each referenced file and
 * raising downloaded when that exact name is in the cached list. Names are not deduplicated, so a
 * file used twice counts twice.
 */
using System;
using System.Collections.Generic;
using System.Json;
using System.Linq;

namespace NorvaLix.Models
{
    /// <summary>
    /// Result for one campaign. downloaded never exceeds total_file, because every path that raises
    /// downloaded first raises total_file for the same name.
    /// </summary>
    class FileDownloadStatusLog
    {
        /// <summary>
        /// The campaign JSON object that the two counts below were taken from.
        /// </summary>
        public JsonObject campaign { get; set; }
        public int total_file { get; set; }
        public int downloaded { get; set; }

        /// <summary>
        /// Returns null for a null campaign. Otherwise it indexes layouts, blocks and timelines
        /// directly, so campaign must have a layouts array, each layout a blocks array and each
        /// block a timelines array. Matching uses List.Contains, an exact, case-sensitive
        /// comparison. Example: a layout with audios [a.mp3, b.mp3] and one image timeline, where
        /// a.mp3 and the image are cached, gives total_file 3 and downloaded 2.
        /// </summary>
        public static FileDownloadStatusLog getLogByCampaign(JsonObject campaign, List<string> downloadedFileNames)
        {
            if (campaign == null)
            {
                return null;
            }

            FileDownloadStatusLog log = new FileDownloadStatusLog();
            log.campaign = campaign;
            log.total_file = 0;
            log.downloaded = 0;
            int layouts_count = campaign["layouts"].Count;
            for (int j = 0; j < layouts_count; j++)
            {
                // Layout audios count
                if (campaign["layouts"][j].ContainsKey("audios"))
                {
                    // Each audios entry is itself the file name string.
                    int audio_files_count = campaign["layouts"][j]["audios"].Count;
                    for (int k = 0; k < audio_files_count; k++)
                    {
                        string file_name = campaign["layouts"][j]["audios"][k];
                        log.total_file++;
                        if (downloadedFileNames.Contains(file_name))
                        {
                            log.downloaded++;
                        }
                    }
                }
                // Layout background audio
                else if (campaign["layouts"][j].ContainsKey("audio_src"))
                {
                    // Reached only when the layout has no audios key. A layout with both keys
                    // contributes just its audios list, and audio_src is ignored.
                    string audio_src = campaign["layouts"][j]["audio_src"];
                    log.total_file++;
                    if (downloadedFileNames.Contains(audio_src))
                    {
                        log.downloaded++;
                    }
                }
                //Inserted audio
                if (campaign["layouts"][j].ContainsKey("inserted_audios"))
                {
                    // Inserted audios are counted no matter which of the two branches above ran.
                    // Each entry is an object whose src holds the file name.
                    int inserted_audio_count = campaign["layouts"][j]["inserted_audios"].Count;
                    for (int k = 0; k < inserted_audio_count; k++)
                    {
                        string inserted_audio_src = campaign["layouts"][j]["inserted_audios"][k]["src"];
                        log.total_file++;
                        if (downloadedFileNames.Contains(inserted_audio_src))
                        {
                            log.downloaded++;
                        }
                    }
                }
                // Every block is visited, and within it every timeline. The feature_name of each
                // timeline decides which jsondata field names its file.
                int blocks_count = campaign["layouts"][j]["blocks"].Count;
                for (int k = 0; k < blocks_count; k++)
                {
                    int timelines_count = campaign["layouts"][j]["blocks"][k]["timelines"].Count;
                    for (int l = 0; l < timelines_count; l++)
                    {
                        // These key checks only print progress to the console. By this point
                        // layouts, blocks and timelines have already been indexed, so their one
                        // effect is that a timeline without feature_name is skipped by continue
                        // and adds nothing to either count.
                        if(campaign.ContainsKey("layouts"))
                        {
                            System.Console.WriteLine("LAYOUT EXISTS");
                            if(campaign["layouts"][j].ContainsKey("blocks"))
                            {
                                System.Console.WriteLine("BLOCKS EXISTS");
                                if(campaign["layouts"][j]["blocks"][k].ContainsKey("timelines"))
                                {
                                    System.Console.WriteLine("TIMELINES EXISTS");
                                    if(campaign["layouts"][j]["blocks"][k]["timelines"][l].ContainsKey("feature_name"))
                                    {
                                        System.Console.WriteLine("FEATURE NAME EXISTS");
                                    }
                                    else
                                    {
                                        continue;
                                    }
                                }
                            }
                        }

                        // jsondata is a JSON document stored as a string inside the timeline and
                        // has to be parsed on its own. For images the file name sits at image.o.
                        if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "image")
                        {
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            string file_name = (string)object_jsondata["image"]["o"];
                            log.total_file++;
                            if (downloadedFileNames.Contains(file_name))
                            {
                                log.downloaded++;
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "video")
                        {
                            // Videos name a single file in the top-level src of jsondata.
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            string file_name = (string)object_jsondata["src"];
                            log.total_file++;
                            if (downloadedFileNames.Contains(file_name))
                            {
                                log.downloaded++;
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "slideshow")
                        {
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            // A slideshow counts one file per slide. Example: three slides with
                            // one of them cached adds 3 to total_file and 1 to downloaded.
                            for (int m = 0; m < object_jsondata["slideshow"].Count; m++)
                            {
                                log.total_file++;
                                string file_name = (string)object_jsondata["slideshow"][m]["src"];
                                if (downloadedFileNames.Contains(file_name))
                                {
                                    log.downloaded++;
                                }
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "animation")
                        {
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            // Animations, like videos, name one file in the top-level src.
                            string file_name = (string)object_jsondata["src"];
                            log.total_file++;
                            if (downloadedFileNames.Contains(file_name))
                            {
                                log.downloaded++;
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "video_program")
                        {
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            // A video program counts every entry of its videoprogram array, each
                            // named by src.
                            for (int m = 0; m < object_jsondata["videoprogram"].Count; m++)
                            {
                                log.total_file++;
                                string file_name = (string)object_jsondata["videoprogram"][m]["src"];
                                if (downloadedFileNames.Contains(file_name))
                                {
                                    log.downloaded++;
                                }
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "marquee" ||
                            (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "message" ||
                            (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "htmleditor" ||
                            (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "weather_forecast" ||
                            (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "building_directory" ||
                            (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "meeting_room" ||
                            (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "datetime")
                        {
                            // Text-style features reference a file only when they carry a custom
                            // font. The test is a substring search on the raw jsondata text, after
                            // which fontObject.file is read. Without a match the timeline adds
                            // nothing.
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            if (jsondata_raw.Contains("fontObject"))
                            {
                                string file_name = (string)object_jsondata["fontObject"]["file"];
                                log.total_file++;
                                if (downloadedFileNames.Contains(file_name))
                                {
                                    log.downloaded++;
                                }
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "mixed_playlist")
                        {
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            // A mixed playlist counts its items one by one. The config of an item
                            // can first drop it for this player.
                            if (object_jsondata["items"] != null)
                            {
                                // Mixed Playlist Item
                                for (int m = 0; m < object_jsondata["items"].Count; m++)
                                {
                                    JsonObject playlistItem = (JsonObject)object_jsondata["items"][m] as JsonObject;
                                    if (playlistItem.ContainsKey("config"))
                                    {
                                        if (playlistItem["config"] != null)
                                        {
                                            try
                                            {
                                                // config is a second JSON string nested in the item
                                                // and is parsed separately. A players list works as
                                                // an allow-list: the item is skipped by continue
                                                // unless NorvaLixConfig.player.uuid appears in it.
                                                JsonValue cf = JsonValue.Parse(playlistItem["config"]);
                                                JsonObject jcf = (JsonObject)cf;
                                                if (jcf.ContainsKey("players"))
                                                {
                                                    JsonArray jplayer = jcf["players"] as JsonArray;
                                                    bool found = false;

                                                    for (int j1 = 0; j1 < jplayer.Count(); j1++)
                                                    {
                                                        if ((string)jplayer[j1] == NorvaLixConfig.player.uuid)
                                                        {
                                                            found = true;
                                                            break;
                                                        }
                                                    }

                                                    if (!found)
                                                    {
                                                        continue;
                                                    }
                                                } else if (jcf.ContainsKey("except_players"))
                                                {
                                                    // except_players works as a deny-list and is checked
                                                    // only when players is absent. The item is skipped
                                                    // when this player's uuid is in it.
                                                    JsonArray jplayer = jcf["except_players"] as JsonArray;
                                                    bool found = true;

                                                    for (int j1 = 0; j1 < jplayer.Count(); j1++)
                                                    {
                                                        if ((string)jplayer[j1] == NorvaLixConfig.player.uuid)
                                                        {
                                                            found = false;
                                                            break;
                                                        }
                                                    }

                                                    if (!found)
                                                    {
                                                        continue;
                                                    }
                                                }
                                            } catch (Exception e)
                                            {
                                                // A config that fails to parse or cast is only
                                                // printed. The item then falls through and is
                                                // counted as if it had no restriction.
                                                System.Console.WriteLine(e.Message);
                                            }
                                        }

                                        // Config available in Mixed Playlist Item
                                    }
                                    System.Console.WriteLine("ITEM : " + (m + 1).ToString() + ", FOR TYPE: " + (string) playlistItem["type"]);
                                    // Only image and video items name a file, both through src.
                                    // Any other type leaves file_to_check null, and the item is
                                    // skipped below without being counted.
                                    string file_to_check = null;
                                    if ((string)playlistItem["type"] == "image")
                                    {
                                        // image
                                        file_to_check = (string)playlistItem["src"];
                                    }
                                    else if ((string)playlistItem["type"] == "video")
                                    {
                                        // Video
                                        file_to_check = (string)playlistItem["src"];
                                    }
                                    System.Console.WriteLine("   - Remote URL: " + file_to_check);
                                    if (file_to_check == null)
                                    {
                                        continue;
                                    }

                                    log.total_file++;
                                    if (downloadedFileNames.Contains(file_to_check))
                                    {
                                        log.downloaded++;
                                    }
                                }
                            }
                        }
                        else if ((string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["feature_name"] == "pdf")
                        {
                            // PDF timelines are counted the same way as videos. A feature name
                            // that matches no branch adds nothing.
                            string jsondata_raw = (string)campaign["layouts"][j]["blocks"][k]["timelines"][l]["jsondata"];
                            JsonValue jsondata = JsonValue.Parse(jsondata_raw);
                            JsonObject object_jsondata = (JsonObject)jsondata;
                            string file_name = (string)object_jsondata["src"];
                            log.total_file++;
                            if (downloadedFileNames.Contains(file_name))
                            {
                                log.downloaded++;
                            }
                        }
                    }
                }
            }

            return log;
        }

        /// <summary>
        /// Returns an empty list when there is no campaign data or when data has no campaign key.
        /// JsonValue.Parse throws on text that is not valid JSON. Entries follow the order main
        /// campaign, repeating campaigns, then advance-and-schedule campaigns.
        /// </summary>
        public static List<FileDownloadStatusLog> getLogs()
        {        
            List<FileDownloadStatusLog> logs = new List<FileDownloadStatusLog>();
            if (NorvaLixConfig.CURRENT_CAMPAIGN_DATA == null || NorvaLixConfig.CURRENT_CAMPAIGN_DATA == "")
            {
                return logs;
            }

            JsonValue perm_json = JsonValue.Parse(NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
            JsonObject object_json = (JsonObject)perm_json;
            if (!object_json["data"].ContainsKey("campaign"))
            {
                return logs;
            }

            List<string> downloadedFileNames = new List<string>();
            // Only the dictionary keys are used. They are the names compared against the file
            // names found in the campaign JSON.
            Dictionary<string, string> cachedFiles = NorvaLixConfig.GetAllCachedResourceFiles();
            foreach (KeyValuePair<string, string> kvp in cachedFiles)
            {
                downloadedFileNames.Add(kvp.Key);
            }

            // Start Generate Log
            JsonObject campaign = (JsonObject)object_json["data"]["campaign"];
            logs.Add(getLogByCampaign(campaign, downloadedFileNames));
            // Repeating Campaigns
            if (object_json["data"].ContainsKey("repeating_campaigns"))
            {
                // Repeating and advance-and-schedule entries share the cached-name list built
                // above, so the cache is read once for all logs. Each entry keeps its campaign
                // under a campaign key.
                int repeating_count = object_json["data"]["repeating_campaigns"].Count;
                for (int i = 0; i < repeating_count; i++)
                {
                    JsonObject repeat_campaign = (JsonObject)object_json["data"]["repeating_campaigns"][i]["campaign"];
                    logs.Add(getLogByCampaign(repeat_campaign, downloadedFileNames));
                }
            }
            // Start/End Advance Schedule Campaigns
            if (object_json["data"].ContainsKey("advance_and_schedule_campaigns"))
            {
                int asCampaign_count = object_json["data"]["advance_and_schedule_campaigns"].Count;
                for (int i = 0; i < asCampaign_count; i++)
                {
                    JsonObject asCampaign = (JsonObject)object_json["data"]["advance_and_schedule_campaigns"][i]["campaign"];
                    logs.Add(getLogByCampaign(asCampaign, downloadedFileNames));
                }
            }

            return logs;
        }
    }
}
