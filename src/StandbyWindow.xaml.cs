/*
 * Shows a standby screen that switches to SignageWindow once the current time falls inside today's
 * configured window from the player's config. The constructor parses NorvaLixConfig.player.config
 * into a JsonObject and starts a one-second timer. intervalCheck narrows the ticks to second zero
 * and then calls _checkStandbyDuration, which reads standby_policy and standby_duration. A
 * right-click offers to exit, guarded by the player's passcode when the screen is locked.
 */
using System;
using System.Windows;
using System.Windows.Input;
using NorvaLix.Helpers;
using NorvaLix.Models.Binding;
using System.Json;
using System.Timers;
using System.Globalization;

namespace NorvaLix
{
    /// <summary>
    /// Interaction logic for StandbyWindow.xaml
    /// </summary>
    public partial class StandbyWindow : Window
    {
        /// <summary>
        /// System.Timers.Timer raises Elapsed on a thread-pool thread, so any window work in its
        /// handler must go through the dispatcher.
        /// </summary>
        System.Timers.Timer myTimer;
        JsonObject playerConfigObject = null;
        public StandbyWindow()
        {
            InitializeComponent();
            if (NorvaLixConfig.player.config != null)
            {
                // Backslashes are stripped before parsing, so an escaped string such as
                // {\"standby_policy\":\"all\"} becomes parseable JSON. Text that parses to
                // something other than an object leaves playerConfigObject null.
                string strConfig = NorvaLixConfig.player.config.ToString().Replace("\\", "");
                try
                {
                    System.Console.WriteLine("PLAYER CONFIG STR: " + strConfig);
                    JsonValue json = JsonValue.Parse(strConfig);

                    playerConfigObject = json as JsonObject;
                    System.Console.WriteLine("PLAYER CONFIG FOUND");
                }
                catch (Exception err)
                {
                    err.Message.ToString();
                    System.Console.WriteLine("PLAYER CONFIG NOT FOUND");
                }
            }

            myTimer = new System.Timers.Timer();

            myTimer.Elapsed += new ElapsedEventHandler(intervalCheck);

            // One-second ticks let the second-zero test below match once in each minute.
            myTimer.Interval = 1000;
            myTimer.Enabled = true;
        }

        void intervalCheck(object source, ElapsedEventArgs e)
        {
            DateTime theTime = DateTime.Now;

            if ( theTime.Second == 0 ) //once per minute
            {
                // Both keys must be present; otherwise the minute passes with no action.
                if (playerConfigObject["standby_policy"] != null && playerConfigObject["standby_duration"] != null)
                {
                    _checkStandbyDuration();
                }
            }
        }

        void _checkStandbyDuration()
        {
            // "disable" stops here. "all" reads the "all" entry and "specific" reads today's
            // entry; any other policy leaves the day name null, and the method returns.
            if ((string)playerConfigObject["standby_policy"] == "disable")
            {
                return;
            }

            string standbyDayName = null;
            if ((string)playerConfigObject["standby_policy"] == "all")
            {
                standbyDayName = "all";
            }
            else if ((string)playerConfigObject["standby_policy"] == "specific")
            {
                // DayOfWeek counts from Sunday as 0 to Saturday as 6, so a Wednesday maps to
                // "wed".
                int dayOfWeek = (int)DateTime.Now.DayOfWeek;
                if (dayOfWeek == 0)
                {
                    standbyDayName = "sun";
                }
                else if (dayOfWeek == 1)
                {
                    standbyDayName = "mon";
                }
                else if (dayOfWeek == 2)
                {
                    standbyDayName = "tue";
                }
                else if (dayOfWeek == 3)
                {
                    standbyDayName = "wed";
                }
                else if (dayOfWeek == 4)
                {
                    standbyDayName = "thu";
                }
                else if (dayOfWeek == 5)
                {
                    standbyDayName = "fri";
                }
                else if (dayOfWeek == 6)
                {
                    standbyDayName = "sat";
                }
            }

            if(standbyDayName == null || playerConfigObject["standby_duration"][standbyDayName] == null)
            {
                return;
            }

            // Each day entry is an object with "start" and "end" times; if either is missing,
            // nothing happens.
            JsonObject duration = (JsonObject)playerConfigObject["standby_duration"][standbyDayName];

            if (duration["start"] == null || duration["end"] == null)
            {
                return;
            }

            String curTime = DateTime.Now.ToString("HH:mm");
            // Parsing only "HH:mm" gives today's date at that time, so it compares like-for-like
            // with the start and end values. Example: at 14:30 with start "9:00", end "17:00" the
            // check passes. An end earlier than start crosses midnight: after start or before end
            // matches.
            DateTime curDateTime = DateTime.ParseExact(curTime, "HH:mm", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));

