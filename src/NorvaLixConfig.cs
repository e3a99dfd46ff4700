/*
 * Holds the program's shared state in static fields and persists it in a local SQLite file,
 * norvalix_v3.db, inside LOCAL_DIRECTORY. initialApplication must run first: it moves
 * LOCAL_DIRECTORY and SCREENSHOT_DIRECTORY under the user's AppData folder, then
 * checkCachedDeviceInfo creates or upgrades the database and loads the saved registration and
 * campaign into the static fields. The save, update and clear helpers each open their own
 * connection and change the in-memory field and the matching table together; most of them log
 * SQLite errors instead of throwing. DownloadCache maps remote URLs to file names in
 * LOCAL_DIRECTORY, and GetAllCachedResourceFiles prunes rows whose files are gone.
 */
using System;
using System.Collections.Generic;
using System.Data.SQLite;
using System.IO;
using System.Net.Sockets;
using System.Windows;
using Newtonsoft.Json;
using NorvaLix.Helpers;
using NorvaLix.Models.Binding;

namespace NorvaLix
{
    /// <summary>
    /// All members are static, so every window reads and writes the same values; the class keeps no
    /// instance state.
    /// </summary>
    class NorvaLixConfig
    {
        /* 
         * COMMON CONFIG
         */
        public static string API_HOSTNAME = "https://app.display-service.example";
        public static string API_SERVICE_URL = "/index.php/api/service/v7/";
        /// <summary>
        /// Built once when the class initialises; reassigning API_HOSTNAME or API_SERVICE_URL later
        /// does not change this value.
        /// </summary>
        public static string API_HOSTNAME_SERVICE = API_HOSTNAME + API_SERVICE_URL;
        public static string WEATHER_HOSTNAME = "http://api.openweathermap.org";
        /// <summary>
        /// Defaults to the program folder until initialApplication replaces it with the AppData
        /// path, so read it only after that call. Both paths end with a slash because file names
        /// are appended directly.
        /// </summary>
        public static string LOCAL_DIRECTORY = System.AppContext.BaseDirectory + "/Resources/";
        public static string SCREENSHOT_DIRECTORY = System.AppContext.BaseDirectory + "/ScreenShot/";
        public static string LOCAL_DB = "norvalix_v3.db";

        /// <summary>
        /// Copied from the cached player's latitude and longitude by checkCachedDeviceInfo;
        /// geoLastUpdated then holds the load time as "yyyy-MM-dd HH:mm:ss".
        /// </summary>
        public static string geoLatitude = string.Empty;
        public static string geoLongitude = string.Empty;
        public static string geoLastUpdated = string.Empty;

        public static bool IS_THEMALL_CASE = false;
        /// <summary>
        /// Read from the DeviceData column on load; saveDeviceVerificationInfo stores an empty
        /// string there.
        /// </summary>
        public static string DeviceData = "";
        /// <summary>
        /// Mirrors the single NorvalixCampaign row; it is empty on a new database and after
        /// clearAllCached.
        /// </summary>
        public static string CURRENT_CAMPAIGN_DATA = "";

        /// <summary>
        /// Null until a registration is loaded or saved, and set back to null by clearAllCached.
        /// </summary>
        public static Business business;
        public static Player player;
        public static Package package;
        public static string ACCESS_TOKEN;
        public static int isEnableAdsReport = 0;

        public static string adsReportServer = "";
        public static string adsReportAPIKey = "";
        /// <summary>
        /// Set during startup in App from the FFmpeg file check; readable everywhere, writable only
        /// inside this assembly.
        /// </summary>
        public static bool FFMPEG_SUPPORT { get; internal set; }

        public static class SERVER_ERROR
        {
            public static string ERROR_EXPIRATION_CODE = "0009";
            public static string ERROR_INVALID_SESSION = "1001";
            public static string ERROR_DEVICE_NOT_YET_REGISTER = "2000";
            public static string ERROR_CAMPAIGN_NOT_SETTED = "1003";
        }

