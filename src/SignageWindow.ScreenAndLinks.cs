/*
 * Turns each block's feature name into a matching user control, puts the window on the configured
 * monitor, rescales blocks when the window size changes, and moves between layouts and linked
 * campaigns. renderTimeline picks a create* method by feature name and stacks its control in
 * myGrid by the block's Ordering. checkWindowSize runs first on load, and in non-maximized mode it
 * starts a timer that reopens the main window when the monitor count changes. The link handlers
 * and the right-click handler share currentCampaign, layoutIndex, cumulativeSecond, the idle
 * settings and the campaignStacks history. Every campaign switch resets those counters before it
 * calls renderLayout, so the new campaign starts at its first layout.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Json;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security.Cryptography.X509Certificates;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using MessageBox = System.Windows.MessageBox;
using Size = System.Windows.Size;
using NorvaLix.DialogBox;
using NorvaLix.Models;
using Timer = System.Timers.Timer;

namespace NorvaLix {
	/// <summary>
	/// The signage window's block dispatch, screen placement and block links.
	/// </summary>
	public partial class SignageWindow: Window {

		/// <summary>
		/// Parses the block's JSON once, picks one creator method by exact, case-sensitive feature
		/// name, and adds its control to myGrid with a z-order taken from the block. Each branch
		/// repeats the same three steps, so a new feature needs only one more branch of the same
		/// shape.
		/// </summary>
		private void renderTimeline(BlockDetail myBlockDetail, string feature, string jsondata, string link_campaign, string link_inside_layout_direction, int idle_interactive_duration, string idle_interactive_action, string software_path)
		{
			// JsonValue.Parse throws on malformed text, and the "as" cast yields null for a JSON
			// array or primitive, so a creator can receive a null obj.
			var json = JsonValue.Parse(jsondata);
			JsonObject obj = json as JsonObject;

			// redndering feature
			if (feature == "image")
			{

				var myUserControl = createImageElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				// Panel.ZIndex makes a block with a larger Ordering draw above one with a smaller
				// Ordering, whatever order the blocks are added in. Blocks with equal values fall
				// back to insertion order.
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);

			}
			else if (feature == "dynamic_qrcode") {
				var myUserControl = createDynamicQRCodeElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "video")
			{
				var myUserControl = createVideoElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);

			}
			else if (feature == "slideshow")
			{

				var myUserControl = createSlideshowElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);

				

			}
			else if (feature == "animation")
			{
				
				var myUserControl = createAnimationElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
				
			}
			else if (feature == "marquee")
			{

				var myUserControl = createMarqueeElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);

				

			}
			else if (feature == "message")
			{
				var myUserControl = createTextMessageElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "htmleditor")
			{
				var myUserControl = createHTMLEditorElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "web_url")
			{
				// Only the exact config value "webview" selects the WebView-based control. Any
				// other engine value, including null, uses the WebBrowser-based one.
				if(NorvaLixConfig.player.web_engine == "webview") {
					var myUserControl = createWebURLElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
					myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
					myGrid.Children.Add(myUserControl);
				}else {

					var myUserControl = createWebBrowserElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
					myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
					myGrid.Children.Add(myUserControl);
				}
				

			}
			else if (feature == "web_embedded") {
				var myUserControl = createWebEmbeddedElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "datetime")
			{
				var myUserControl = createDateTimeElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "video_program")
			{
				var myUserControl = createVideoProgramElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "mixed_playlist")
			{
				var myUserControl = createMixedPlaylistElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "youtube")
			{
				var myUserControl = createYoutubeElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "youtube_playlist")
			{
				var myUserControl = createYoutubePlaylistElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "livestream")
			{
				var myUserControl = createLiveStreamElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "analog_clock")
			{
				var myUserControl = createAnalogClockElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "rssfeed_scrolling")
			{
				var myUserControl = createRSSFeedScrollingElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "weather_forecast")
			{
				var myUserControl = createWeatherForecastElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "building_directory")
			{
				var myUserControl = createBuildingDirectoryElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "meeting_room") {
				var myUserControl = createMeetingRoomElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else if (feature == "pdf")
			{
				var myUserControl = createPDFElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
			else
			{
				// Catches every unrecognized feature name, including null, so every block still
				// adds one control to the grid.
				var myUserControl = createNotFoundElement(myBlockDetail, obj, link_campaign, link_inside_layout_direction, idle_interactive_duration, idle_interactive_action, software_path);
				myUserControl.SetValue(Panel.ZIndexProperty, myBlockDetail.Ordering);
				myGrid.Children.Add(myUserControl);
			}
		}

		/// <summary>
		/// Places and sizes the window on the monitor chosen by screen_which, using Win32 display
		/// settings for that monitor's position and pixel size. A screen_which of 1 selects
		/// AllScreens[0], 2 selects AllScreens[1], and so on. An index past the end is clamped to
		/// the last monitor.
		/// </summary>
		private void checkWindowSize()
		{
			int which = NorvaLixConfig.player.screen_which - 1;

			
			// which screen: screen_which 0 (which -1) is the primary screen, sized as any other
			if (which >= -1 || NorvaLixConfig.player.screen_mode != 1)
			{


				int scaling = NorvaLixConfig.player.screen_scale;
				var currentScreen = System.Windows.Forms.Screen.AllScreens.Where(s => !s.Primary).FirstOrDefault();

				if (which >= System.Windows.Forms.Screen.AllScreens.Length)
				{
					// Example: screen_which 5 with two monitors gives which 4, which is clamped to
					// 1, the second monitor.
					which = System.Windows.Forms.Screen.AllScreens.Length - 1;
				}

				if (NorvaLixConfig.player.screen_which == 0)
				{
					currentScreen = System.Windows.Forms.Screen.PrimaryScreen;
				}
				else
				{

					// AllScreens order comes from the system and does not always put the primary
					// monitor first, so screen_which 1 is not always the primary one.
					currentScreen = System.Windows.Forms.Screen.AllScreens[which];
				}

				

				// check screen resolution has changed
				if (NorvaLixConfig.player.screen_mode != 1)
				{
					// Stores the current monitor count as the baseline for
					// screenMonitoringHandler. System.Timers.Timer raises Elapsed on a thread-pool
					// thread every 10 seconds.
					totalScreen = System.Windows.Forms.Screen.AllScreens.Length;

					screenMonitoringTimer = new System.Timers.Timer();
					screenMonitoringTimer.Elapsed += new ElapsedEventHandler(screenMonitoringHandler);
					screenMonitoringTimer.Interval = 10000;
					screenMonitoringTimer.Enabled = true;
				}

				if (currentScreen != null)
				{

					var dev = new DEVMODE();
					// Win32 requires dmSize to be set before EnumDisplaySettings fills the
					// structure. ENUM_CURRENT_SETTINGS returns the mode in use, including the
					// monitor's position in the virtual desktop.
					dev.dmSize = (short)Marshal.SizeOf(typeof(DEVMODE));
					EnumDisplaySettings(currentScreen.DeviceName, ENUM_CURRENT_SETTINGS, ref dev);

					// The window is made Normal before its bounds are set, so the new Left/Top
					// place it on the target monitor before mode 1 maximizes it there.
					this.WindowState = WindowState.Normal;

					
					if (NorvaLixConfig.player.screen_mode == 1)
					{
						// Dividing by scaling/100 turns device pixels into WPF units. Example: a
						// monitor at x=1920, 1920 pixels wide, with screen_scale 150 gives Left
						// 1280 and Width 1280.
						this.Left = dev.dmPositionX / (scaling / 100f);
						this.Top = dev.dmPositionY / (scaling / 100f);
						this.Width = dev.dmPelsWidth / (scaling / 100f);
						this.Height = dev.dmPelsHeight / (scaling / 100f);
						this.WindowState = WindowState.Maximized;
					}
					else {

						// In the other modes the configured offsets are relative to the monitor's
						// origin and are added in device pixels before scaling. Example:
						// dmPositionX 1920, left 100 and scale 125 give (1920+100)/1.25 = 1616.
						this.Left = (dev.dmPositionX + NorvaLixConfig.player.screen_position_left) / (scaling / 100f);
						this.Top = (dev.dmPositionY + NorvaLixConfig.player.screen_position_top) / (scaling / 100f);

						// Width and height come from the config alone, not from the monitor, so
						// the window can be smaller or larger than the display.
						this.Width = (NorvaLixConfig.player.screen_size_width) / (scaling / 100f);
						this.Height = (NorvaLixConfig.player.screen_size_height) / (scaling / 100f);
						this.WindowState = WindowState.Normal;

					}

				}
				else
				{
					Console.WriteLine("DISPLAY SCREEN NULL");
				}


			}
		}

		/// <summary>
		/// Only a change in the number of monitors triggers a reopen. The baseline is updated after
		/// openMainWindow returns, so the same change is not acted on again at the next tick.
		/// </summary>
		private void screenMonitoringHandler(object sender, ElapsedEventArgs e) {

			
			if(totalScreen != System.Windows.Forms.Screen.AllScreens.Length) {
				this.openMainWindow();
				totalScreen = System.Windows.Forms.Screen.AllScreens.Length;
			}
		}

		/// <summary>
		/// The window is placed and sized before the show starts, so the first layout is measured
		/// against the target monitor.
		/// </summary>
		private void rootWindow_Loaded(object sender, RoutedEventArgs e)
		{
			this.checkWindowSize();
			
			KeepDictCumulative();
			
			startShow();
			

		}



		private void DoSizeChanged(object sender, SizeChangedEventArgs e)
		{
			// Zero ratios mean no layout has set them yet. Returning here avoids dividing by zero
			// in the pixel conversions below.
			if (screenRatioHeight == 0 || screenRatioWidth == 0)
			{
				return;
			}
			initMyGridSize();

			// update rendered block position
			Application.Current.Dispatcher.Invoke(new Action(() => {
				for (int i = 0; i < myGrid.Children.Count; i++)
				{
					// Only the blocks are placed by ratio; the network-status icon keeps its place.
					var myUserControl = myGrid.Children[i] as UserControl;
					if (myUserControl == null)
					{
						continue;
					}
					// Every UserControl in myGrid is expected to carry its BlockDetail in Tag. Any
					// other Tag makes this cast throw.
					var myBlockDetail = (BlockDetail)myUserControl.GetValue(UserControl.TagProperty);

					// Positions come from the top-left margin only. Example: grid ActualWidth
					// 1280, screenRatioWidth 1920 and block Left 960 give a left margin of 640.
					myUserControl.Margin = new Thickness(GetWidth_PixelFromRatio(myBlockDetail.Left), GetHeight_PixelFromRatio(myBlockDetail.Top), 0, 0);
					myUserControl.Width = GetWidth_PixelFromRatio(myBlockDetail.Width);
					myUserControl.Height = GetHeight_PixelFromRatio(myBlockDetail.Height);
				}
			} ));

		}

		/// <summary>
		/// Returns to the main campaign and drops all link history, so a later right-click with an
		/// empty stack offers to exit. The idle settings return to "home" with duration 0.
		/// </summary>
		private void openHomeCampaign() {
			currentCampaign = currentCampaignMain;
			campaignStacks = new List<HistoryCampaign>();
			this.currentIdleInteractiveDuration = 0;
			this.currentIdleInteractiveAction = "home";
			KeepDictCumulative();
			initMyGridSize();
			cumulativeSecond = 0;
			layoutIndex = 0;
			renderLayout();
		}
		private void openPreviousCampaign() {
			// The top entry holds the campaign that was showing when the last link was followed
			// (see findLinkCampaign). Callers must ensure the stack is not empty.
			HistoryCampaign historyCampaign = campaignStacks[campaignStacks.Count - 1];
			currentCampaign = historyCampaign.campaign;

			// The idle settings for the restored campaign come from the entry below, which
			// recorded the link that led into it. With only one entry, the restored campaign is
			// the starting one, so the defaults of "home" and 0 apply.
			if ((campaignStacks.Count - 2) < 0) {
				this.currentIdleInteractiveDuration = 0;
				this.currentIdleInteractiveAction = "home";
			} else {
				this.currentIdleInteractiveDuration = campaignStacks[campaignStacks.Count - 2].idle_duration_next_campaign;
				this.currentIdleInteractiveAction = campaignStacks[campaignStacks.Count - 2].idle_action_next_campaign;
			}

			
			KeepDictCumulative();
			initMyGridSize();
			cumulativeSecond = 0;
			layoutIndex = 0;
			renderLayout();

			// The entry is popped only after the restored campaign has been rendered.
			campaignStacks.RemoveAt(campaignStacks.Count - 1);
		}

		/// <summary>
		/// Right-click either navigates back through link history or, with no history, leads to
		/// exiting the application.
		/// </summary>
		private void mouseRightButtonDown(object sender, MouseButtonEventArgs e) {
			// Records the interaction as whole seconds since 1970, using local time. This value is
			// not used in the rest of this file.
			lastInteractiveTimestamp = (int)(DateTime.Now.Subtract(new DateTime(1970, 1, 1))).TotalSeconds;

			if (this.campaignStacks != null && this.campaignStacks.Count > 0) {
				// Only the actions "previous" and "home" act here. Any other idle action makes the
				// right-click do nothing while history exists.
				if(this.currentIdleInteractiveAction == "previous") {
					openPreviousCampaign();
				}else if(this.currentIdleInteractiveAction == "home") {
					openHomeCampaign();
				}
			}else {
				// A lock_screen_app of 0 asks only for confirmation. Any other value requires the
				// typed text to equal unlock_screen_passcode exactly before the application shuts
				// down.
				if (NorvaLixConfig.player.lock_screen_app == 0) {
					var result = MessageBox.Show("Do you want to close this application?", "Exit an application", MessageBoxButton.YesNo, MessageBoxImage.Warning);
					if (result == MessageBoxResult.Yes) {
						Application.Current.Shutdown();
					}
				} else {
					var dlg = new MessageBoxInputDialog();
					dlg.Owner = this;
					bool? result = dlg.ShowDialog();
					if (result == true) {
						if (dlg.ResponseText == NorvaLixConfig.player.unlock_screen_passcode) {
							Application.Current.Shutdown();
						} else {
							MessageBox.Show("Mismatch unlock passcode!", "Warning");
						}

					}
				}
			}
		}
		/// <summary>
		/// Converts a layout-space horizontal value into pixels as ratio × (grid extent /
		/// screenRatioWidth). Example: landscape, ActualWidth 1920, screenRatioWidth 1280 and ratio
		/// 640 give 960.
		/// </summary>
		double GetWidth_PixelFromRatio(double ratio) {
			if (screenType == "landscape")
			{
				if (this.Width > this.Height)
				{
					return (rootGrid.ActualWidth / screenRatioWidth) * ratio;
				}
				else
				{
					return (rootGrid.ActualWidth / screenRatioWidth) * ratio;
				}
			}
			else
			{
				// In non-landscape layouts, a window wider than it is tall takes the grid height
				// as the horizontal reference.
				if (this.Width > this.Height)
				{
					return (rootGrid.ActualHeight / screenRatioWidth) * ratio;
				}
				else
				{
					return (rootGrid.ActualWidth / screenRatioWidth) * ratio;
				}
			}
		}

		/// <summary>
		/// Mirrors GetWidth_PixelFromRatio for vertical values, dividing by screenRatioHeight. In
		/// non-landscape layouts, a window wider than it is tall takes the grid width as its
		/// reference.
		/// </summary>
		double GetHeight_PixelFromRatio(double ratio) {

			if (screenType == "landscape")
			{
				if (this.Width > this.Height)
				{
					return (rootGrid.ActualHeight / screenRatioHeight) * ratio;
				}
				else
				{
					return (rootGrid.ActualHeight / screenRatioHeight) * ratio;
				}
			}
			else
			{
				if (this.Width > this.Height)
				{
					return (rootGrid.ActualWidth / screenRatioHeight) * ratio;
				}
				else
				{
					return (rootGrid.ActualHeight / screenRatioHeight) * ratio;
				}
			}
		}
		/// <summary>
		/// Starts the block's external program and a 1-second timer that checks for idle time
		/// against the block's IdleInteractiveDuration. A null or empty SoftwarePath does nothing.
		/// </summary>
		private void RunLinkAnotherSoftware(object sender, RoutedEventArgs e) {
			var myUserControl = (UserControl)sender;
			var myBlockDetail = (BlockDetail)myUserControl.Tag;
			
			if(myBlockDetail.SoftwarePath != null && myBlockDetail.SoftwarePath != "") {
				try {
					this.objAnotherSoftwareProcess = new Process();
					objAnotherSoftwareProcess.StartInfo.FileName = myBlockDetail.SoftwarePath;
					objAnotherSoftwareProcess.Start();

					// The process name is stored so the idle check can find the program later.
					this.currentProcessName = this.objAnotherSoftwareProcess.ProcessName;

					idleToAnotherSoftwareTimer = new System.Timers.Timer();
					// The lambda captures this block's idle duration. Each click creates a new
					// timer and overwrites the field.
					idleToAnotherSoftwareTimer.Elapsed += (object s, System.Timers.ElapsedEventArgs ev) => checkUninteractiveFromAnotherSoftwareIdleTime(s, ev, myBlockDetail.IdleInteractiveDuration);
					this.idleToAnotherSoftwareTimer.Interval = 1000;
					this.idleToAnotherSoftwareTimer.Enabled = true;


				} catch (Exception err) {
					Console.WriteLine(err.ToString());
					MessageBox.Show("Not found destination software path! Please make sure you have this software at this path: " + myBlockDetail.SoftwarePath, "Warning", MessageBoxButton.OK);
				}
			}
			
		}

		/// <summary>
		/// Steps one layout forward ("1") or back ("-1") within the current campaign, wrapping at
		/// both ends. Any other direction value is ignored.
		/// </summary>
		private void RunLinkLayout(object sender, RoutedEventArgs e) {
			var myUserControl = (UserControl)sender;
			var myBlockDetail = (BlockDetail)myUserControl.Tag;

			if(myBlockDetail.LinkInsideLayoutDirection == "1" 
				|| myBlockDetail.LinkInsideLayoutDirection == "-1") {
				int totalsLayout = currentCampaign["layouts"].Count;

				if(myBlockDetail.LinkInsideLayoutDirection == "1") {
					this.layoutIndex++;
				} else {
					this.layoutIndex--;
				}

				// Example with 3 layouts: index 2 plus one gives 3, which wraps to 0. Index 0
				// minus one wraps to 2. cumulativeSecond is reset only when a wrap happens.
				if(this.layoutIndex >= totalsLayout) {
					this.cumulativeSecond = 0;
					this.layoutIndex = 0;
				}else if(this.layoutIndex < 0) {
					this.cumulativeSecond = 0;
					this.layoutIndex = totalsLayout - 1;
				}

				// With a single layout the index wraps back to 0 and nothing is re-rendered.
				if (totalsLayout > 1) {
					renderLayout();
				}
			}
			
		}

		/// <summary>
		/// Block clicks always record history, so the campaign being left can be restored with a
		/// right-click.
		/// </summary>
		private void RunLinkCampaign(object sender, RoutedEventArgs e) {

			var myUserControl = (UserControl)sender;
			var myBlockDetail = (BlockDetail)myUserControl.Tag;
			findLinkCampaign(myBlockDetail.LinkCampaignID, false, myBlockDetail.IdleInteractiveDuration, myBlockDetail.IdleInteractiveAction);
		}

		/// <summary>
		/// Resolves a link target: "-1" or "-99" steps the layout, the main campaign's id or uuid
		/// returns home, and any other value is searched among the main campaign's link_campaigns.
		/// Only the main campaign's list is searched, even when a linked campaign is showing.
		/// </summary>
		private void findLinkCampaign(string linkCampaignID, bool preventToKeepHistory, int idleInteractiveDuration, string idleInteractiveAction)
		{
			// custom campaignID
			// "-1"  is previous layout
			// "-99" is next layout
			Console.WriteLine("CAMPAIGN MAIN ID: " + (string)currentCampaignMain["id"]);
			Console.WriteLine("CAMPAIGN MAIN UUID: " + (string)currentCampaignMain["uuid"]);

			Console.WriteLine("LINK CAMPAIGN ID: " + linkCampaignID);
			
			bool endFindLink = false;

			if (currentCampaignMain["id"] == linkCampaignID || currentCampaignMain["uuid"] == linkCampaignID)
			{
				endFindLink = true;
				this.currentCampaign = currentCampaignMain;
			}

			if(linkCampaignID == "-1" || linkCampaignID == "-99")
			{
				// Layout steps use the layouts of whichever campaign is current and leave the
				// history and idle settings unchanged.
				int totalsLayout = currentCampaign["layouts"].Count;

				if(linkCampaignID == "-99"){
					this.layoutIndex = (this.layoutIndex + 1);
				}else{
					this.layoutIndex = (this.layoutIndex - 1);
				}

				if(this.layoutIndex >= totalsLayout)
				{
					this.cumulativeSecond = 0;
					this.layoutIndex = 0;
				}else if(this.layoutIndex < 0){
					this.cumulativeSecond = 0;
					this.layoutIndex = totalsLayout - 1;
				}

				if (totalsLayout > 1) {
					renderLayout();
				}
			}
			else
			{

				// Linking to the main campaign clears all history, like openHomeCampaign.
				if (linkCampaignID == currentCampaignMain["id"] || linkCampaignID == currentCampaignMain["uuid"])
				{
					endFindLink = true;
					this.campaignStacks = new List<HistoryCampaign>();
					this.currentCampaign = currentCampaignMain;
					this.currentIdleInteractiveDuration = 0;
					this.currentIdleInteractiveAction = "home";
				}
				else {
					for (int i = 0; i < currentCampaignMain["link_campaigns"].Count; i++)
					{
						// A match on either id or uuid counts, and the first match in list order
						// wins.
						if (currentCampaignMain["link_campaigns"][i]["id"] == linkCampaignID || currentCampaignMain["link_campaigns"][i]["uuid"] == linkCampaignID)
						{
							if(preventToKeepHistory == false)
							{
								HistoryCampaign historyCampaign = new HistoryCampaign();
								// The entry stores the campaign being left, paired with the idle
								// settings of the link being followed.
								historyCampaign.campaign = currentCampaign;
								historyCampaign.idle_duration_next_campaign = idleInteractiveDuration;
								historyCampaign.idle_action_next_campaign = idleInteractiveAction;

								currentIdleInteractiveDuration = historyCampaign.idle_duration_next_campaign;
								currentIdleInteractiveAction = historyCampaign.idle_action_next_campaign;

								campaignStacks.Add(historyCampaign);
							}
							else
							{
								// Without history, a right-click on the linked campaign finds an
								// empty stack, and the idle settings fall back to "home".
								this.currentIdleInteractiveDuration = 0;
								this.currentIdleInteractiveAction = "home";
							}

							endFindLink = true;
							// The linked campaign's files are checked before it becomes current.
							this.checkCampaignFiles(currentCampaignMain["link_campaigns"][i] as JsonObject);
							this.currentCampaign = currentCampaignMain["link_campaigns"][i] as JsonObject;



							break;
						}
					}
				}

				// If no campaign matched, the current campaign, history and counters stay as they
				// were and nothing is re-rendered.
				if (endFindLink)
				{
					// Counters are reset before renderLayout, so the new campaign starts at its
					// first layout with a fresh time count.
					KeepDictCumulative();
					initMyGridSize();
					cumulativeSecond = 0;
					layoutIndex = 0;
					renderLayout();
				}

			}
			
		}
	}
}
