/*
 * Builds the on-screen element for a video program block in a signage layout.
 * createVideoProgramElement picks one of two playlist controls. FFMPEGVideoPlaylistControl is used
 * only on a 64-bit system where the configured media player is "ffmpeg" and FFMPEG_SUPPORT is set;
 * otherwise VideoPlaylistControl is used. Both branches then feed the control from the block's
 * JSON data, start playback, attach at most one click handler, store the block detail in Tag, and
 * position the control at the block's coordinates.
 */
using System;
using System.Collections.Generic;
using System.Management;
using System.Net.NetworkInformation;
using System.Device.Location;
using NorvaLix.Control;
using NorvaLix.Models;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using System.Json;
using Newtonsoft.Json;
using System.Windows.Interop;
using SimpleRSS;
using AudioSwitcher.AudioApi.CoreAudio;
using AudioSwitcher.AudioApi;
using System.Runtime.CompilerServices;
using Microsoft.Win32;
using System.Drawing.Drawing2D;
using System.Windows.Resources;
using System.Media;

namespace NorvaLix
{
    /// <summary>
    /// The signage window's video program block.
    /// </summary>
    public partial class SignageWindow : Window
    {
        /// <summary>
        /// Returns one configured playlist control for a block. myData must contain the
        /// "videoprogram", "bgcolor" and "transparent" keys, because they are indexed without a
        /// check; "crop" and "is_mute" are optional. The idle and link arguments are only copied
        /// onto myBlockDetail, which then stays with the control through its Tag.
        /// </summary>
        private UserControl createVideoProgramElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Console.WriteLine("MEDIA PLAYER: " + NorvaLixConfig.player.media_player);
            // All three conditions must hold. For example, a 32-bit system with "ffmpeg"
            // configured still falls through to the else branch and its VideoPlaylistControl.
            if (Environment.Is64BitOperatingSystem && NorvaLixConfig.player.media_player == "ffmpeg" && NorvaLixConfig.FFMPEG_SUPPORT)
            {
                Console.WriteLine("FFMPEG WORKING");
                FFMPEGVideoPlaylistControl myPlaylist = new FFMPEGVideoPlaylistControl(cachedDownloadFile);
                myPlaylist.setMetadata(myData);
                // The idle settings are written onto myBlockDetail before it is attached as the
                // Tag further down.
                myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                myBlockDetail.IdleInteractiveAction = idle_interactive_action;
                myPlaylist.SetDataVideo(myData["videoprogram"]);
                myPlaylist.SetBackgroundColor(myData["bgcolor"], myData["transparent"]);
                // Only the optional keys are guarded with ContainsKey; the required keys above are
                // read through the indexer directly.
                if (myData.ContainsKey("crop"))
                {
                    myPlaylist.Crop(myData["crop"]);
                }
                if (myData.ContainsKey("is_mute"))
                {
                    myPlaylist.SetIsMuted(myData["is_mute"]);
                }
                // Playback starts only after the data, background, crop and mute settings are in
                // place. The click wiring and layout values are applied afterwards.
                myPlaylist.RunVideoProgram();
                // Link targets are tried in order: campaign, layout direction, then external
                // software. Only the first one present gets a Click handler, so a block with both
                // a campaign and a software path only runs the campaign link. Layout direction
                // counts only when it is exactly "1" or "-1"; a value such as "0" attaches
                // nothing.
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myPlaylist.Click += RunLinkCampaign;
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myPlaylist.Click += RunLinkLayout;
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myPlaylist.Click += RunLinkAnotherSoftware;
                }

                // Tag carries the block detail, including whichever link field was set above,
                // along with the control.
                myPlaylist.SetValue(FrameworkElement.TagProperty, myBlockDetail);

                // With Left/Top alignment, the margin's left and top values act as offsets from
                // the parent's top-left corner. Horizontal values go through the width helper and
                // vertical values through the height helper.
                myPlaylist.HorizontalAlignment = HorizontalAlignment.Left;
                myPlaylist.VerticalAlignment = VerticalAlignment.Top;
                myPlaylist.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                myPlaylist.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myPlaylist.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                return myPlaylist;
            }
            else
            {
                // This branch repeats the one above step for step, so any change to one branch
                // needs the same change in the other.
                Console.WriteLine("FFMPEG NOT WORKING");
                VideoPlaylistControl myPlaylist = new VideoPlaylistControl(cachedDownloadFile);
                myPlaylist.setMetadata(myData);
                myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                myBlockDetail.IdleInteractiveAction = idle_interactive_action;
                myPlaylist.SetDataVideo(myData["videoprogram"]);
                myPlaylist.SetBackgroundColor(myData["bgcolor"], myData["transparent"]);
                if (myData.ContainsKey("crop"))
                {
                    myPlaylist.Crop(myData["crop"]);
                }
                if (myData.ContainsKey("is_mute"))
                {
                    myPlaylist.SetIsMuted(myData["is_mute"]);
                }
                myPlaylist.RunVideoProgram();
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myPlaylist.Click += RunLinkCampaign;
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myPlaylist.Click += RunLinkLayout;
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myPlaylist.Click += RunLinkAnotherSoftware;
                }

                myPlaylist.SetValue(FrameworkElement.TagProperty, myBlockDetail);

                myPlaylist.HorizontalAlignment = HorizontalAlignment.Left;
                myPlaylist.VerticalAlignment = VerticalAlignment.Top;
                myPlaylist.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                myPlaylist.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myPlaylist.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                return myPlaylist;
            }
        }
    }
}
