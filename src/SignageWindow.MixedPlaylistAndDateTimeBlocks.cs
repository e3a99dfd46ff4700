/*
 * Builds the WPF controls for two kinds of layout block on the signage window: a mixed playlist
 * that cycles images, videos and websites, and a date-time display. Each builder takes the block's
 * geometry in a BlockDetail and its settings in a JsonObject. It configures the control, attaches
 * at most one click action, stores the BlockDetail as the control's Tag and places the control by
 * converting ratio coordinates with GetWidth_PixelFromRatio and GetHeight_PixelFromRatio. The
 * playlist builder first picks one of four control classes from NorvaLixConfig, then filters the
 * JSON items for the current player and maps them to MixedMedia models before it starts playback.
 * Both builders write the idle-interaction settings onto the BlockDetail that travels with the
 * returned control.
 */
using NorvaLix.Control;
using NorvaLix.Models;
using System;
using System.Collections;
using System.Json;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json;

namespace NorvaLix
{
    public partial class SignageWindow : Window
    {
        /// <summary>
        /// Returns a playlist control that is already playing, for one block. Three NorvaLixConfig
        /// checks pick the FFMPEG or the plain family, and web_engine then picks the WebView or the
        /// non-WebView class inside that family. All four branches run the same steps in the same
        /// order: record the idle settings, build the item list, apply background, crop and mute,
        /// call StartPlay, attach a click action, then set Tag and position. For example, a 64-bit
        /// OS with media_player "ffmpeg", FFMPEG_SUPPORT true and web_engine "webview" gets
        /// FFMPEGMixedPlaylistWebViewControl, while the same settings on a 32-bit OS get
        /// MixedPlaylistWebViewControl.
        /// </summary>
        private UserControl createMixedPlaylistElement(BlockDetail myBlockDetail, JsonObject myData, String link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            // All three conditions must hold for an FFMPEG control. If any one fails, for example
            // media_player "ffmpeg" on a 32-bit OS or FFMPEG_SUPPORT false, the plain controls in
            // the outer else are used instead, and nothing is logged about the fallback.
            if (Environment.Is64BitOperatingSystem && NorvaLixConfig.player.media_player == "ffmpeg" && NorvaLixConfig.FFMPEG_SUPPORT)
            {
                // Only the exact, case-sensitive string "webview" selects the WebView variant. Any
                // other value, including null or "WebView", takes the else branch.
                if(NorvaLixConfig.player.web_engine == "webview")
                {
                    // The window's cachedDownloadFile is passed to the control's constructor. Each
                    // of the four branches passes the same field.
                    FFMPEGMixedPlaylistWebViewControl mixedPlaylistElement = new FFMPEGMixedPlaylistWebViewControl(this.cachedDownloadFile);

                    // The idle settings go onto the BlockDetail, not onto the control. They become
                    // reachable from the control only through the Tag that is set near the end of
                    // this branch.
                    myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                    myBlockDetail.IdleInteractiveAction = idle_interactive_action;

                    // The list is untyped because it holds MixedMediaImage, MixedMediaVideo and
                    // MixedMediaWebsite objects side by side. Entries keep the order of
                    // myData["items"], minus any item the player filter skips or whose type is not
                    // recognised.
                    ArrayList itemsCarousel = new ArrayList();

                    // An empty items array leaves the list empty. The empty list is still passed
                    // to SetMixedMediaItems and StartPlay is still called.
                    for (var i = 0; i < myData["items"].Count; i++)
                    {
                        var content = myData["items"][i] as JsonObject;
                        // The try covers only the player filter. Any throw here, such as invalid
                        // JSON in config, a config that is not an object, or a players value that
                        // is not an array, is logged and the item is kept. The item stays because
                        // the continue that would drop it is never reached.
                        try
                        {
                            // config holds a JSON document stored as a string value, so it has to
                            // be parsed a second time. The filter applies only when that key is
                            // present and not null; an item without it plays on every player.
                            if (content.ContainsKey("config") && content["config"] != null)
                            {
                                Console.WriteLine("CONFIG IS NOT NULL");
                                var config = JsonValue.Parse(content["config"]) as JsonObject;
                                // players takes precedence. When a config has both players and
                                // except_players, except_players is never read.
                                if (config.ContainsKey("players"))
                                {
                                    JsonArray players = config["players"] as JsonArray;
                                    // if players is not in config player - skip this data

                                    bool availableInCurrentPlayer = false;

                                    // Count() here is the System.Linq extension over the
                                    // JsonArray. The loop stops at the first entry that matches.
                                    for (var j = 0; j < players.Count(); j++)
                                    {
                                        // Each entry is cast to string and compared with this
                                        // player's uuid by exact, case-sensitive equality.
                                        if ((string)players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            availableInCurrentPlayer = true;
                                            break;
                                        }
                                    }

                                    // Example: with players ["A","B"] and uuid "C" the flag stays
                                    // false and the item is skipped, while uuid "B" keeps it. An
                                    // empty players array therefore hides the item from every
                                    // player.
                                    if (!availableInCurrentPlayer)
                                    {
                                        continue;
                                    }
                                }
                                else if (config.ContainsKey("except_players"))
                                {

                                    // except_players works the other way round: the item plays
                                    // everywhere except on the players listed here.
                                    JsonArray except_players = config["except_players"] as JsonArray;
                                    // if current player is in except_players - skip this data

                                    bool notAvailableInCurrentPlayer = true;

                                    for (var j = 0; j < except_players.Count(); j++)
                                    {
                                        if ((string)except_players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            notAvailableInCurrentPlayer = false;
                                            break;
                                        }
                                    }

                                    // Example: with except_players ["C"] and uuid "C" the flag
                                    // turns false and the item is skipped. An empty except_players
                                    // list skips nothing.
                                    if (!notAvailableInCurrentPlayer)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Only the message is logged. Processing goes on to the type check for
                            // this same item, so the item is kept.
                            Console.WriteLine("EXCEPTION: " + e.Message);
                        }

                        // The type string decides which model is built. Only "image", "video" and
                        // "website" produce an entry; any other value is dropped without a log
                        // line.
                        if ((string)content["type"] == "image")
                        {
                            MixedMediaImage image = new MixedMediaImage();
                            image.type = "image";
                            image.source = (string)content["src"];
                            image.content_uuid = (string)content["content_uuid"];
                            image.content_name = (string)content["content_name"];

                            try
                            {
                                // config is parsed again here, separately from the filter step, to
                                // read this image's display time.
                                var imageConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"slideshow_duration":"5"}
                                if (imageConfig["slideshow_duration"] != null)
                                {
                                    // slideshow_duration is read with an int cast. If the cast
                                    // rejects the stored value, the catch below supplies the
                                    // fallback.
                                    image.image_slide_time = (int)imageConfig["slideshow_duration"];
                                }
                                else
                                {
                                    // A config without a slideshow_duration value falls back to 5.
                                    image.image_slide_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure also gives 5, such as a missing or unparsable
                                // config, a config that is not an object, or a rejected cast.
                                // Every image therefore ends up with a slide time.
                                image.image_slide_time = 5;
                            }

                            itemsCarousel.Add(image);
                        }
                        else if ((string)content["type"] == "video")
                        {
                            // Videos copy only type, source and the two content fields. No
                            // duration is read from config for them here.
                            MixedMediaVideo video = new MixedMediaVideo();
                            video.type = "video";
                            video.source = (string)content["src"];
                            video.content_uuid = (string)content["content_uuid"];
                            video.content_name = (string)content["content_name"];

                            itemsCarousel.Add(video);
                        }
                        else if ((string)content["type"] == "website")
                        {
                            // Websites read their time from config like images do, but from the
                            // key "duration" instead of "slideshow_duration".
                            MixedMediaWebsite website = new MixedMediaWebsite();
                            website.type = "website";
                            website.source = (string)content["src"];
                            website.content_uuid = (string)content["content_uuid"];
                            website.content_name = (string)content["content_name"];
                            
                            try
                            {
                                var webConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"duration":"5"}
                                if (webConfig["duration"] != null)
                                {
                                    website.website_time = (int)webConfig["duration"];
                                }
                                else
                                {
                                    website.website_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                // Any failure to read "duration" gives the same fallback of 5 that
                                // images use.
                                website.website_time = 5;
                            }

                            itemsCarousel.Add(website);
                        }
                    }

                    

                    // The item list is handed over before the background, crop, mute and StartPlay
                    // calls, so the control already holds its items when playback starts.
                    mixedPlaylistElement.SetMixedMediaItems(itemsCarousel);
                    // bgcolor and transparent are passed on as raw strings. SetBackgroundColor
                    // decides how to read them.
                    mixedPlaylistElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);

                    // crop and is_mute are optional. When a key is absent, its setter is not
                    // called at all.
                    if (myData.ContainsKey("crop"))
                    {
                        mixedPlaylistElement.Crop((string)myData["crop"]);
                    }

                    if (myData.ContainsKey("is_mute"))
                    {
                        // is_mute is read with a bool cast, unlike the string settings around it.
                        mixedPlaylistElement.SetIsMuted((bool)myData["is_mute"]);
                    }

                    // Playback starts here, before the click action and the layout are set, so the
                    // control is already running when it is returned.
                    mixedPlaylistElement.StartPlay();

                    // Only one click action is attached, checked in priority order: a non-empty
                    // campaign link first, then a layout direction of exactly "1" or "-1", then a
                    // non-empty software path. Example: link_campaign "" with direction "-1" and a
                    // software path set attaches only RunLinkLayout and leaves SoftwarePath unset.
                    if (link_campaign != "" && link_campaign != null)
                    {
                        myBlockDetail.LinkCampaignID = link_campaign;
                        mixedPlaylistElement.Click += this.RunLinkCampaign;
                    }
                    else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                    {
                        // Only the field for the chosen action is written. The other link fields
                        // on the BlockDetail keep whatever values they already had.
                        myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                        mixedPlaylistElement.Click += this.RunLinkLayout;
                    }
                    else if (software_path != null && software_path != "")
                    {
                        myBlockDetail.SoftwarePath = software_path;
                        mixedPlaylistElement.Click += this.RunLinkAnotherSoftware;
                    }

                    // The BlockDetail, now holding the idle and link settings, is stored as the
                    // control's Tag. TagProperty is the FrameworkElement Tag, reached here through
                    // the control class.
                    mixedPlaylistElement.SetValue(Control.FFMPEGMixedPlaylistWebViewControl.TagProperty, myBlockDetail);
                    // Left and top alignment plus the margin below place the control at a fixed
                    // offset from its parent's top-left corner, instead of centring or stretching
                    // it.
                    mixedPlaylistElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    mixedPlaylistElement.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // The block's Left and Top ratios are converted to pixels by the same helpers
                    // that size the control.
                    mixedPlaylistElement.Margin = new Thickness(this.GetWidth_PixelFromRatio(myBlockDetail.Left), this.GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                    // Width and Height go through the same conversion as the position, so the size
                    // and offset use one scale.
                    mixedPlaylistElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                    mixedPlaylistElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

                    return mixedPlaylistElement;
                }
                else
                {
                    // This is the non-WebView FFMPEG variant. It repeats the steps above, with a
                    // different control class and a different class named for TagProperty at the
                    // end.
                    FFMPEGMixedPlaylistControl mixedPlaylistElement = new FFMPEGMixedPlaylistControl(this.cachedDownloadFile);

                    // The idle settings are stored before the items are built, in the same order
                    // as the other branches.
                    myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                    myBlockDetail.IdleInteractiveAction = idle_interactive_action;

                    ArrayList itemsCarousel = new ArrayList();

                    // The per-item steps are the same: filter by player first, then map by type.
                    for (var i = 0; i < myData["items"].Count; i++)
                    {
                        var content = myData["items"][i] as JsonObject;
                        // As in the branch above, an exception inside this try keeps the item
                        // instead of dropping it.
                        try
                        {
                            if (content.ContainsKey("config") && content["config"] != null)
                            {
                                Console.WriteLine("CONFIG IS NOT NULL");
                                var config = JsonValue.Parse(content["config"]) as JsonObject;
                                // players is checked first, so except_players matters only for
                                // items whose config has no players key.
                                if (config.ContainsKey("players"))
                                {
                                    JsonArray players = config["players"] as JsonArray;
                                    // if players is not in config player - skip this data

                                    bool availableInCurrentPlayer = false;

                                    for (var j = 0; j < players.Count(); j++)
                                    {
                                        if ((string)players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            availableInCurrentPlayer = true;
                                            break;
                                        }
                                    }

                                    // An item that does not name this player's uuid is skipped
                                    // before its type is even read.
                                    if (!availableInCurrentPlayer)
                                    {
                                        continue;
                                    }
                                }
                                else if (config.ContainsKey("except_players"))
                                {

                                    JsonArray except_players = config["except_players"] as JsonArray;
                                    // if current player is in except_players - skip this data

                                    bool notAvailableInCurrentPlayer = true;

                                    for (var j = 0; j < except_players.Count(); j++)
                                    {
                                        if ((string)except_players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            notAvailableInCurrentPlayer = false;
                                            break;
                                        }
                                    }

                                    // A listed uuid drops the item from this player only; it still
                                    // plays on every other player.
                                    if (!notAvailableInCurrentPlayer)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            Console.WriteLine("EXCEPTION: " + e.Message);
                        }

                        // Unknown types drop out here as well, with nothing logged.
                        if ((string)content["type"] == "image")
                        {
                            MixedMediaImage image = new MixedMediaImage();
                            image.type = "image";
                            image.source = (string)content["src"];
                            image.content_uuid = (string)content["content_uuid"];
                            image.content_name = (string)content["content_name"];

                            try
                            {
                                var imageConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"slideshow_duration":"5"}
                                if (imageConfig["slideshow_duration"] != null)
                                {
                                    image.image_slide_time = (int)imageConfig["slideshow_duration"];
                                }
                                else
                                {
                                    image.image_slide_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                // The same fallback of 5 applies when the image config cannot be
                                // read.
                                image.image_slide_time = 5;
                            }

                            itemsCarousel.Add(image);
                        }
                        else if ((string)content["type"] == "video")
                        {
                            MixedMediaVideo video = new MixedMediaVideo();
                            video.type = "video";
                            video.source = (string)content["src"];
                            video.content_uuid = (string)content["content_uuid"];
                            video.content_name = (string)content["content_name"];

                            itemsCarousel.Add(video);
                        }
                        else if ((string)content["type"] == "website")
                        {
                            MixedMediaWebsite website = new MixedMediaWebsite();
                            website.type = "website";
                            website.source = (string)content["src"];
                            website.content_uuid = (string)content["content_uuid"];
                            website.content_name = (string)content["content_name"];

                            try
                            {
                                var webConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"duration":"5"}
                                if (webConfig["duration"] != null)
                                {
                                    website.website_time = (int)webConfig["duration"];
                                }
                                else
                                {
                                    website.website_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                // The same fallback of 5 applies when the website config cannot be
                                // read.
                                website.website_time = 5;
                            }

                            itemsCarousel.Add(website);
                        }
                    }



                    // The items are set before playback is configured, matching the order in the
                    // other branches.
                    mixedPlaylistElement.SetMixedMediaItems(itemsCarousel);
                    mixedPlaylistElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);

                    if (myData.ContainsKey("crop"))
                    {
                        mixedPlaylistElement.Crop((string)myData["crop"]);
                    }

                    if (myData.ContainsKey("is_mute"))
                    {
                        mixedPlaylistElement.SetIsMuted((bool)myData["is_mute"]);
                    }

                    // StartPlay comes before the click wiring and the placement, as in every
                    // branch.
                    mixedPlaylistElement.StartPlay();

                    // The same three-way priority applies here: campaign, then layout direction,
                    // then external software.
                    if (link_campaign != "" && link_campaign != null)
                    {
                        myBlockDetail.LinkCampaignID = link_campaign;
                        mixedPlaylistElement.Click += this.RunLinkCampaign;
                    }
                    else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                    {
                        myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                        mixedPlaylistElement.Click += this.RunLinkLayout;
                    }
                    else if (software_path != null && software_path != "")
                    {
                        myBlockDetail.SoftwarePath = software_path;
                        mixedPlaylistElement.Click += this.RunLinkAnotherSoftware;
                    }

                    // TagProperty reached through FFMPEGMixedPlaylistControl is the inherited
                    // FrameworkElement Tag, so the BlockDetail ends up in the same Tag slot as in
                    // the other branches.
                    mixedPlaylistElement.SetValue(FFMPEGMixedPlaylistControl.TagProperty, myBlockDetail);
                    mixedPlaylistElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    mixedPlaylistElement.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // The position is computed in pixels from the BlockDetail ratios, the same way
                    // as in the WebView branch.
                    mixedPlaylistElement.Margin = new Thickness(this.GetWidth_PixelFromRatio(myBlockDetail.Left), this.GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                    mixedPlaylistElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                    mixedPlaylistElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

                    return mixedPlaylistElement;
                }
            }
            else
            {
                // This branch is reached when any of the three FFMPEG conditions fails. web_engine
                // again chooses between the WebView and the non-WebView control.
                if (NorvaLixConfig.player.web_engine == "webview")
                {
                    // The plain WebView playlist control takes the same cachedDownloadFile as the
                    // FFMPEG variants.
                    MixedPlaylistWebViewControl mixedPlaylistElement = new MixedPlaylistWebViewControl(this.cachedDownloadFile);

                    myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                    myBlockDetail.IdleInteractiveAction = idle_interactive_action;

                    ArrayList itemsCarousel = new ArrayList();

                    // Item building here matches the FFMPEG branches, so a playlist filters the
                    // same way whichever media player is configured.
                    for (var i = 0; i < myData["items"].Count; i++)
                    {
                        var content = myData["items"][i] as JsonObject;
                        try
                        {
                            // An item whose config is absent or null is not filtered and plays on
                            // every player.
                            if (content.ContainsKey("config") && content["config"] != null)
                            {
                                Console.WriteLine("CONFIG IS NOT NULL");
                                var config = JsonValue.Parse(content["config"]) as JsonObject;
                                if (config.ContainsKey("players"))
                                {
                                    JsonArray players = config["players"] as JsonArray;
                                    // if players is not in config player - skip this data

                                    bool availableInCurrentPlayer = false;

                                    for (var j = 0; j < players.Count(); j++)
                                    {
                                        if ((string)players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            availableInCurrentPlayer = true;
                                            break;
                                        }
                                    }

                                    // An item with a players list that lacks this uuid is dropped
                                    // at this point.
                                    if (!availableInCurrentPlayer)
                                    {
                                        continue;
                                    }
                                }
                                else if (config.ContainsKey("except_players"))
                                {

                                    JsonArray except_players = config["except_players"] as JsonArray;
                                    // if current player is in except_players - skip this data

                                    bool notAvailableInCurrentPlayer = true;

                                    for (var j = 0; j < except_players.Count(); j++)
                                    {
                                        if ((string)except_players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            notAvailableInCurrentPlayer = false;
                                            break;
                                        }
                                    }

                                    if (!notAvailableInCurrentPlayer)
                                    {
                                        // A listed uuid in except_players drops the item at this
                                        // point.
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // Errors are logged and the item continues on to type mapping.
                            Console.WriteLine("EXCEPTION: " + e.Message);
                        }

                        if ((string)content["type"] == "image")
                        {
                            MixedMediaImage image = new MixedMediaImage();
                            image.type = "image";
                            image.source = (string)content["src"];
                            image.content_uuid = (string)content["content_uuid"];
                            image.content_name = (string)content["content_name"];

                            try
                            {
                                var imageConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"slideshow_duration":"5"}
                                if (imageConfig["slideshow_duration"] != null)
                                {
                                    image.image_slide_time = (int)imageConfig["slideshow_duration"];
                                }
                                else
                                {
                                    image.image_slide_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                image.image_slide_time = 5;
                            }

                            // Images join the list in their original order.
                            itemsCarousel.Add(image);
                        }
                        else if ((string)content["type"] == "video")
                        {
                            MixedMediaVideo video = new MixedMediaVideo();
                            video.type = "video";
                            video.source = (string)content["src"];
                            video.content_uuid = (string)content["content_uuid"];
                            video.content_name = (string)content["content_name"];

                            itemsCarousel.Add(video);
                        }
                        else if ((string)content["type"] == "website")
                        {
                            MixedMediaWebsite website = new MixedMediaWebsite();
                            website.type = "website";
                            website.source = (string)content["src"];
                            website.content_uuid = (string)content["content_uuid"];
                            website.content_name = (string)content["content_name"];

                            try
                            {
                                var webConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"duration":"5"}
                                if (webConfig["duration"] != null)
                                {
                                    website.website_time = (int)webConfig["duration"];
                                }
                                else
                                {
                                    website.website_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                website.website_time = 5;
                            }

                            // Websites join the list in their original order as well.
                            itemsCarousel.Add(website);
                        }
                    }



                    mixedPlaylistElement.SetMixedMediaItems(itemsCarousel);
                    mixedPlaylistElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);

                    if (myData.ContainsKey("crop"))
                    {
                        mixedPlaylistElement.Crop((string)myData["crop"]);
                    }

                    if (myData.ContainsKey("is_mute"))
                    {
                        mixedPlaylistElement.SetIsMuted((bool)myData["is_mute"]);
                    }

                    // Playback starts before the click action and layout are applied.
                    mixedPlaylistElement.StartPlay();

                    if (link_campaign != "" && link_campaign != null)
                    {
                        myBlockDetail.LinkCampaignID = link_campaign;
                        mixedPlaylistElement.Click += this.RunLinkCampaign;
                    }
                    else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                    {
                        myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                        mixedPlaylistElement.Click += this.RunLinkLayout;
                    }
                    else if (software_path != null && software_path != "")
                    {
                        myBlockDetail.SoftwarePath = software_path;
                        mixedPlaylistElement.Click += this.RunLinkAnotherSoftware;
                    }

                    // The BlockDetail is stored in Tag through
                    // MixedPlaylistWebViewControl.TagProperty.
                    mixedPlaylistElement.SetValue(MixedPlaylistWebViewControl.TagProperty, myBlockDetail);
                    mixedPlaylistElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    mixedPlaylistElement.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // Margin, Width and Height all come from the BlockDetail ratios converted to
                    // pixels.
                    mixedPlaylistElement.Margin = new Thickness(this.GetWidth_PixelFromRatio(myBlockDetail.Left), this.GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                    mixedPlaylistElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                    mixedPlaylistElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

                    return mixedPlaylistElement;
                }
                else
                {
                    // This is the plain, non-WebView playlist control, chosen when FFMPEG is not
                    // used and web_engine is anything other than "webview".
                    MixedPlaylistControl mixedPlaylistElement = new MixedPlaylistControl(this.cachedDownloadFile);

                    myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                    myBlockDetail.IdleInteractiveAction = idle_interactive_action;

                    ArrayList itemsCarousel = new ArrayList();

                    // The filtering and mapping match the other three branches: player filter
                    // first, then one model per recognised type.
                    for (var i = 0; i < myData["items"].Count; i++)
                    {
                        var content = myData["items"][i] as JsonObject;
                        try
                        {
                            // Only items that carry a non-null config are checked against players
                            // or except_players.
                            if (content.ContainsKey("config") && content["config"] != null)
                            {
                                Console.WriteLine("CONFIG IS NOT NULL");
                                var config = JsonValue.Parse(content["config"]) as JsonObject;
                                if (config.ContainsKey("players"))
                                {
                                    JsonArray players = config["players"] as JsonArray;
                                    // if players is not in config player - skip this data

                                    bool availableInCurrentPlayer = false;

                                    for (var j = 0; j < players.Count(); j++)
                                    {
                                        if ((string)players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            availableInCurrentPlayer = true;
                                            break;
                                        }
                                    }

                                    if (!availableInCurrentPlayer)
                                    {
                                        // Skipped items never reach the type mapping, so they
                                        // leave no gap in the list.
                                        continue;
                                    }
                                }
                                else if (config.ContainsKey("except_players"))
                                {

                                    JsonArray except_players = config["except_players"] as JsonArray;
                                    // if current player is in except_players - skip this data

                                    bool notAvailableInCurrentPlayer = true;

                                    for (var j = 0; j < except_players.Count(); j++)
                                    {
                                        if ((string)except_players[j] == NorvaLixConfig.player.uuid)
                                        {
                                            notAvailableInCurrentPlayer = false;
                                            break;
                                        }
                                    }

                                    if (!notAvailableInCurrentPlayer)
                                    {
                                        continue;
                                    }
                                }
                            }
                        }
                        catch (Exception e)
                        {
                            // A failure in filtering is logged and the item is kept.
                            Console.WriteLine("EXCEPTION: " + e.Message);
                        }

                        if ((string)content["type"] == "image")
                        {
                            MixedMediaImage image = new MixedMediaImage();
                            image.type = "image";
                            image.source = (string)content["src"];
                            image.content_uuid = (string)content["content_uuid"];
                            image.content_name = (string)content["content_name"];

                            try
                            {
                                var imageConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"slideshow_duration":"5"}
                                if (imageConfig["slideshow_duration"] != null)
                                {
                                    image.image_slide_time = (int)imageConfig["slideshow_duration"];
                                }
                                else
                                {
                                    image.image_slide_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                // Images fall back to 5 whenever their config cannot be read.
                                image.image_slide_time = 5;
                            }

                            itemsCarousel.Add(image);
                        }
                        else if ((string)content["type"] == "video")
                        {
                            MixedMediaVideo video = new MixedMediaVideo();
                            video.type = "video";
                            video.source = (string)content["src"];
                            video.content_uuid = (string)content["content_uuid"];
                            video.content_name = (string)content["content_name"];

                            itemsCarousel.Add(video);
                        }
                        else if ((string)content["type"] == "website")
                        {
                            MixedMediaWebsite website = new MixedMediaWebsite();
                            website.type = "website";
                            website.source = (string)content["src"];
                            website.content_uuid = (string)content["content_uuid"];
                            website.content_name = (string)content["content_name"];

                            try
                            {
                                var webConfig = JsonValue.Parse(content["config"]) as JsonObject;//{"duration":"5"}
                                if (webConfig["duration"] != null)
                                {
                                    website.website_time = (int)webConfig["duration"];
                                }
                                else
                                {
                                    website.website_time = 5;
                                }
                            }
                            catch (Exception)
                            {
                                // Websites fall back to 5 whenever their config cannot be read.
                                website.website_time = 5;
                            }

                            itemsCarousel.Add(website);
                        }
                    }



                    mixedPlaylistElement.SetMixedMediaItems(itemsCarousel);
                    mixedPlaylistElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);

                    if (myData.ContainsKey("crop"))
                    {
                        mixedPlaylistElement.Crop((string)myData["crop"]);
                    }

                    if (myData.ContainsKey("is_mute"))
                    {
                        mixedPlaylistElement.SetIsMuted((bool)myData["is_mute"]);
                    }

                    // The control is playing before it is wired up and placed.
                    mixedPlaylistElement.StartPlay();

                    // At most one of the three click handlers is attached, in the same priority
                    // order as above.
                    if (link_campaign != "" && link_campaign != null)
                    {
                        myBlockDetail.LinkCampaignID = link_campaign;
                        mixedPlaylistElement.Click += this.RunLinkCampaign;
                    }
                    else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                    {
                        myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                        mixedPlaylistElement.Click += this.RunLinkLayout;
                    }
                    else if (software_path != null && software_path != "")
                    {
                        myBlockDetail.SoftwarePath = software_path;
                        mixedPlaylistElement.Click += this.RunLinkAnotherSoftware;
                    }

                    // The BlockDetail becomes the control's Tag here too.
                    mixedPlaylistElement.SetValue(MixedPlaylistControl.TagProperty, myBlockDetail);
                    mixedPlaylistElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
                    mixedPlaylistElement.VerticalAlignment = System.Windows.VerticalAlignment.Top;
                    // The offset is taken from the Left and Top ratios converted to pixels.
                    mixedPlaylistElement.Margin = new Thickness(this.GetWidth_PixelFromRatio(myBlockDetail.Left), this.GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                    mixedPlaylistElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                    mixedPlaylistElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

                    return mixedPlaylistElement;
                }
            }
        }

        /// <summary>
        /// Builds a date-time display block. It applies the format, background and font colour,
        /// starts the clock with BeginDateTime, then sets the idle settings, font, click action,
        /// Tag and position the same way as the playlist builder. Unlike the playlist builder, it
        /// uses a single control class whatever the player configuration.
        /// </summary>
        private UserControl createDateTimeElement(BlockDetail myBlockDetail, JsonObject myData, String link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            DateTimeControl dateTimeElement = new DateTimeControl();

            // format, bgcolor, transparent and color are read without a ContainsKey check, unlike
            // fontObject further down.
            dateTimeElement.SetFormat((string)myData["format"]);
            dateTimeElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            dateTimeElement.SetFontColor((string)myData["color"]);
            // The clock starts before the font is set and before the control is placed, so it is
            // already running when returned.
            dateTimeElement.BeginDateTime();
            // The idle settings go onto the BlockDetail, which becomes the Tag below.
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            // fontObject is optional. When it is present it is passed along with the font name,
            // and the as cast gives null if the value is not a JSON object.
            if (myData.ContainsKey("fontObject")) {
                dateTimeElement.SetFontFamily((string)myData["font"], myData["fontObject"] as JsonObject);
            }
            else
            {
                // Without fontObject, only the font name is passed.
                dateTimeElement.SetFontFamily((string)myData["font"]);
            }

            // The click priority matches the playlist builder: campaign link, then layout
            // direction "1" or "-1", then software path. Only one handler is attached.
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                dateTimeElement.Click += this.RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                dateTimeElement.Click += this.RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                dateTimeElement.Click += this.RunLinkAnotherSoftware;
            }

            // The BlockDetail, holding the idle and link settings, is stored as the control's Tag.
            dateTimeElement.SetValue(DateTimeControl.TagProperty, myBlockDetail);
            dateTimeElement.HorizontalAlignment = System.Windows.HorizontalAlignment.Left;
            dateTimeElement.VerticalAlignment = System.Windows.VerticalAlignment.Top;
            // The control is placed with left and top alignment plus a pixel margin converted from
            // the BlockDetail's Left and Top ratios.
            dateTimeElement.Margin = new Thickness(this.GetWidth_PixelFromRatio(myBlockDetail.Left), this.GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            // Width and Height use the same ratio-to-pixel helpers as the position.
            dateTimeElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            dateTimeElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return dateTimeElement;
        }
    }
}