        /// <summary>
        /// Creates the AppData/NorvaLix tree, repoints LOCAL_DIRECTORY and SCREENSHOT_DIRECTORY
        /// there, then loads the cached registration. The paths must be reassigned before
        /// checkCachedDeviceInfo, which builds the database path from LOCAL_DIRECTORY.
        /// </summary>
        public static void initialApplication()
        {
            // Check norvalix main folder exists : Settings/Resources/Screenshot
            string settingPath = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            // ApplicationData is the current user's roaming AppData folder, so each Windows user
            // gets a separate cache and database.
            string norvaLixCacheDir = settingPath + "/NorvaLix";
            Console.WriteLine("NORVALIX CACHE PATH: " + norvaLixCacheDir);
            if (!System.IO.Directory.Exists(norvaLixCacheDir))
            {
                System.IO.Directory.CreateDirectory(norvaLixCacheDir);
            }

            LOCAL_DIRECTORY = norvaLixCacheDir + "/Resources/";
            SCREENSHOT_DIRECTORY = norvaLixCacheDir + "/ScreenShot/";
            if (!System.IO.Directory.Exists(LOCAL_DIRECTORY))
            {
                System.IO.Directory.CreateDirectory(LOCAL_DIRECTORY);
            }

            if (!System.IO.Directory.Exists(SCREENSHOT_DIRECTORY))
            {
                System.IO.Directory.CreateDirectory(SCREENSHOT_DIRECTORY);
            }

            try
            {
                // Only a NullReferenceException from the volume query is caught; any other
                // exception stops this method before the database is loaded.
                DeviceInfoHelper.GetCurrentSystemVolume();
            }
            catch (NullReferenceException err)
            {
                Console.WriteLine(err.Message.ToString());
            }
            

            checkCachedDeviceInfo();
        }

        /// <summary>
        /// Forgets the registration in memory and on disk, empties the campaign, drops the download
        /// index and deletes every cached media file. The NorvalixCampaign row is blanked rather
        /// than deleted so later UPDATEs still have a row to change.
        /// </summary>
        public static void clearAllCached()
        {
            // The path is read at call time, so calling this before initialApplication targets the
            // program folder instead.
            string db_filename = LOCAL_DIRECTORY + LOCAL_DB;

            // In-memory fields are cleared first, so even if opening the database throws, the
            // program no longer holds a registration.
            business = null;
            player = null;
            package = null;
            ACCESS_TOKEN = null;

            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename))
            {
                m_dbConnection.Open();

                using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
                {

                    // Each statement has its own try, so a failure on one table still lets the
                    // remaining tables be cleared.
                    command.CommandText = "DELETE FROM NorvaLixPreference";
                    command.Prepare();

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException err)
                    {
                        Console.WriteLine("SQLiteException on clearAllCached method: " + err.ToString());
                    }

                    command.CommandText = "UPDATE NorvalixCampaign SET CampaignData = @CampaignData";
                    command.Prepare();
                    command.Parameters.AddWithValue("@CampaignData", "");

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException err)
                    {
                        Console.WriteLine("SQLiteException on clearAllCached method: " + err.ToString());
                    }

