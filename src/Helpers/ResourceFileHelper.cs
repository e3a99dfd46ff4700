/*
 * Walks a campaign JSON object layout by layout and collects the URL of every remote file it
 * references. Sources are layout audio and inserted audio, plus files named inside each block
 * timeline's jsondata for image, video, slideshow, animation, video_program, several text features
 * (fonts only), mixed_playlist and pdf. The two shorter overloads funnel into the six-argument
 * one. Every URL found is marked in dictActiveFiles, and when isCheckLocalFile is true, URLs that
 * are not keys of the cache dictionary are also queued once in filesToDownload with a type in
 * dictTypeOfRemoteFiles.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Json;
using NorvaLix.Models;

namespace NorvaLix.Helpers
{
    class ResourceFileHelper
    {
        /// <summary>
        /// Loads the cache dictionary from NorvaLixConfig and delegates to the two-argument
        /// overload. That overload runs the scan with isCheckLocalFile false, so the returned
        /// resource lists active files but nothing to download.
        /// </summary>
        public static CampaignFileResource checkCampaignFiles(JsonObject targetCampaign)
        {
            var dictCachedFile = NorvaLixConfig.GetAllCachedResourceFiles();
            return checkCampaignFiles(targetCampaign, dictCachedFile);
        }

        /// <summary>
        /// This function for the downloader.
        /// 
        /// This function is similar with overloaded checkCampaignFiles(JsonObject targetCampaign)
        /// but it receive the cache as function parameter 
        /// instead of call NorvaLixConfig.GetAllCachedResourceFiles throught first overloaded function
        /// </summary>
        /// <param name="targetCampaign"></param>
        /// <returns></returns>
        public static CampaignFileResource checkCampaignFiles(JsonObject targetCampaign, Dictionary<string, string> dictCachedFile)
        {
            // Passes isCheckLocalFile false and null collections, which the main overload replaces
            // with new empty ones. The result therefore has an empty filesToDownload, fileList and
            // type map, and a dictActiveFiles holding every referenced URL.
            return checkCampaignFiles(targetCampaign, dictCachedFile, false, null, null, null);
        }
        
        /// <summary>
        /// Callers may pass their own dictionaries and list to gather results over several
        /// campaigns. The method only adds to them and uses dictTypeOfRemoteFiles as the duplicate
        /// check for filesToDownload, so a URL already typed in an earlier call is not queued
        /// again. targetCampaign must hold uuid and layouts, and each layout must hold blocks with
        /// timelines; these are read without existence checks.
        /// </summary>
        public static CampaignFileResource checkCampaignFiles(JsonObject targetCampaign, Dictionary<string, string> dictCachedFile, bool isCheckLocalFile, Dictionary<string, string> dictTypeOfRemoteFiles, Dictionary<string, bool> dictActiveFiles, List<string> filesToDownload)
        {
            // Missing collections are replaced with new empty ones so the Add and ContainsKey
            // calls below never run on null; the new instances are what end up in the returned
            // resource.
            if (dictTypeOfRemoteFiles == null)
            {
                dictTypeOfRemoteFiles = new Dictionary<string, string>();
            }

            if (dictActiveFiles == null)
            {
                dictActiveFiles = new Dictionary<string, bool>();
            }

            if (filesToDownload == null)
            {
                filesToDownload = new List<string>();
            }

            // The campaign uuid is read once and stored as the value of every remote_files entry;
            // only the keys of that dictionary are read later.
            string campaign_uuid = (string)targetCampaign["uuid"];
            //This code block is for retrieve file campaign(remote) files from   Layout, Audio, Inserted Audio
            int total_layouts = targetCampaign["layouts"].Count;
            // remote_files is local to this call, unlike the caller's collections. It gathers only
            // uncached URLs found in this campaign, each once, and becomes fileList at the end.
            Dictionary<string, string> remote_files = new Dictionary<string, string>();
            // Loop via layouts      

            //##########################
            // - Get file from layout #
            //##########################
            for (int x = 0; x < total_layouts; x++)
            {
                //#######################
                // - Get file from Data #
                //#######################
                #region audios

                // Get audios

                if (targetCampaign["layouts"][x].ContainsKey("audios"))
                {
                    // In the audios form each array element is itself the URL string.
                    int total_audios = targetCampaign["layouts"][x]["audios"].Count;
                    for (int y = 0; y < total_audios; y++)
                    {
                        string _remoteFile = (string)targetCampaign["layouts"][x]["audios"][y];

                        // Every source below runs the same steps. With isCheckLocalFile true and
                        // the URL not a cache key, it is added to filesToDownload and typed
                        // (unless dictTypeOfRemoteFiles already has it) and added to remote_files;
                        // whatever the outcome, it is then marked active. Example: an uncached URL
                        // used in two layouts is queued and typed on the first pass, and on the
                        // second the type key already exists, so it is not queued twice.
                        if (isCheckLocalFile)
                        {
                            if (!isExistsInCache(dictCachedFile, _remoteFile))
                            {
                                // The type map doubles as the duplicate guard for filesToDownload,
                                // so the first source that meets a URL fixes its type. Example: a
                                // URL met first as a slideshow slide stays typed image even if a
                                // later video timeline names it.
                                if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                {
                                    filesToDownload.Add(_remoteFile);
                                    dictTypeOfRemoteFiles.Add(_remoteFile, "audio");
                                }


                                // Checked separately because remote_files is per call, while the
                                // type map may already hold the URL from an earlier campaign; such
                                // a URL still enters this call's fileList.
                                if (!remote_files.ContainsKey(_remoteFile))
                                {
                                    remote_files.Add(_remoteFile, campaign_uuid);
                                }
                            }
                        }

                        // Marked active even when cached or when isCheckLocalFile is false, so
                        // dictActiveFiles names every file the campaign references.
                        if (!dictActiveFiles.ContainsKey(_remoteFile))
                        {
                            // Active files
                            dictActiveFiles.Add(_remoteFile, true);
                        }
                    }
                }
                else if (targetCampaign["layouts"][x].ContainsKey("audio_src"))
                {
                    //#########################
                    // - Get file from script #
                    //#########################
                    string _remoteFile = (string)targetCampaign["layouts"][x]["audio_src"];

                    // audio_src is only looked at when the layout has no audios key, since it sits
                    // in an else-if. It holds one URL string, handled like an audios entry.
                    if (isCheckLocalFile)
                    {
                        if (!isExistsInCache(dictCachedFile, _remoteFile))
                        {
                            if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                            {
                                filesToDownload.Add(_remoteFile);
                                dictTypeOfRemoteFiles.Add(_remoteFile, "audio");
                            }


                            if (!remote_files.ContainsKey(_remoteFile))
                            {
                                remote_files.Add(_remoteFile, campaign_uuid);
                            }
                        }
                    }

                    if (!dictActiveFiles.ContainsKey(_remoteFile))
                    {
                        // Active files
                        dictActiveFiles.Add(_remoteFile, true);
                    }
                }

                #endregion

                #region inserted_audios

                // Checked independently of the two audio forms, so a layout may contribute files
                // from both. Each entry is typed audio.
                if (targetCampaign["layouts"][x].ContainsKey("inserted_audios"))
                {
                    int total_audios = targetCampaign["layouts"][x]["inserted_audios"].Count;
                    for (int y = 0; y < total_audios; y++)
                    {
                        // inserted_audios entries are objects that expose the URL under src rather
                        // than being plain strings.
                        string _remoteFile = (string)targetCampaign["layouts"][x]["inserted_audios"][y]["src"];

                        if (isCheckLocalFile)
                        {
                            if (!isExistsInCache(dictCachedFile, _remoteFile))
                            {
                                if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                {
                                    filesToDownload.Add(_remoteFile);
                                    dictTypeOfRemoteFiles.Add(_remoteFile, "audio");
                                }


                                if (!remote_files.ContainsKey(_remoteFile))
                                {
                                    remote_files.Add(_remoteFile, campaign_uuid);
                                }
                            }
                        }

                        if (!dictActiveFiles.ContainsKey(_remoteFile))
                        {
                            // Active files
                            dictActiveFiles.Add(_remoteFile, true);
                        }
                    }
                }

                #endregion

                #region blocks
                //####################
                // - Get file block #
                //####################

                int total_blocks = targetCampaign["layouts"][x]["blocks"].Count;
                // Unlike the audio keys, blocks and each block's timelines are read without a
                // ContainsKey test.
                for (int iblk = 0; iblk < total_blocks; iblk++)
                {
                    // Timelines are the units that name media; a block with an empty timelines
                    // array adds nothing.
                    int total_timelines = targetCampaign["layouts"][x]["blocks"][iblk]["timelines"].Count;
                    for (var i = 0; i < total_timelines; i++)
                    {
                        // Timelines without feature_name are skipped, and those whose feature_name
                        // matches none of the branches below contribute no file.
                        if (!targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i].ContainsKey("feature_name")) continue;

                        // Each branch parses the timeline's jsondata, a JSON document stored as a
                        // string inside the campaign JSON, with JsonValue.Parse. Nothing in this
                        // method catches a failure there, so malformed jsondata stops the whole
                        // scan with an exception.
                        if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "image")
                        {
                            string str_image_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue image_data = JsonValue.Parse(str_image_data);
                            // The as cast gives null when jsondata is not a JSON object.
                            JsonObject objImg = image_data as JsonObject;

                            // For image timelines the URL is the o member of the image object.
                            string _remoteFile = (string)objImg["image"]["o"];
                            // Logs every image URL, cached or not.
                            Console.WriteLine("GETTING REMOTE URL: " + _remoteFile);

                            if (isCheckLocalFile)
                            {
                                if (!isExistsInCache(dictCachedFile, _remoteFile))
                                {
                                    if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                    {
                                        filesToDownload.Add(_remoteFile);
                                        dictTypeOfRemoteFiles.Add(_remoteFile, "image");
                                    }


                                    if (!remote_files.ContainsKey(_remoteFile))
                                    {
                                        remote_files.Add(_remoteFile, campaign_uuid);
                                    }
                                }
                            }

                            if (!dictActiveFiles.ContainsKey(_remoteFile))
                            {
                                // Active files
                                dictActiveFiles.Add(_remoteFile, true);
                            }

                        }
                        else if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "video")
                        {


                            // Video timelines keep their URL in src at the top level of jsondata,
                            // typed video.
                            string str_video_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue video_data = JsonValue.Parse(str_video_data);
                            JsonObject objVideo = video_data as JsonObject;
                            string _remoteFile = (string)objVideo["src"];  
                            if (isCheckLocalFile)
                            {
                                if (!isExistsInCache(dictCachedFile, _remoteFile))
                                {
                                    if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                    {
                                        filesToDownload.Add(_remoteFile);
                                        dictTypeOfRemoteFiles.Add(_remoteFile, "video");
                                    }


                                    if (!remote_files.ContainsKey(_remoteFile))
                                    {
                                        remote_files.Add(_remoteFile, campaign_uuid);
                                    }


                                }
                            }

                            if (!dictActiveFiles.ContainsKey(_remoteFile))
                            {
                                // Active files
                                dictActiveFiles.Add(_remoteFile, true);
                            }
                        }
                        else if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "slideshow")
                        {

                            string str_slideshow_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue slideshow_data = JsonValue.Parse(str_slideshow_data);
                            JsonObject objSlideshow = slideshow_data as JsonObject;

                            // Each slide's src is queued with the type image, not slideshow.
                            for (int iSlideshow = 0; iSlideshow < objSlideshow["slideshow"].Count; iSlideshow++)
                            {
                                string _remoteFile = (string)objSlideshow["slideshow"][iSlideshow]["src"];

                                if (isCheckLocalFile)
                                {
                                    if (!isExistsInCache(dictCachedFile, _remoteFile))
                                    {
                                        if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                        {
                                            filesToDownload.Add(_remoteFile);
                                            dictTypeOfRemoteFiles.Add(_remoteFile, "image");
                                        }


                                        if (!remote_files.ContainsKey(_remoteFile))
                                        {
                                            remote_files.Add(_remoteFile, campaign_uuid);
                                        }


                                    }
                                }

                                if (!dictActiveFiles.ContainsKey(_remoteFile))
                                {
                                    // Active files
                                    dictActiveFiles.Add(_remoteFile, true);
                                }

                            }

                        }
                        else if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "animation")
                        {
                            
                            string str_ani_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue ani_data = JsonValue.Parse(str_ani_data);
                            JsonObject objAni = ani_data as JsonObject;

                            // Animation timelines have a single src, typed animation.
                            string _remoteFile = (string)objAni["src"];

                            if (isCheckLocalFile)
                            {
                                if (!isExistsInCache(dictCachedFile, _remoteFile))
                                {
                                    if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                    {
                                        filesToDownload.Add(_remoteFile);
                                        dictTypeOfRemoteFiles.Add(_remoteFile, "animation");
                                    }


                                    if (!remote_files.ContainsKey(_remoteFile))
                                    {
                                        remote_files.Add(_remoteFile, campaign_uuid);
                                    }
                                }
                            }

                            if (!dictActiveFiles.ContainsKey(_remoteFile))
                            {
                                // Active files
                                dictActiveFiles.Add(_remoteFile, true);
                            }

                        }

                        else if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "video_program")
                        {
                            // video_program jsondata holds its files in an array named
                            // videoprogram.
                            string str_vp_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue vp_data = JsonValue.Parse(str_vp_data);
                            JsonObject objVP = vp_data as JsonObject;

                            // Each entry of the videoprogram array is typed video, the same as a
                            // plain video timeline.
                            for (int iVP = 0; iVP < objVP["videoprogram"].Count; iVP++)
                            {
                                string _remoteFile = (string)objVP["videoprogram"][iVP]["src"];

                                if (isCheckLocalFile)
                                {
                                    if (!isExistsInCache(dictCachedFile, _remoteFile))
                                    {
                                        if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                        {
                                            filesToDownload.Add(_remoteFile);
                                            dictTypeOfRemoteFiles.Add(_remoteFile, "video");
                                        }


                                        if (!remote_files.ContainsKey(_remoteFile))
                                        {
                                            remote_files.Add(_remoteFile, campaign_uuid);
                                        }


                                    }
                                }

                                if (!dictActiveFiles.ContainsKey(_remoteFile))
                                {
                                    // Active files
                                    dictActiveFiles.Add(_remoteFile, true);
                                }

                            }

                        } else if (
                            (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "marquee"
                            ||
                            (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "message" ||
                            (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "htmleditor" ||
                            (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "weather_forecast"
                            ||
                            (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "building_directory"
                            ||
                            (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "meeting_room"
                            || (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "datetime")
                        {
                            // These text-style features reference at most one file, a font. The
                            // test is a substring search on the raw jsondata text rather than a
                            // key lookup; when it matches, fontObject.file is read and typed font,
                            // and otherwise the timeline adds nothing.
                            string str_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue data = JsonValue.Parse(str_data);
                            JsonObject objData = data as JsonObject;
                            if (str_data.Contains("fontObject"))
                            {
                                string _remoteFile = (string)objData["fontObject"]["file"];
                                if (isCheckLocalFile)
                                {
                                    if (!isExistsInCache(dictCachedFile, _remoteFile))
                                    {
                                        if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                        {
                                            filesToDownload.Add(_remoteFile);
                                            dictTypeOfRemoteFiles.Add(_remoteFile, "font");
                                        }


                                        if (!remote_files.ContainsKey(_remoteFile))
                                        {
                                            remote_files.Add(_remoteFile, campaign_uuid);
                                        }


                                    }
                                }

                                if (!dictActiveFiles.ContainsKey(_remoteFile))
                                {
                                    // Active files
                                    dictActiveFiles.Add(_remoteFile, true);
                                }
                            }

                        }
                        else if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "mixed_playlist")
                        {
                            // mixed_playlist jsondata lists items that each carry a type and may
                            // carry a src and a config.
                            string str_mp_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue mp_data = JsonValue.Parse(str_mp_data);
                            JsonObject objMP = mp_data as JsonObject;

                            // if there are items
                            if (objMP["items"] != null)
                            {
                                // Each item may be filtered per player before its file is taken.
                                for (int iMP = 0; iMP < objMP["items"].Count; iMP++)
                                {
                                    // itemMP is null when an item is not a JSON object.
                                    JsonObject itemMP = objMP["items"][iMP] as JsonObject;
                                    // Check player_uuid that only allowed to this player
                                    // If config is not exist perform normally, use media for this player
                                    try
                                    {
                                        // config is optional; when present it is a string holding
                                        // JSON, hence the second Parse. A players list keeps the
                                        // item only for the listed player uuids, and otherwise an
                                        // except_players list drops it for the listed ones; if
                                        // both lists exist, only players is honoured. The continue
                                        // statements inside this try skip to the next item.
                                        if (itemMP.ContainsKey("config"))
                                        {
                                            // "null"
                                            if (itemMP["config"] != null)
                                            {
                                                JsonValue jv = JsonValue.Parse((string)itemMP["config"]);
                                                // configMP is null if config parses to something
                                                // other than an object; the ContainsKey call then
                                                // throws inside the try, and the item is kept.
                                                JsonObject configMP = jv as JsonObject;

                                                // Player Includes
                                                if (configMP.ContainsKey("players"))
                                                {
                                                    // A players value that is not a JSON array leaves
                                                    // playerUUIDs null, so Count throws, the catch below
                                                    // absorbs it, and the item is kept.
                                                    JsonArray playerUUIDs = configMP["players"] as JsonArray;

                                                    // Starts false and flips on a match. Example:
                                                    // players [A, B] with this player's uuid B sets it
                                                    // true and the item is kept; with uuid C it stays
                                                    // false and the item is skipped.
                                                    bool playerUUIDisExist = false;

                                                    // Itterating player_uuid's
                                                    for (int i2 = 0; i2 < playerUUIDs.Count(); i2++)
                                                    {
                                                        // Compared by plain string equality with the running
                                                        // player's uuid from NorvaLixConfig.
                                                        if ((string)playerUUIDs[i2] == NorvaLixConfig.player.uuid)
                                                        {
                                                            playerUUIDisExist = true;
                                                            break;
                                                        }
                                                    }

                                                    // If UUID for including this player is not there
                                                    // Skip
                                                    if (!playerUUIDisExist) continue;
                                                }
                                                // Except Player
                                                else if (configMP.ContainsKey("except_players"))
                                                {
                                                    // A non-array except_players is absorbed the same
                                                    // way by the catch below, and the item is kept.
                                                    JsonArray playerUUIDs = configMP["except_players"] as JsonArray;

                                                    // Same name but inverted start: true here means not
                                                    // excluded. Example: except_players [A] with uuid A
                                                    // clears it and the item is skipped; with uuid B it
                                                    // stays true and the item is kept.
                                                    bool playerUUIDisExist = true;

                                                    // Itterating player_uuid's
                                                    for (int i2 = 0; i2 < playerUUIDs.Count(); i2++)
                                                    {
                                                        if ((string)playerUUIDs[i2] == NorvaLixConfig.player.uuid)
                                                        {
                                                            playerUUIDisExist = false;
                                                            break;
                                                        }
                                                    }




                                                    // If UUID for excepted this player is there
                                                    // Skip
                                                    if (!playerUUIDisExist) continue;
                                                }
                                            }

                                        }
                                    }
                                    catch (Exception e)
                                    {
                                        // Any exception while reading or parsing config is only
                                        // logged. The item then carries on as if it had no config,
                                        // so unparseable config never filters an item out.
                                        Console.WriteLine(e.Message);
                                    }
                                    // Logged for every item that passes the player filter,
                                    // numbered from 1.
                                    Console.WriteLine("ITEM : " + (iMP + 1) + ", FOR TYPE: " + (string)itemMP["type"]);

                                    // Content Type : image, video
                                    string _remoteFile = null;
                                    // Only image and video items yield a URL, both from src. Any
                                    // other type leaves it null, and the item is skipped below
                                    // without being marked active.
                                    if ((string)itemMP["type"] == "image")
                                    {
                                        _remoteFile = (string)itemMP["src"];
                                    }
                                    else if ((string)itemMP["type"] == "video")
                                    {
                                        _remoteFile = (string)itemMP["src"];
                                    }

                                    Console.WriteLine("   - Remote URL: " + _remoteFile);

                                    if (_remoteFile == null) continue;


                                    // Both conditions sit in one test, so the else branch and its
                                    // log line also run when isCheckLocalFile is false, whatever
                                    // the cache holds.
                                    if (isCheckLocalFile && !isExistsInCache(dictCachedFile, _remoteFile))
                                    {
                                        Console.WriteLine("   - CHECKING LOCAL FILE AND IT IS IS NOT IN CACHED");
                                        if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                        {
                                            filesToDownload.Add(_remoteFile);
                                            // The stored type is the item's own type string, so it
                                            // is image or video here.
                                            dictTypeOfRemoteFiles.Add(_remoteFile, (string)itemMP["type"]);
                                        }


                                        if (!remote_files.ContainsKey(_remoteFile))
                                        {
                                            remote_files.Add(_remoteFile, campaign_uuid);
                                        }


                                    }
                                    else
                                    {
                                        Console.WriteLine("   - IT IS ALREADY IN CACHED");
                                    }

                                    // For mixed playlists, only image and video items that passed
                                    // the player filter are marked active.
                                    if (!dictActiveFiles.ContainsKey(_remoteFile))
                                    {
                                        // Active files
                                        dictActiveFiles.Add(_remoteFile, true);
                                    }
                                }
                            }

                        } else if ((string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["feature_name"] == "pdf")
                        {
                            string str_pdf_data = (string)targetCampaign["layouts"][x]["blocks"][iblk]["timelines"][i]["jsondata"];
                            JsonValue pdf_data = JsonValue.Parse(str_pdf_data);
                            JsonObject objPDF = pdf_data as JsonObject;

                            // PDF timelines have a single src, typed pdf.
                            string _remoteFile = (string)objPDF["src"];

                            if (isCheckLocalFile)
                            {
                                if (!isExistsInCache(dictCachedFile, _remoteFile))
                                {
                                    if (!dictTypeOfRemoteFiles.ContainsKey(_remoteFile))
                                    {
                                        filesToDownload.Add(_remoteFile);
                                        dictTypeOfRemoteFiles.Add(_remoteFile, "pdf");
                                    }


                                    if (!remote_files.ContainsKey(_remoteFile))
                                    {
                                        remote_files.Add(_remoteFile, campaign_uuid);
                                    }
                                }
                            }

                            if (!dictActiveFiles.ContainsKey(_remoteFile))
                            {
                                // Active files
                                dictActiveFiles.Add(_remoteFile, true);
                            }

                        }
                    }
                }

                #endregion
            }

            // fileList holds the uncached URLs found in this call only, while filesToDownload may
            // also carry entries from earlier calls that shared the list.
            List<string> fileList = new List<string>();
            foreach (var kv in remote_files)
            {
                fileList.Add(kv.Key);
            }

            // Packages this campaign's uuid with the four collections built or extended above.
            CampaignFileResource campaignFileResource = new CampaignFileResource();
            campaignFileResource.campaign_uuid = campaign_uuid;
            campaignFileResource.dictActiveFiles = dictActiveFiles;
            campaignFileResource.dictTypeOfRemoteFiles = dictTypeOfRemoteFiles;
            campaignFileResource.filesToDownload = filesToDownload;
            campaignFileResource.fileList = fileList;

            return campaignFileResource;
        }

        /// <summary>
        /// Tests only whether the URL is a key of the cache dictionary. The stored values are not
        /// consulted, and matching follows the dictionary's own key comparer.
        /// </summary>
        private static bool isExistsInCache(Dictionary<string, string> dictCachedFile, string remoteFile)
        {
            if (dictCachedFile.ContainsKey(remoteFile))
            {
                return true;
            }
            else
            {
                return false;
            }
        }
    }
}
