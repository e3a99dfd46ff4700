/*
 * Checks the local store that NorvaLixConfig keeps in the folder TestFolder prepares. It covers
 * the folders and tables made at start-up, reloading a saved registration into the static
 * settings, keeping campaign data, pruning the download cache, and clearing everything. The
 * assertions read the SQLite file directly through Scalar or raw SQL. That way they see what was
 * stored, not just the static fields.
 */
using System.Data.SQLite;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using NorvaLix.Models.Binding;
using Xunit;

namespace NorvaLix.Tests
{
    public class StoreTests : TestFolder
    {
        [Fact]
        public void InitialApplicationMakesFoldersTablesAndOneCampaignRow()
        {
            // The path follows root because TestFolder points XDG_CONFIG_HOME there. The trailing
            // slash lets file names be appended directly, as the cache test does.
            Assert.Equal(root + "/NorvaLix/Resources/", NorvaLixConfig.LOCAL_DIRECTORY);
            Assert.True(Directory.Exists(NorvaLixConfig.LOCAL_DIRECTORY));
            Assert.True(Directory.Exists(NorvaLixConfig.SCREENSHOT_DIRECTORY));
            // All four tables must exist, and the campaign table starts with exactly one row even
            // though the in-memory campaign data is empty.
            Assert.Equal(4, Scalar("SELECT COUNT(*) FROM sqlite_master WHERE type = 'table' AND name IN ('AdsDisplay', 'NorvalixPreference', 'DownloadCache', 'NorvalixCampaign')"));
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM NorvalixCampaign"));
            Assert.Equal("", NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
        }

        [Fact]
        public void CheckCachedDeviceInfoLoadsTheSavedRegistrationAndCampaign()
        {
            using (var db = new SQLiteConnection("Data Source=" + NorvaLixConfig.LOCAL_DIRECTORY + NorvaLixConfig.LOCAL_DB))
            {
                db.Open();
                // Writes a saved registration the way the store holds it, with Business and Player
                // as JSON text, an empty package object and a token.
                var command = new SQLiteCommand("INSERT INTO NorvalixPreference (business, player, package, accesstoken, DeviceData) VALUES (@b, @p, '{}', 'token-1', '')", db);
                command.Parameters.AddWithValue("@b", JsonConvert.SerializeObject(new Business { uuid = "biz-1" }));
                command.Parameters.AddWithValue("@p", JsonConvert.SerializeObject(new Player { device_id = "DEV-1", latitude = "13.75", longitude = "100.5" }));
                command.ExecuteNonQuery();
            }
            // The stored campaign data is cleared only in memory, so the final assertion proves
            // checkCachedDeviceInfo reloads it from the table.
            NorvaLixConfig.updateCampaignData("{\"status\":1}");
            NorvaLixConfig.CURRENT_CAMPAIGN_DATA = "";

            NorvaLixConfig.checkCachedDeviceInfo();

            Assert.Equal("biz-1", NorvaLixConfig.business.uuid);
            Assert.Equal("DEV-1", NorvaLixConfig.player.device_id);
            Assert.NotNull(NorvaLixConfig.package);
            Assert.Equal("token-1", NorvaLixConfig.ACCESS_TOKEN);
            // The geolocation settings are taken from the saved player's latitude and longitude.
            Assert.Equal("13.75", NorvaLixConfig.geoLatitude);
            Assert.Equal("100.5", NorvaLixConfig.geoLongitude);
            Assert.Equal("{\"status\":1}", NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
        }

        [Fact]
        public void UpdateCampaignDataIsSeenByTheNextReader()
        {
            NorvaLixConfig.updateCampaignData("{\"data\":{}}");

            Assert.Equal("{\"data\":{}}", NorvaLixConfig.CURRENT_CAMPAIGN_DATA);
            // The value must be in the single campaign row as well as in memory.
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM NorvalixCampaign WHERE CampaignData = '{\"data\":{}}'"));
        }

        [Fact]
        public void DownloadCacheDropsMissingFilesAndRepeatedUrls()
        {
            File.WriteAllText(NorvaLixConfig.LOCAL_DIRECTORY + "a.jpg", "a");
            File.WriteAllText(NorvaLixConfig.LOCAL_DIRECTORY + "c.jpg", "c");
            // Four rows are added in order: a, gone, a again, c. The file for gone.jpg is never
            // written.
            NorvaLixConfig.addNewDownloadCache("http://host/a.jpg", "a.jpg");
            NorvaLixConfig.addNewDownloadCache("http://host/gone.jpg", "gone.jpg");
            NorvaLixConfig.addNewDownloadCache("http://host/a.jpg", "a.jpg");
            NorvaLixConfig.addNewDownloadCache("http://host/c.jpg", "c.jpg");

            // The first read still returns a.jpg, so its deletions show only on the next read.
            var first = NorvaLixConfig.GetAllCachedResourceFiles();

            Assert.Equal(2, first.Count);
            Assert.Equal("a.jpg", first["http://host/a.jpg"]);
            Assert.Equal("c.jpg", first["http://host/c.jpg"]);
            // The repeated URL's rows, the first included, and the missing file's row are gone.
            Assert.Equal(new[] { "http://host/c.jpg" }, NorvaLixConfig.GetAllCachedResourceFiles().Keys);

            // Deleting by URL removes the last remaining row.
            NorvaLixConfig.DeleteDownloadCache("http://host/c.jpg");
            Assert.Empty(NorvaLixConfig.GetAllCachedResourceFiles());
        }

        [Fact]
        public void ClearAllCachedEmptiesTablesAndFilesButKeepsTheDatabase()
        {
            // Sets up a cached file, a cache row, campaign data and a token, so each kind of state
            // can be seen cleared.
            File.WriteAllText(NorvaLixConfig.LOCAL_DIRECTORY + "a.jpg", "a");
            NorvaLixConfig.addNewDownloadCache("http://host/a.jpg", "a.jpg");
            NorvaLixConfig.updateCampaignData("{\"data\":{}}");
            NorvaLixConfig.ACCESS_TOKEN = "token";

            NorvaLixConfig.clearAllCached();

            // The campaign row is reset to an empty string rather than deleted. Every file except
            // the database itself is removed from the resources folder.
            Assert.Null(NorvaLixConfig.ACCESS_TOKEN);
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM DownloadCache"));
            Assert.Equal(0, Scalar("SELECT COUNT(*) FROM NorvalixPreference"));
            Assert.Equal(1, Scalar("SELECT COUNT(*) FROM NorvalixCampaign WHERE CampaignData = ''"));
            Assert.Equal(new[] { NorvaLixConfig.LOCAL_DB }, new DirectoryInfo(NorvaLixConfig.LOCAL_DIRECTORY).GetFiles().Select(f => f.Name));
        }
    }
}