            //start
            String startdate = (string)duration["start"];
            DateTime _startTime;
            // Times are tried as "HH:mm" first and then as "H:mm", so both "09:00" and "9:00"
            // parse; a value matching neither format throws out of this method.
            try
            {
                _startTime = DateTime.ParseExact(startdate, "HH:mm", CultureInfo.CreateSpecificCulture("en-GB"));
            }
            catch (Exception)
            {
                _startTime = DateTime.ParseExact(startdate, "H:mm", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
            }


            //end
            String enddate = (string)duration["end"];
            DateTime _endTime;
            try
            {
                _endTime = DateTime.ParseExact(enddate, "HH:mm", CultureInfo.CreateSpecificCulture("en-GB"));
            }
            catch (Exception)
            {
                _endTime = DateTime.ParseExact(enddate, "H:mm", System.Globalization.CultureInfo.CreateSpecificCulture("en-GB"));
            }

            if (DateTime.Compare(_startTime, _endTime) > 0
                ? (DateTime.Compare(curDateTime, _startTime) >= 0 || DateTime.Compare(curDateTime, _endTime) <= 0)
                : (DateTime.Compare(curDateTime, _startTime) >= 0 && DateTime.Compare(curDateTime, _endTime) <= 0))
            {
                // Opening the signage window and closing this one run on the UI thread through the
                // dispatcher, because this method is called from the timer thread.
                Application.Current.Dispatcher.Invoke(() =>
                {
                    GC.Collect();
                    GC.WaitForPendingFinalizers();
                    SignageWindow signageWindow = new SignageWindow();
                    signageWindow.Show();
                    this.Close();
                });
                Console.WriteLine("ACTIVE ACTIVITY FIRED");
            }
            else
            {
                Console.WriteLine("NOT YET END OF STANDBY");
            }
        }

        private void mouseRightButtonDown(object sender, MouseButtonEventArgs e)
        {
            // With lock_screen_app at 0 the user only confirms; any other value requires the
            // passcode from the player record.
            if (NorvaLixConfig.player.lock_screen_app == 0)
            {
                MessageBoxResult result = MessageBox.Show("Do you want to close this application?", "Exit an application", MessageBoxButton.YesNo, MessageBoxImage.Warning);
                if (result == MessageBoxResult.Yes)
                {
                    Application.Current.Shutdown();
                }
                return;
            }

            DialogBox.MessageBoxInputDialog inputDialog = new DialogBox.MessageBoxInputDialog();
            inputDialog.Owner = this;
            if (inputDialog.ShowDialog() == true)
            {
                // The typed text must equal the passcode exactly; a mismatch or a cancelled dialog
                // leaves the application running.
                if (inputDialog.ResponseText == NorvaLixConfig.player.unlock_screen_passcode)
                {
                    Application.Current.Shutdown();
                    return;
                }
                else
                {
                    MessageBox.Show("Mismatch unlock passcode!", "Warning");
                }
            }

        }

        /// <summary>
        /// Disposing the timer stops further ticks once the window unloads, so no standby check
        /// runs for a closed window.
        /// </summary>
        private void RootWindow_Unloaded(object sender, RoutedEventArgs e)
        {
            if (myTimer != null)
            {
                myTimer.Dispose();
                myTimer = null;
            }

            GC.Collect();
            GC.WaitForPendingFinalizers();

        }
    }
}