                    command.CommandText = "DELETE FROM DownloadCache";
                    command.Prepare();

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException err)
                    {
                        Console.WriteLine("SQLiteException on clearAllCached method: " + err.ToString());
                    }

                    // The database file sits in the same folder, so .db files are skipped. Every
                    // other top-level file is deleted, including files with no DownloadCache row;
                    // subfolders are left alone.
                    DirectoryInfo di = new DirectoryInfo(LOCAL_DIRECTORY);
                    FileInfo[] files = di.GetFiles("*.*");

                    foreach (FileInfo file in files)
                    {
                        Console.WriteLine("EXTENSION: " + file.Extension);
                        if (file.Extension == ".db")
                        {
                            continue;
                        }

                        file.Delete();

                    }

                }

                m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Stores a new registration. It assigns the four static fields, then replaces the
        /// NorvalixPreference contents with one row that holds business, player and package as JSON
        /// and the token as given. DeviceData is written empty, while the static DeviceData field
        /// is left unchanged.
        /// </summary>
        public static void saveDeviceVerificationInfo(Business business, Player player, Package package, string access_token)
        {
            string db_filename = LOCAL_DIRECTORY + LOCAL_DB;

            NorvaLixConfig.business = business;
            NorvaLixConfig.player = player;
            NorvaLixConfig.package = package;
            NorvaLixConfig.ACCESS_TOKEN = access_token;
            try
            {

                using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename))
                {
                    m_dbConnection.Open();

                    using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
                    {

                        // Deleting first keeps the table to one row unless this delete fails, so
                        // the next load returns this registration.
                        command.CommandText = "DELETE FROM NorvaLixPreference";
                        command.Prepare();

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SQLiteException err)
                        {
                            Console.WriteLine("SQLiteException on saveDeviceVerificationInfo method: " + err.ToString());
                        }


                        command.CommandText = "INSERT INTO NorvalixPreference (business, player, package, accesstoken, DeviceData) VALUES (@Business, @Player, @Package, @AccessToken, @DeviceData)";
                        command.Prepare();
                        command.Parameters.AddWithValue("@Business", JsonConvert.SerializeObject(business));
                        command.Parameters.AddWithValue("@Player", JsonConvert.SerializeObject(player));
                        command.Parameters.AddWithValue("@Package", JsonConvert.SerializeObject(package));
                        command.Parameters.AddWithValue("@AccessToken", access_token);
                        command.Parameters.AddWithValue("@DeviceData", "");

                        try
                        {
                            command.ExecuteNonQuery();
                        }
                        catch (SQLiteException err)
                        {
                            Console.WriteLine("SQLiteException on saveDeviceVerificationInfo method: " + err.ToString());
                        }

                    }

                    m_dbConnection.Close();
                }
            }
            catch (Exception exc)
            {
                MessageBox.Show(exc.Message.ToString(), "Waringing!", MessageBoxButton.OK, MessageBoxImage.Warning);
            }
        }

        /// <summary>
        /// Updates the player column of every NorvalixPreference row; with no saved row, only the
        /// in-memory player changes.
        /// </summary>
        public static void updatePlayer(Player player)
        {
            string db_filename = LOCAL_DIRECTORY + LOCAL_DB;

            NorvaLixConfig.player = player;

            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename))
            {
                m_dbConnection.Open();

                using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
                {
                    command.CommandText = "UPDATE NorvalixPreference SET player = @Player";

                    command.Prepare();
                    command.Parameters.AddWithValue("@Player", JsonConvert.SerializeObject(player));

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException err)
                    {
                        Console.WriteLine("SQLiteException on saveDeviceVerificationInfo method: " + err.ToString());
                    }

                }

                m_dbConnection.Close();
            }
        }


        /// <summary>
        /// Returns a map from remote_url to local file name for DownloadCache rows whose file still
        /// exists in LOCAL_DIRECTORY. A row is kept only if its file exists and its URL was not
        /// seen earlier in the scan; otherwise every row with that remote_url is deleted. Example:
        /// rows (u1, a.mp4) with a.mp4 on disk and (u2, b.png) with b.png missing give {u1: a.mp4},
        /// and u2's row is deleted.
        /// </summary>
        public static Dictionary<string, string> GetAllCachedResourceFiles()
        {
            Dictionary<string, string> dictionaryMap = new Dictionary<string, string>();
            string db_filename = LOCAL_DIRECTORY + LOCAL_DB;
            SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename);
            m_dbConnection.Open();

            using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
            {
                command.CommandText = "SELECT * FROM DownloadCache";
                using (SQLiteDataReader reader = command.ExecuteReader())
                {

                    while (reader.Read())
                    {
                        string remote_url = reader["remote_url"].ToString();
                        string local_filename = reader["local_filename"].ToString();

                        // Stored names are relative; the folder is prepended when read, so entries
                        // follow LOCAL_DIRECTORY wherever it points.
                        string local_filepath = LOCAL_DIRECTORY + local_filename;

                        if (System.IO.File.Exists(local_filepath) && !dictionaryMap.ContainsKey(remote_url))
                        {
                            dictionaryMap.Add(remote_url, local_filename);
                        }
                        else
                        {
                            // We'll Remove that records from DownloadCache Table
                            using (SQLiteCommand deleteCommand = new SQLiteCommand(m_dbConnection))
                            {
                                deleteCommand.CommandText = "DELETE FROM DownloadCache where remote_url = @RemoteURL";
                                deleteCommand.Prepare();
                                deleteCommand.Parameters.AddWithValue("@RemoteURL", remote_url);

                                try
                                {
                                    deleteCommand.ExecuteNonQuery();
                                }
                                catch (SQLiteException err)
                                {
                                    Console.WriteLine("SQLiteException on GetAllCachedResourceFiles method: " + err.ToString());
                                }
                            }


                        }
                    }

                }
            }

            if (m_dbConnection != null) m_dbConnection.Close();
            return dictionaryMap;
        }

        /// <summary>
        /// Appends a row without checking for an existing one; a repeated URL is dealt with the
        /// next time GetAllCachedResourceFiles scans the table.
        /// </summary>
        public static void addNewDownloadCache(string remoteURL, string localFilename)
        {
            string db_filename = LOCAL_DIRECTORY + LOCAL_DB;
            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename))
            {
                m_dbConnection.Open();

                using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
                {
                    command.CommandText = "INSERT INTO DownloadCache (remote_url, local_filename) VALUES(@RemoteURL, @LocalFilename)";

                    command.Prepare();
                    command.Parameters.AddWithValue("@RemoteURL", remoteURL);
                    command.Parameters.AddWithValue("@LocalFilename", localFilename);

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException err)
                    {
                        Console.WriteLine("SQLiteException on addNewDownloadCache method: " + err.ToString());
                    }

                }

                if (m_dbConnection != null) m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Removes every row with this remote_url; the cached file itself stays on disk.
        /// </summary>
        public static void DeleteDownloadCache(string remoteURL)
        {
            string db_filename = LOCAL_DIRECTORY + LOCAL_DB;
            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename))
            {
                m_dbConnection.Open();

                using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
                {
                    command.CommandText = "DELETE FROM DownloadCache where remote_url = @RemoteURL";

                    command.Prepare();
                    command.Parameters.AddWithValue("@RemoteURL", remoteURL);

                    try
                    {
                        command.ExecuteNonQuery();
                    }
                    catch (SQLiteException err)
                    {
                        Console.WriteLine("SQLiteException on GetAllCachedResourceFiles method: " + err.ToString());
                    }

                }

                if (m_dbConnection != null) m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Opens or creates the database and loads the saved state into the static fields. A
        /// missing file gets all four tables and one empty NorvalixCampaign row. An existing file
        /// only gets AdsDisplay added if it is absent, and its other tables are taken as present.
        /// Errors from table creation are not caught.
        /// </summary>
        public static void checkCachedDeviceInfo()
        {
            SQLiteConnection m_dbConnection;

            string db_filename = LOCAL_DIRECTORY + NorvaLixConfig.LOCAL_DB;

            Console.WriteLine("LOCAL DB NAME: " + db_filename);
            Console.WriteLine("BASE DIRECTORY: " + System.AppContext.BaseDirectory);

            // SQLite creates the file when the connection opens, so this existence check made
            // before opening is what tells a fresh database apart.
            if (!System.IO.File.Exists(db_filename))
            {
                m_dbConnection = new SQLiteConnection("Data Source=" + db_filename);
                m_dbConnection.Open();


                Console.WriteLine("CREATE TABLE ADS DISPLAY");
                using (SQLiteCommand command = new SQLiteCommand(
                    "CREATE TABLE IF NOT EXISTS [AdsDisplay] (" +
                        "'id' INTEGER PRIMARY KEY , " +
                        "'ad_uuid' TEXT, " +
                        "'ad_name' TEXT, " +
                        "'display_start' INTEGER, " +
                        "'display_end' INTEGER, " +
                        "'duration' INTEGER" +

                    ");", m_dbConnection))
                {
                    Console.WriteLine("EXECUTE NON QUERY");
                    command.ExecuteNonQuery();
                }

                using (SQLiteCommand command = new SQLiteCommand(
                    "CREATE TABLE IF NOT EXISTS [NorvalixPreference] (" +
                        "'business' TEXT, " +
                        "'player' TEXT, " +
                        "'package' TEXT, " +
                        "'accesstoken' TEXT, " +
                        "'DeviceData' TEXT" +
                    ");", m_dbConnection))
                    command.ExecuteNonQuery();


                using (SQLiteCommand command = new SQLiteCommand(
                    "CREATE TABLE IF NOT EXISTS [DownloadCache] (" +
                        "'remote_url' TEXT, " +
                        "'local_filename' TEXT" +
                    ");", m_dbConnection))
                    command.ExecuteNonQuery();

                using (SQLiteCommand command = new SQLiteCommand(
                    "CREATE TABLE IF NOT EXISTS [NorvalixCampaign] (" +
                        "'CampaignData' TEXT" +
                    ");", m_dbConnection))

                    command.ExecuteNonQuery();


                // Seeds the one campaign row that updateCampaignData and clearAllCached change
                // with UPDATE, since neither of them inserts.
                using (SQLiteCommand insertCommand = new SQLiteCommand(m_dbConnection))
                {
                    insertCommand.CommandText = "INSERT INTO NorvalixCampaign (CampaignData) VALUES (@CampaignData)";
                    insertCommand.Prepare();

                    insertCommand.Parameters.AddWithValue("@CampaignData", "");

                    insertCommand.ExecuteNonQuery();
                }

            }
            else
            {
                // in case file existed, there's might be case add new table
                m_dbConnection = new SQLiteConnection("Data Source=" + db_filename);
                m_dbConnection.Open();

                Console.WriteLine("CREATE TABLE ADS DISPLAY");
                using (SQLiteCommand command = new SQLiteCommand(
                    "CREATE TABLE IF NOT EXISTS [AdsDisplay] (" +
                        "'id' INTEGER PRIMARY KEY , " +
                        "'ad_uuid' TEXT, " +
                        "'ad_name' TEXT, " +
                        "'display_start' INTEGER, " +
                        "'display_end' INTEGER, " +
                        "'duration' INTEGER" +

                    ");", m_dbConnection))
                {
                    Console.WriteLine("EXECUTE NON QUERY");
                    command.ExecuteNonQuery();
                }

            }


            using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
            {
                command.CommandText = "SELECT * FROM NorvalixPreference";
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    // With several preference rows, each overwrites the fields and the last one
                    // read wins; with no rows, the fields keep their current values.
                    while (reader.Read())
                    {
                        string businessString = reader["business"].ToString();
                        string playerString = reader["player"].ToString();
                        string packageString = reader["package"].ToString();
                        ACCESS_TOKEN = reader["accesstoken"].ToString();
                        DeviceData = reader["DeviceData"].ToString();


                        business = JsonConvert.DeserializeObject<Business>(businessString);
                        Console.WriteLine("PLAYER STRING: " + playerString);
                        player = JsonConvert.DeserializeObject<Player>(playerString);
                        package = JsonConvert.DeserializeObject<Package>(packageString);


                        // The geo fields come from the cached player, and geoLastUpdated records
                        // when they were loaded, not when the player was saved.
                        geoLatitude = player.latitude;
                        geoLongitude = player.longitude;


                        geoLastUpdated = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
                    }
                }

                // Reuses the same command; the first reader is disposed by then, so the connection
                // is free for this second query.
                command.CommandText = "SELECT * FROM NorvalixCampaign";
                using (SQLiteDataReader reader = command.ExecuteReader())
                {
                    while (reader.Read())
                    {
                        CURRENT_CAMPAIGN_DATA = reader["CampaignData"].ToString();
                    }
                }
            }

            if (m_dbConnection != null) m_dbConnection.Close();


        }

        /// <summary>
        /// Overwrites CampaignData in every row, relying on the single row seeded at database
        /// creation, and in CURRENT_CAMPAIGN_DATA, which every reader uses. Unlike the other
        /// helpers, SQLite errors propagate to the caller.
        /// </summary>
        public static void updateCampaignData(string campaignData)
        {
            string db_filename = LOCAL_DIRECTORY + NorvaLixConfig.LOCAL_DB;
            // The static field is set before the write, so if the UPDATE throws, memory already
            // holds the new data while the file keeps the old.
            CURRENT_CAMPAIGN_DATA = campaignData;

            using (SQLiteConnection m_dbConnection = new SQLiteConnection("Data Source=" + db_filename))
            {
                m_dbConnection.Open();

                using (SQLiteCommand command = new SQLiteCommand(m_dbConnection))
                {
                    command.CommandText = "UPDATE NorvalixCampaign SET CampaignData = @CampaignData";
                    command.Prepare();

                    command.Parameters.AddWithValue("@CampaignData", campaignData);

                    command.ExecuteNonQuery();
                }

                if (m_dbConnection != null) m_dbConnection.Close();
            }
        }

        /// <summary>
        /// Treats a successful DNS lookup of a fixed public host name as being online; only a
        /// SocketException counts as offline, and no connection is opened.
        /// </summary>
        public static bool IsConnectingToInternet()
        {
            try
            {
                System.Net.Dns.GetHostEntry("www.google.com");
                return true;
            }
            catch (SocketException)
            {
                return false;
            }
        }
    }
}
