/*
 * Builds the WPF controls for several kinds of signage block from a block's BlockDetail and its
 * JSON settings. Each create method first picks a concrete control: by the "layout" key for
 * meeting rooms, by the block's shape and pixel size for weather, and by the "animation" name for
 * slideshows. It then applies colours, fonts and content from the JSON. Most methods end the same
 * way: they store the idle-interaction settings on the BlockDetail, attach at most one Click
 * handler, put the BlockDetail in the control's Tag, and place the control top-left with a margin
 * and size taken from the block's Left, Top, Width and Height. The methods keep no state of their
 * own; they write into the BlockDetail they are given and return the control to the caller.
 */
using System.Windows;
using System.Windows.Controls;

namespace NorvaLix
{
    /// <summary>
    /// The signage window's meeting room, building directory, weather, slideshow, clock,
    /// live-stream and YouTube blocks.
    /// </summary>
    public partial class SignageWindow : Window
    {
        /// <summary>
        /// Creates the meeting-room control for one of three layouts: multi-column, single agenda
        /// or single column. Any other "layout" value returns a bare UserControl that has no Tag,
        /// position or size. The idle settings are still written to the BlockDetail in that case,
        /// because that happens before the branch.
        /// </summary>
        private UserControl createMeetingRoomElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            // Colour defaults are six-hex-digit strings with no leading mark. Each one is replaced
            // only when the JSON carries the matching key, so a partial colour set mixes custom
            // and default colours.
            string title_color = "000000";
            string subtitle_color = "000000";
            string datetime_color = "000000";
            string name_color = "000000";
            string name_bg_color = "ffffff";
            string divider_color = "333333";
            // This starting value is never used. The "layout" check below always overwrites it,
            // either with the JSON value or with multi-column when the key is absent.
            var myLayout = Models.MeetingRoom.LAYOUT_SINGLE_COLUMN;
            // Both flags are read as ints and go to setRooms unchanged. When the JSON omits them,
            // current_date stays 0 and one_agenda_per_room stays 1.
            int current_date = 0;
            int one_agenda_per_room = 1;

            if (myData.ContainsKey("title_color"))
            {
                title_color = (string)myData["title_color"];
            }
            if (myData.ContainsKey("subtitle_color"))
            {
                subtitle_color = (string)myData["subtitle_color"];
            }
            if (myData.ContainsKey("datetime_color"))
            {
                datetime_color = (string)myData["datetime_color"];
            }
            if (myData.ContainsKey("name_color"))
            {
                name_color = (string)myData["name_color"];
            }
            if (myData.ContainsKey("name_bg_color"))
            {
                name_bg_color = (string)myData["name_bg_color"];
            }
            if (myData.ContainsKey("divider_color"))
            {
                divider_color = (string)myData["divider_color"];
            }
            if (myData.ContainsKey("current_date"))
            {
                current_date = (int)myData["current_date"];
            }
            if (myData.ContainsKey("one_agenda_per_room"))
            {
                one_agenda_per_room = (int)myData["one_agenda_per_room"];
            }
            // A missing "layout" key selects multi-column, not the single-column value the
            // variable started with. For example, data with no "layout" key takes the first branch
            // below.
            if (myData.ContainsKey("layout"))
            {
                myLayout = (string)myData["layout"];
            }
            else
            {
                myLayout = Models.MeetingRoom.LAYOUT_MULTI_COLUMN;
            }

            // The idle values are stored on the BlockDetail before the layout branch, so every
            // outcome carries them, including the unmatched layout.
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;

