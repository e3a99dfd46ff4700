/*
 * Builds the WPF control for one layout block, one factory per block type: embedded HTML, web
 * page, web URL, PDF, rich and plain text, marquee, RSS ticker, animation and video. Each factory
 * reads its type's fields from the block's JSON, stores the idle settings and at most one click
 * target on the BlockDetail, puts that BlockDetail in the control's Tag, and pins the control to
 * its block by converting the block's ratios to pixels. The web controls feed the window's shared
 * dictDynamicQRTimelineOfBlock and lastInteractiveTimestamp through their events. Blocks that play
 * a downloaded file look it up in cachedDownloadFile; if it is missing while online, they open the
 * main window and return an unplaced control.
 */
using System;
using System.Device.Location;
using System.Management;
using System.Windows;
using System.Windows.Controls;
using System.Data;
using System.Windows.Media;
using System.Windows.Threading;
using System.Windows.Interop;

using System.Json;
using System.Net.Mail;
using Newtonsoft.Json;


using NorvaLix.Control;
using NorvaLix.EventHandler;
using NorvaLix.Models;
using System.Data.Common;

using System.Windows.Media.Animation;
using System.Media;

using Microsoft.Win32;
using WpfAnimatedGif;



using QRCoder;
using AudioSwitcher.AudioApi;
using AudioSwitcher.AudioApi.CoreAudio;
using System.Windows.Media.TextFormatting;
using System.Windows.Media.Effects;
using System.Net.NetworkInformation;


namespace NorvaLix {
    public partial class SignageWindow : Window {

        /// <summary>
        /// The HTML comes whole from the block's "content" field. Click targets are tried in order:
        /// a non-empty campaign link, then a direction of "1" or "-1", then a non-empty software
        /// path. Only the first that applies is stored and wired, and any other direction value,
        /// such as "0", wires nothing. The other factories that wire clicks use the same order.
        /// </summary>
        UserControl createWebEmbeddedElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            WebEmbeddedControl myElement = new WebEmbeddedControl();
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            myElement.SetTextHTML((string)myData["content"]);

            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myElement.Click += new RoutedEventHandler(RunLinkCampaign);
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myElement.Click += new RoutedEventHandler(RunLinkLayout);
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
            }
            // FrameworkContentElement.TagProperty is the same dependency property as
            // FrameworkElement's Tag, so this sets the control's Tag, which the QR handler reads
            // back.
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            // With left and top alignment, the left and top margins place the control at the
            // block's offset inside its parent; the right and bottom margins stay zero, so only
            // Width and Height set its size.
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return myElement;
        }

        /// <summary>
        /// Loads the block's "url", at the block's "zoom" when it has one. This control raises the
        /// dynamic QR and interaction events handled below, and the block's URL seeds its QR
        /// content.
        /// </summary>
        UserControl createWebBrowserElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            WebBrowserControl myElement = new WebBrowserControl();
            if (myData.ContainsKey("zoom"))
            {
                myElement.SetWebURL((string)myData["url"], (int)myData["zoom"]);
            }
            else
            {
                myElement.SetWebURL((string)myData["url"]);
            }
            myElement.DynamicQRContentEventHandler += MyUserControl_DynamicQRContentEventHandler;
            myElement.ExternalComponentInteractiveEventHandler += MyUserControl_ExternalComponentInteractiveEventHandler;

            // Insert or overwrite: the same block is built again each time its layout comes round.
            dictDynamicQRTimelineOfBlock[myBlockDetail.ID] = (string)myData["url"];
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return myElement;
        }

        /// <summary>
        /// Records the content a web page sends for its block's QR code. For type "weburl" it also
        /// encodes that content and shows it in every DynamicQRCodeControl in myGrid, whichever
        /// block raised the event.
        /// </summary>
        void MyUserControl_DynamicQRContentEventHandler(object sender, DynamicQRContentEventArgs e)
        {
            // Assumes the event is raised only by a UserControl whose Tag holds a BlockDetail; any
            // other sender leaves myUserControl null and fails on the next line.
            UserControl myUserControl = sender as UserControl;
            BlockDetail myBlockDetail = (BlockDetail)myUserControl.GetValue(FrameworkContentElement.TagProperty);
            // Recorded for every type, so the dictionary follows the page even when no QR image is
            // redrawn.
            dictDynamicQRTimelineOfBlock[myBlockDetail.ID] = e.content;
            if (e.type == "weburl")
            {
                QRCodeGenerator qrGenerate = new QRCodeGenerator();
                // Level H is the highest error correction in the QR standard, recovering about 30%
                // of damaged codewords at the cost of a denser code for the same content.
                QRCodeData qrCodeData = qrGenerate.CreateQrCode(e.content, QRCodeGenerator.ECCLevel.H);
                XamlQRCode qrCode = new XamlQRCode(qrCodeData);
                // 20 is the drawing size of each module; a DrawingImage is vector, so it scales to
                // whatever size the Image control gives it.
                DrawingImage qrCodeImage = qrCode.GetGraphic(20);
                for (int i = 0; i < myGrid.Children.Count; i++)
                {
                    // myGrid also holds the network-status Image, which the type check skips.
                    UIElement child = myGrid.Children[i];
                    if (child is DynamicQRCodeControl)
                    {
                        var c = (DynamicQRCodeControl)child;
                        c.myImageControl.Source = qrCodeImage;
                    }
                }
            }
        }



        /// <summary>
        /// Like createWebBrowserElement, but it can add the device id to the address, and it
        /// records the link settings without wiring any Click handler.
        /// </summary>
        UserControl createWebURLElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {

            // Only logs the OS bitness; nothing below depends on it.
            if(Environment.Is64BitOperatingSystem)
            {
                Console.WriteLine("64 BIT");
            }
            else
            {
                Console.WriteLine("32 BIT");
            }

            WebURLControl myElement = new WebURLControl();
            string url = (string)myData["url"];
            // A device_id_qs of "1" adds this screen's device id as a query parameter: "page?a=1"
            // becomes "page?a=1&device_id=<id>", and "page" becomes "page?device_id=<id>".
            if (myData.ContainsKey("device_id_qs") && (string)myData["device_id_qs"] == "1")
            {
                if (url.IndexOf("?") > 0)
                {
                    url = url + "&device_id=" + NorvaLixConfig.player.device_id;
                }
                else
                {
                    url = url + "?device_id=" + NorvaLixConfig.player.device_id;
                }
            }
            Console.WriteLine("WEB URL: " + url);
            if (myData.ContainsKey("zoom"))
            {
                myElement.SetWebURL(url, (int)myData["zoom"]);
            }
            else
            {
                myElement.SetWebURL(url);

            }
            myElement.DynamicQRContentEventHandler += MyUserControl_DynamicQRContentEventHandler;
            myElement.ExternalComponentInteractiveEventHandler += MyUserControl_ExternalComponentInteractiveEventHandler;
            // Seeds the block's QR content with the configured "url", not the address with
            // device_id added; together the two branches insert or overwrite.
            if (!dictDynamicQRTimelineOfBlock.ContainsKey(myBlockDetail.ID))
            {
                dictDynamicQRTimelineOfBlock.Add(myBlockDetail.ID, (string)myData["url"]);
            }else if(dictDynamicQRTimelineOfBlock.ContainsKey(myBlockDetail.ID) && dictDynamicQRTimelineOfBlock[myBlockDetail.ID]!= (string)myData["url"])
            {
                dictDynamicQRTimelineOfBlock[myBlockDetail.ID] = (string)myData["url"];
            }

            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            // These targets are only stored on the BlockDetail; this method attaches no Click
            // handler.
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
            }
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return myElement;
        }
        /// <summary>
        /// Copies the interaction time the web control reports into the window's shared
        /// lastInteractiveTimestamp, exactly as the event gives it.
        /// </summary>
        void MyUserControl_ExternalComponentInteractiveEventHandler(object sender, ExternalComponentInteractiveEventArgs e)
        {

            lastInteractiveTimestamp = e.interactiveTimestamp;
        }
        /// <summary>
        /// Shows the PDF in a WebBrowserControl pointed at the cached file.
        /// </summary>
        UserControl createPDFElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            WebBrowserControl myElement = new WebBrowserControl();
            // PDFs are shown from the local download cache. A missing PDF opens the main window
            // to download it while online; offline the control is built without a page.
            if (!this.cachedDownloadFile.ContainsKey((string)myData["src"]))
            {
                // GO HOME
                if (NorvaLixConfig.IsConnectingToInternet())
                {
                    System.Console.WriteLine("OPEN MAIN WINDOWS AT createPDFElement");
                    // The return that follows hands back a control with no page, no Tag and no
                    // size or position.
                    openMainWindow();
                    return myElement;
                }
            }
            else
            {
                // The cached name is appended directly to LOCAL_DIRECTORY, with no separator added
                // between them.
                string filename = NorvaLixConfig.LOCAL_DIRECTORY + this.cachedDownloadFile[(string)myData["src"]];
                myElement.SetWebURL(filename);
            }
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return myElement;
        }

        /// <summary>
        /// Text block whose "text" is HTML. "text", "bgcolor", "color", "font", "bgalpha",
        /// "alignment" and "animation" are read with no ContainsKey check, so the block data must
        /// carry them; only "fontObject" is optional.
        /// </summary>
        UserControl createHTMLEditorElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            TextMessageControl myElement = new TextMessageControl();
            myElement.SetTextHTML((string)myData["text"]);
            myElement.SetBackgroundColor((string)myData["bgcolor"]);
            myElement.SetFontColor((string)myData["color"]);
            if (myData.ContainsKey("fontObject"))
            {
                // An uploaded font arrives with its record in "fontObject"; a name without one
                // goes through the one-argument overload.
                myElement.SetFontFamily((string)myData["font"], myData["fontObject"] as JsonObject);
            }
            else
            {
                myElement.SetFontFamily((string)myData["font"]);
            }

            // bgalpha arrives as a string with a dot, such as "0.5", whatever the machine's culture.
            myElement.SetAlpha(double.Parse((string)myData["bgalpha"], System.Globalization.CultureInfo.InvariantCulture));
            myElement.SetAlignment((string)myData["alignment"]);
            // The animation is begun before the control gets its size and position below.
            myElement.BeginTextMessageAnimation((string)myData["animation"]);
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myElement.Click += new RoutedEventHandler(RunLinkCampaign);
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myElement.Click += new RoutedEventHandler(RunLinkLayout);
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
            }
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return myElement;
        }

        /// <summary>
        /// The plain-text version adds the font weight from "textstyle", an optional shadow when
        /// "text_shadow" is 1, and an optional "underline"; its other steps follow
        /// createHTMLEditorElement.
        /// </summary>
        UserControl createTextMessageElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            TextMessageControl myElement = new TextMessageControl();
            myElement.SetTextMessage((string)myData["text"]);
            myElement.SetFontWeight((string)myData["textstyle"]);
            myElement.SetBackgroundColor((string)myData["bgcolor"]);
            myElement.SetFontColor((string)myData["color"]);
            // text_shadow is read as a number, and "text_shadow_color" is read only when it equals
            // 1.
            if(myData.ContainsKey("text_shadow") && (int)myData["text_shadow"]==1)
            {
                myElement.setShadowColor((string)myData["text_shadow_color"]);
            }
            if (myData.ContainsKey("fontObject"))
            {
                myElement.SetFontFamily((string)myData["font"], myData["fontObject"] as JsonObject);
            }
            else
            {
                myElement.SetFontFamily((string)myData["font"]);
            }


            // Parsed with the invariant culture, as in the HTML text block, so "0.5" is one half
            // on any machine.
            myElement.SetAlpha(double.Parse((string)myData["bgalpha"], System.Globalization.CultureInfo.InvariantCulture));
            myElement.SetAlignment((string)myData["alignment"]);

            if(myData.ContainsKey("underline"))
            {
                myElement.SetUnderline((string)myData["underline"]);
            }

            myElement.BeginTextMessageAnimation((string)myData["animation"]);
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myElement.Click += new RoutedEventHandler(RunLinkCampaign);
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myElement.Click += new RoutedEventHandler(RunLinkLayout);
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
            }
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return myElement;
        }

        /// <summary>
        /// Scrolling text whose background takes a "transparent" value instead of "bgalpha". Unlike
        /// the text blocks, it starts moving only after it has been sized and placed.
        /// </summary>
        UserControl createMarqueeElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            MarqueeControl myElement = new MarqueeControl();
            myElement.SetTextMessage((string)myData["text"]);
            myElement.SetFontWeight((string)myData["textstyle"]);
            if(myData.ContainsKey("fontObject"))
            {
                myElement.SetFontFamily((string)myData["font"], myData["fontObject"] as JsonObject);
            }
            else
            {
                myElement.SetFontFamily((string)myData["font"]);
            }
            myElement.SetFontColor((string)myData["color"]);
            if (myData.ContainsKey("text_shadow") && (int)myData["text_shadow"] == 1)
            {
                myElement.setShadowColor((string)myData["text_shadow_color"]);
            }
            myElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myElement.Click += new RoutedEventHandler(RunLinkCampaign);
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myElement.Click += new RoutedEventHandler(RunLinkLayout);
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
            }
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            // ValidateSize, SetSpeed and BeginMarquee run after Width and Height are set, so they
            // see the block's final size; BeginMarquee gets the same pixel width that Width holds.
            myElement.ValidateSize();
            myElement.SetSpeed((string)myData["speed"]);
            myElement.BeginMarquee(GetWidth_PixelFromRatio(myBlockDetail.Width));

            Console.WriteLine("CREATE MARQUEE ELEMENT END");
            return myElement;
        }

        /// <summary>
        /// Same setup as createMarqueeElement, except the scrolled text comes from the feed at
        /// "url" rather than from "text", and there is no shadow option.
        /// </summary>
        UserControl createRSSFeedScrollingElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            RSSFeedScrollingControl myElement = new RSSFeedScrollingControl();
            myElement.SetURL((string)myData["url"]);
            myElement.SetFontWeight((string)myData["textstyle"]);
            if(myData.ContainsKey("fontObject"))
            {
                myElement.SetFontFamily((string)myData["font"], myData["fontObject"] as JsonObject);
            }
            else
            {
                myElement.SetFontFamily((string)myData["font"]);
            }
            myElement.SetFontColor((string)myData["color"]);
            myElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myElement.Click += new RoutedEventHandler(RunLinkCampaign);
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myElement.Click += new RoutedEventHandler(RunLinkLayout);
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
            }
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            myElement.ValidateSize();
            myElement.SetSpeed((string)myData["speed"]);
            // Started with the block's pixel width, in the same order as the marquee: size first,
            // then validation, speed and start.
            myElement.BeginMarquee(GetWidth_PixelFromRatio(myBlockDetail.Width));
            return myElement;
        }

        /// <summary>
        /// Plays a downloaded image file from the cache, with a "scaletype" and a background that
        /// "transparent" can clear; the cache check works as in createPDFElement.
        /// </summary>
        UserControl createAnimationElement(BlockDetail myBlockDetail, JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            AnimationControl myElement = new AnimationControl();

            if (!cachedDownloadFile.ContainsKey((string)myData["src"]))
            {
                if (NorvaLixConfig.IsConnectingToInternet())
                {
                    Console.WriteLine("OPEN MAIN WINDOWS AT createAnimationElement");
                    openMainWindow();
                    return myElement;
                }
            }
            else
            {
                string filename = NorvaLixConfig.LOCAL_DIRECTORY + this.cachedDownloadFile[(string)myData["src"]];
                myElement.SetImageURL(filename);
            }
            // Scale type and background are applied even offline with no cached file, which leaves
            // an empty block that is still placed.
            myElement.SetScaleType((string)myData["scaletype"]);
            myElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myElement.Click += new RoutedEventHandler(RunLinkCampaign);
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myElement.Click += new RoutedEventHandler(RunLinkLayout);
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
            }
            myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

            myElement.HorizontalAlignment = HorizontalAlignment.Left;
            myElement.VerticalAlignment = VerticalAlignment.Top;
            myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
            myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);

            return myElement;
        }

        /// <summary>
        /// Two players with the same setup: FFMPEGVideoControl when the OS is 64-bit, the player's
        /// media_player is "ffmpeg" and FFMPEG_SUPPORT is on; VideoControl otherwise.
        /// </summary>
        UserControl createVideoElement(BlockDetail myBlockDetail, JsonObject myData ,string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            // All three conditions must hold; if any one fails, for example a 32-bit OS with
            // media_player "ffmpeg", the block uses VideoControl.
            if (Environment.Is64BitOperatingSystem && NorvaLixConfig.player.media_player == "ffmpeg" && NorvaLixConfig.FFMPEG_SUPPORT)
            {
                FFMPEGVideoControl myElement = new FFMPEGVideoControl();
                // Metadata is set before the source and before the early return, so even an
                // unplaced control carries it.
                myElement.setMetadata(myData);
                if (!cachedDownloadFile.ContainsKey((string)myData["src"]))
                {
                    if (NorvaLixConfig.IsConnectingToInternet())
                    {
                        Console.WriteLine("OPEN MAIN WINDOWS AT createVideoElement");
                        openMainWindow();
                        return myElement;
                    }
                }
                else
                {

                    string filename = NorvaLixConfig.LOCAL_DIRECTORY + this.cachedDownloadFile[(string)myData["src"]];
                    myElement.SetVideoURL(filename);
                }
                myElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
                if (myData.ContainsKey("crop"))
                {
                    // "crop" and "is_mute" are optional; "is_mute" must be a JSON boolean because
                    // it is cast to bool.
                    myElement.Crop((string)myData["crop"]);
                }
                if (myData.ContainsKey("is_mute"))
                {
                    myElement.SetIsMuted((bool)myData["is_mute"]);
                }
                myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                myBlockDetail.IdleInteractiveAction = idle_interactive_action;
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myElement.Click += new RoutedEventHandler(RunLinkCampaign);
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myElement.Click += new RoutedEventHandler(RunLinkLayout);
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
                }
                myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

                myElement.HorizontalAlignment = HorizontalAlignment.Left;
                myElement.VerticalAlignment = VerticalAlignment.Top;
                myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
                myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                // Returned sized, placed and tagged; the early return above skips all of this.
                return myElement;
            }
            else
            {
                VideoControl myElement = new VideoControl();
                // Same order as the FFmpeg branch: metadata, cache lookup, background, crop, mute,
                // click target, Tag, placement.
                myElement.setMetadata(myData);
                if (!cachedDownloadFile.ContainsKey((string)myData["src"]))
                {
                    if (NorvaLixConfig.IsConnectingToInternet())
                    {
                        Console.WriteLine("OPEN MAIN WINDOWS AT createVideoElement");
                        openMainWindow();
                        return myElement;
                    }
                }
                else
                {

                    string filename = NorvaLixConfig.LOCAL_DIRECTORY + this.cachedDownloadFile[(string)myData["src"]];
                    myElement.SetVideoURL(filename);
                }
                myElement.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
                if (myData.ContainsKey("crop"))
                {
                    myElement.Crop((string)myData["crop"]);
                }
                if (myData.ContainsKey("is_mute"))
                {
                    myElement.SetIsMuted((bool)myData["is_mute"]);
                }
                myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
                myBlockDetail.IdleInteractiveAction = idle_interactive_action;
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myElement.Click += new RoutedEventHandler(RunLinkCampaign);
                }
                else if(link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myElement.Click += new RoutedEventHandler(RunLinkLayout);
                }
                else if(software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myElement.Click += new RoutedEventHandler(RunLinkAnotherSoftware);
                }
                myElement.SetValue(FrameworkContentElement.TagProperty, myBlockDetail);

                myElement.HorizontalAlignment = HorizontalAlignment.Left;
                myElement.VerticalAlignment = VerticalAlignment.Top;
                myElement.Margin = new Thickness((GetWidth_PixelFromRatio(myBlockDetail.Left)), (GetHeight_PixelFromRatio(myBlockDetail.Top)), 0, 0);
                myElement.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myElement.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                return myElement;
            }
        }

    }

}