            // Each of the three branches runs the same sequence on its own control type:
            // background, font size, colours, layout, font family, rooms, link handler, Tag,
            // placement. A change to one branch usually needs the same change in the other two.
            if (myLayout == Models.MeetingRoom.LAYOUT_MULTI_COLUMN)
            {
                Control.MeetingRoom.MeetingRoomMultipleColumnControl myMeetingRoomMultipleColumnControl = new Control.MeetingRoom.MeetingRoomMultipleColumnControl();
                // "bgcolor", "transparent", "fontsize", "font" and "rooms" are read with no
                // ContainsKey check, unlike the colour keys above. The JSON must supply them for
                // this block to build.
                myMeetingRoomMultipleColumnControl.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
                myMeetingRoomMultipleColumnControl.setFontSize((int)myData["fontsize"]);
                myMeetingRoomMultipleColumnControl.SetColor(title_color, subtitle_color, datetime_color, name_color, name_bg_color, divider_color);
                myMeetingRoomMultipleColumnControl.layout = myLayout;
                // If "fontObject" is present, the two-argument overload gets it through an "as"
                // cast. A value that is not a JSON object therefore arrives as null instead of
                // failing the cast.
                if (myData.ContainsKey("fontObject"))
                {
                    myMeetingRoomMultipleColumnControl.SetFontFamily((string)myData["font"], myData["fontObject"] as System.Json.JsonObject);
                }
                else
                {
                    myMeetingRoomMultipleColumnControl.SetFontFamily((string)myData["font"]);
                }
                // "rooms" is cast directly to JsonArray, so any other JSON type fails here. The
                // two flags read above control how setRooms shows the agenda.
                myMeetingRoomMultipleColumnControl.setRooms((System.Json.JsonArray)myData["rooms"], current_date, one_agenda_per_room);
                // Link targets are checked in a fixed priority, and only the first match attaches
                // a handler: a non-empty campaign ID, then a layout direction of exactly "1" or
                // "-1", then a non-empty software path. For example, a campaign "12" with
                // direction "1" attaches only RunLinkCampaign, and the BlockDetail gets only
                // LinkCampaignID.
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myMeetingRoomMultipleColumnControl.Click += RunLinkCampaign;
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    // Any direction other than "1" or "-1" (such as "0", "" or null) falls through
                    // to the software-path check.
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myMeetingRoomMultipleColumnControl.Click += RunLinkLayout;
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myMeetingRoomMultipleColumnControl.Click += RunLinkAnotherSoftware;
                }
                // The Tag holds the same BlockDetail object the link and idle fields were written
                // to, so it carries them.
                myMeetingRoomMultipleColumnControl.SetValue(TagProperty, myBlockDetail);
                myMeetingRoomMultipleColumnControl.HorizontalAlignment = HorizontalAlignment.Left;
                myMeetingRoomMultipleColumnControl.VerticalAlignment = VerticalAlignment.Top;
                // The block's Left and Width go through GetWidth_PixelFromRatio, and Top and
                // Height through GetHeight_PixelFromRatio. With left and top alignment, the
                // margin's left and top fix the control's corner inside its parent.
                myMeetingRoomMultipleColumnControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                myMeetingRoomMultipleColumnControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myMeetingRoomMultipleColumnControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                return myMeetingRoomMultipleColumnControl;
            }
            else if (myLayout == Models.MeetingRoom.LAYOUT_SINGLE_AGENDA)
            {
                // This single-agenda branch matches the multi-column branch step for step; only
                // the control type differs.
                Control.MeetingRoom.MeetingRoomSingleAgendaControl myMeetingRoomSingleAgendaControl = new Control.MeetingRoom.MeetingRoomSingleAgendaControl();
                myMeetingRoomSingleAgendaControl.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
                myMeetingRoomSingleAgendaControl.setFontSize((int)myData["fontsize"]);
                myMeetingRoomSingleAgendaControl.SetColor(title_color, subtitle_color, datetime_color, name_color, name_bg_color, divider_color);
                myMeetingRoomSingleAgendaControl.layout = myLayout;
                if (myData.ContainsKey("fontObject"))
                {
                    myMeetingRoomSingleAgendaControl.SetFontFamily((string)myData["font"], myData["fontObject"] as System.Json.JsonObject);
                }
                else
                {
                    myMeetingRoomSingleAgendaControl.SetFontFamily((string)myData["font"]);
                }
                myMeetingRoomSingleAgendaControl.setRooms((System.Json.JsonArray)myData["rooms"], current_date, one_agenda_per_room);
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myMeetingRoomSingleAgendaControl.Click += RunLinkCampaign;
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myMeetingRoomSingleAgendaControl.Click += RunLinkLayout;
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myMeetingRoomSingleAgendaControl.Click += RunLinkAnotherSoftware;
                }
                myMeetingRoomSingleAgendaControl.SetValue(TagProperty, myBlockDetail);
                myMeetingRoomSingleAgendaControl.HorizontalAlignment = HorizontalAlignment.Left;
                myMeetingRoomSingleAgendaControl.VerticalAlignment = VerticalAlignment.Top;
                myMeetingRoomSingleAgendaControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                myMeetingRoomSingleAgendaControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myMeetingRoomSingleAgendaControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                return myMeetingRoomSingleAgendaControl;
            }
            else if (myLayout == Models.MeetingRoom.LAYOUT_SINGLE_COLUMN)
            {
                // This single-column branch matches the other two branches step for step; only the
                // control type differs.
                Control.MeetingRoom.MeetingRoomSingleColumnControl myMeetingRoomSingleColumnControl = new Control.MeetingRoom.MeetingRoomSingleColumnControl();
                myMeetingRoomSingleColumnControl.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
                myMeetingRoomSingleColumnControl.setFontSize((int)myData["fontsize"]);
                myMeetingRoomSingleColumnControl.SetColor(title_color, subtitle_color, datetime_color, name_color, name_bg_color, divider_color);
                myMeetingRoomSingleColumnControl.layout = myLayout;
                if (myData.ContainsKey("fontObject"))
                {
                    myMeetingRoomSingleColumnControl.SetFontFamily((string)myData["font"], myData["fontObject"] as System.Json.JsonObject);
                }
                else
                {
                    myMeetingRoomSingleColumnControl.SetFontFamily((string)myData["font"]);
                }
                myMeetingRoomSingleColumnControl.setRooms((System.Json.JsonArray)myData["rooms"], current_date, one_agenda_per_room);
                if (link_campaign != "" && link_campaign != null)
                {
                    myBlockDetail.LinkCampaignID = link_campaign;
                    myMeetingRoomSingleColumnControl.Click += RunLinkCampaign;
                }
                else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
                {
                    myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                    myMeetingRoomSingleColumnControl.Click += RunLinkLayout;
                }
                else if (software_path != null && software_path != "")
                {
                    myBlockDetail.SoftwarePath = software_path;
                    myMeetingRoomSingleColumnControl.Click += RunLinkAnotherSoftware;
                }
                myMeetingRoomSingleColumnControl.SetValue(TagProperty, myBlockDetail);
                myMeetingRoomSingleColumnControl.HorizontalAlignment = HorizontalAlignment.Left;
                myMeetingRoomSingleColumnControl.VerticalAlignment = VerticalAlignment.Top;
                myMeetingRoomSingleColumnControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
                myMeetingRoomSingleColumnControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
                myMeetingRoomSingleColumnControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
                return myMeetingRoomSingleColumnControl;
            }
            else
                return new UserControl();
        }

        /// <summary>
        /// Creates the building-directory control. The background, font size, colours, font family
        /// and the "directories" list all come from the JSON, followed by the shared link, Tag and
        /// placement steps.
        /// </summary>
        private UserControl createBuildingDirectoryElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.BuildingDirectoyControl myBuildingDirectoryControl = new Control.BuildingDirectoyControl();
            // The background is applied first, straight from "bgcolor" and "transparent", before
            // the optional colour keys are read. Both keys must be present.
            myBuildingDirectoryControl.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            // As in the meeting-room block, each colour falls back to black, or to dark grey for
            // the divider, unless its key is present.
            string title_color = "000000";
            string subtitle_color = "000000";
            string floor_color = "000000";
            string divider_color = "333333";
            if (myData.ContainsKey("title_color"))
            {
                title_color = (string)myData["title_color"];
            }
            if (myData.ContainsKey("subtitle_color"))
            {
                subtitle_color = (string)myData["subtitle_color"];
            }
            if (myData.ContainsKey("floor_color"))
            {
                floor_color = (string)myData["floor_color"];
            }
            if (myData.ContainsKey("divider_color"))
            {
                divider_color = (string)myData["divider_color"];
            }
            // "fontsize" has no fallback; it must be present and numeric for the int cast.
            myBuildingDirectoryControl.setFontSize((int)myData["fontsize"]);
            myBuildingDirectoryControl.SetColor(title_color, subtitle_color, floor_color, divider_color);
            if (myData.ContainsKey("fontObject"))
            {
                myBuildingDirectoryControl.SetFontFamily((string)myData["font"], myData["fontObject"] as System.Json.JsonObject);
            }
            else
            {
                myBuildingDirectoryControl.SetFontFamily((string)myData["font"]);
            }
            // "directories" is cast directly to JsonArray, so a missing key or another JSON type
            // stops the block from being built.
            myBuildingDirectoryControl.setDirectories((System.Json.JsonArray)myData["directories"]);
            // Here the idle settings are stored after the control's content is set, unlike the
            // meeting-room block, but the order makes no difference to the BlockDetail.
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            // Same priority as the other blocks: campaign first, then a "1" or "-1" layout
            // direction, then a software path. At most one Click handler is attached.
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myBuildingDirectoryControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myBuildingDirectoryControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myBuildingDirectoryControl.Click += RunLinkAnotherSoftware;
            }
            myBuildingDirectoryControl.SetValue(TagProperty, myBlockDetail);
            myBuildingDirectoryControl.HorizontalAlignment = HorizontalAlignment.Left;
            myBuildingDirectoryControl.VerticalAlignment = VerticalAlignment.Top;
            myBuildingDirectoryControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myBuildingDirectoryControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myBuildingDirectoryControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return myBuildingDirectoryControl;
        }

        /// <summary>
        /// Creates the weather-forecast control, choosing one of four variants from the block's
        /// shape and pixel size, then applies background, font colours and font, followed by the
        /// shared link, Tag and placement steps.
        /// </summary>
        private UserControl createWeatherForecastElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.WeatherForecast.WeatherForecastControl myWeatherForecastControl = null;
            // Wide is chosen only when Width exceeds Height and Width divided by Height is at
            // least 3.3333. For example, Width 10 and Height 2 give 5, so the wide control is
            // used. A square block never qualifies because the first test fails.
            if (myBlockDetail.Width > myBlockDetail.Height && myBlockDetail.Width / myBlockDetail.Height >= 3.3333)
            {
                myWeatherForecastControl = new Control.WeatherForecast.WeatherForecastWideControl();
            }
            else if (myBlockDetail.Height > myBlockDetail.Width && myBlockDetail.Height / myBlockDetail.Width >= 1.4)
            {
                // Tall is chosen when Height exceeds Width by a factor of at least 1.4. For
                // example, Height 4 and Width 2 give 2. The two shape tests compare the raw
                // BlockDetail values, not pixels.
                myWeatherForecastControl = new Control.WeatherForecast.WeatherForecastTallControl();
            }
            else if (GetWidth_PixelFromRatio(myBlockDetail.Width) <= 500 && GetHeight_PixelFromRatio(myBlockDetail.Height) <= 500)
            {
                // If neither shape test matched, the pixel sizes decide. A block at most 500 by
                // 500 pixels, for example 400 by 450, gets the current-conditions control.
                myWeatherForecastControl = new Control.WeatherForecast.WeatherForecastCurrentControl();
            }
            else
            {
                // This variant is used for blocks that are not strongly wide or tall and are
                // larger than 500 pixels in at least one direction.
                myWeatherForecastControl = new Control.WeatherForecast.WeatherForecastSquareControl();
            }
            // The shared base type lets all four variants be configured the same way from this
            // point on.
            myWeatherForecastControl.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            // "color", "temp_max_color" and "temp_min_color" are all read without a check, so the
            // JSON must carry each of them.
            myWeatherForecastControl.SetFontColor((string)myData["color"],(string)myData["temp_max_color"], (string)myData["temp_min_color"]);
            if (myData.ContainsKey("fontObject"))
            {
                myWeatherForecastControl.SetFontFamily((string)myData["font"], myData["fontObject"] as System.Json.JsonObject);
            }
            else
            {
                myWeatherForecastControl.SetFontFamily((string)myData["font"]);
            }
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myWeatherForecastControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myWeatherForecastControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myWeatherForecastControl.Click += RunLinkAnotherSoftware;
            }
            myWeatherForecastControl.SetValue(TagProperty, myBlockDetail);
            myWeatherForecastControl.HorizontalAlignment = HorizontalAlignment.Left;
            myWeatherForecastControl.VerticalAlignment = VerticalAlignment.Top;
            myWeatherForecastControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myWeatherForecastControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myWeatherForecastControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return myWeatherForecastControl;
        }

        /// <summary>
        /// Creates a slideshow control chosen by the "animation" name, loads its images and
        /// settings from the JSON, starts it, and then applies the shared link, Tag and placement
        /// steps.
        /// </summary>
        private UserControl createSlideshowElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.Slideshow.SlideshowBaseControl mySlideshowControl = null;
            // Names are matched case-sensitively and exactly. "Fade", for example, does not match
            // "fade" and falls through to the default control.
            if ((string)myData["animation"] == "default")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowDefaultControl();
            }
            else if ((string)myData["animation"] == "accordion")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowAccordionControl();
            }
            else if ((string)myData["animation"] == "background2foreground")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowBGToFGControl();
            }
            else if ((string)myData["animation"] == "cubein")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowCubeInControl();
            }
            else if ((string)myData["animation"] == "depthpage")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowDepthPageControl();
            }
            else if ((string)myData["animation"] == "fade")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowFadeControl();
            }
            else if ((string)myData["animation"] == "fliphorizontal")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowFlipHorizontalControl();
            }
            else if ((string)myData["animation"] == "rotatedown")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowRotateDownControl();
            }
            else if ((string)myData["animation"] == "rotateup")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowRotateUpControl();
            }
            else if ((string)myData["animation"] == "stack")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowStackControl();
            }
            else if ((string)myData["animation"] == "tablet")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowTabletControl();
            }
            else if ((string)myData["animation"] == "zoomin")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowZoomInControl();
            }
            else if ((string)myData["animation"] == "zoomout")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowZoomOutControl();
            }
            else if ((string)myData["animation"] == "zoomoutslide")
            {
                mySlideshowControl = new Control.Slideshow.SlideshowZoomOutSlideControl();
            }
            else
            {
                // An unknown or unlisted animation name gets the same control as "default".
                mySlideshowControl = new Control.Slideshow.SlideshowDefaultControl();
            }
            // The "slideshow" value is passed as the raw JSON value, with no cast. "scaletype",
            // "bgcolor", "transparent", "direction" and "duration" are all required.
            mySlideshowControl.SetDataImage(myData["slideshow"]);
            mySlideshowControl.SetScaleType((string)myData["scaletype"]);
            mySlideshowControl.SetBackgroundColor((string)myData["bgcolor"], (string)myData["transparent"]);
            mySlideshowControl.SetDataDirection((string)myData["direction"]);
            mySlideshowControl.SetDataDuration((int)myData["duration"]);
            // The show starts only after the images, scale type, background, direction and
            // duration are set. It also starts before the control is placed or sized.
            mySlideshowControl.BeginSlideShow();
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                mySlideshowControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                mySlideshowControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                mySlideshowControl.Click += RunLinkAnotherSoftware;
            }
            mySlideshowControl.SetValue(TagProperty, myBlockDetail);
            mySlideshowControl.HorizontalAlignment = HorizontalAlignment.Left;
            mySlideshowControl.VerticalAlignment = VerticalAlignment.Top;
            mySlideshowControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            mySlideshowControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            mySlideshowControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return mySlideshowControl;
        }

        /// <summary>
        /// Builds the placeholder control for an unrecognised block. It ignores the JSON, the link
        /// arguments and the idle arguments, so it attaches no Click handler and writes no idle
        /// settings to the BlockDetail.
        /// </summary>
        private UserControl createNotFoundElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.NotFoundControl myNotFoundControl = new Control.NotFoundControl();
            // The BlockDetail still goes in the Tag, and the placeholder takes the block's
            // position and size like any other block.
            myNotFoundControl.SetValue(TagProperty, myBlockDetail);
            myNotFoundControl.HorizontalAlignment = HorizontalAlignment.Left;
            myNotFoundControl.VerticalAlignment = VerticalAlignment.Top;
            myNotFoundControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myNotFoundControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myNotFoundControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return myNotFoundControl;
        }

        /// <summary>
        /// Creates the analog clock. Only the background colour comes from the JSON, and the link
        /// handler is attached before any styling.
        /// </summary>
        private UserControl createAnalogClockElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.AnalogClockControl myAnalogClockControl = new Control.AnalogClockControl();
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myAnalogClockControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1"|| link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myAnalogClockControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myAnalogClockControl.Click += RunLinkAnotherSoftware;
            }
            // This SetBackgroundColor call takes only "bgcolor". The clock reads no "transparent"
            // key, unlike the other blocks.
            myAnalogClockControl.SetBackgroundColor((string)myData["bgcolor"]);
            myAnalogClockControl.SetValue(TagProperty, myBlockDetail);
            // As every block, the margin fixes the clock's top-left corner.
            myAnalogClockControl.HorizontalAlignment = HorizontalAlignment.Left;
            myAnalogClockControl.VerticalAlignment = VerticalAlignment.Top;
            myAnalogClockControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myAnalogClockControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myAnalogClockControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return myAnalogClockControl;
        }

        /// <summary>
        /// Creates the live-stream control. Its only JSON input is the "url" string, which is set
        /// after the link handler is chosen and before placement.
        /// </summary>
        private UserControl createLiveStreamElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.LiveStreamControl myLiveStreamControl = new Control.LiveStreamControl();
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myLiveStreamControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myLiveStreamControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myLiveStreamControl.Click += RunLinkAnotherSoftware;
            }
            // "url" is required; the cast reads it with no presence check.
            myLiveStreamControl.SetVideoURL((string)myData["url"]);
            myLiveStreamControl.SetValue(TagProperty, myBlockDetail);
            myLiveStreamControl.HorizontalAlignment = HorizontalAlignment.Left;
            myLiveStreamControl.VerticalAlignment = VerticalAlignment.Top;
            myLiveStreamControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myLiveStreamControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myLiveStreamControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            return myLiveStreamControl;
        }

        /// <summary>
        /// Creates the YouTube playlist control. It applies the shared link, Tag and placement
        /// steps first and passes the playlist ID last.
        /// </summary>
        private UserControl createYoutubePlaylistElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.YoutubePlaylistControl myYoutubePlaylistControl = new Control.YoutubePlaylistControl();
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myYoutubePlaylistControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myYoutubePlaylistControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myYoutubePlaylistControl.Click += RunLinkAnotherSoftware;
            }
            myYoutubePlaylistControl.SetValue(TagProperty, myBlockDetail);
            myYoutubePlaylistControl.HorizontalAlignment = HorizontalAlignment.Left;
            myYoutubePlaylistControl.VerticalAlignment = VerticalAlignment.Top;
            myYoutubePlaylistControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myYoutubePlaylistControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myYoutubePlaylistControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            // "playlistid" is read with no presence check. It is set after the control's width and
            // height are assigned.
            myYoutubePlaylistControl.SetYoutubePlayListID((string)myData["playlistid"]);
            return myYoutubePlaylistControl;
        }

        /// <summary>
        /// Creates the single-video YouTube control. It follows the same order as the playlist
        /// block, setting the video ID from "videoid" after the link, Tag, position and size.
        /// </summary>
        private UserControl createYoutubeElement(NorvaLix.Models.BlockDetail myBlockDetail, System.Json.JsonObject myData, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
        {
            Control.YoutubeControl myYoutubeControl = new Control.YoutubeControl();
            myBlockDetail.IdleInteractiveDuration = idle_interactive_duration;
            myBlockDetail.IdleInteractiveAction = idle_interactive_action;
            if (link_campaign != "" && link_campaign != null)
            {
                myBlockDetail.LinkCampaignID = link_campaign;
                myYoutubeControl.Click += RunLinkCampaign;
            }
            else if (link_inside_layout_direction == "1" || link_inside_layout_direction == "-1")
            {
                myBlockDetail.LinkInsideLayoutDirection = link_inside_layout_direction;
                myYoutubeControl.Click += RunLinkLayout;
            }
            else if (software_path != null && software_path != "")
            {
                myBlockDetail.SoftwarePath = software_path;
                myYoutubeControl.Click += RunLinkAnotherSoftware;
            }
            myYoutubeControl.SetValue(TagProperty, myBlockDetail);
            myYoutubeControl.HorizontalAlignment = HorizontalAlignment.Left;
            myYoutubeControl.VerticalAlignment = VerticalAlignment.Top;
            myYoutubeControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
            myYoutubeControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
            myYoutubeControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
            // "videoid" must be present in the JSON for this cast to succeed.
            myYoutubeControl.SetYoutubeID((string)myData["videoid"]);
            return myYoutubeControl;
        }
    }
}
