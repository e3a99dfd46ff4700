/*
 * Tests that ResourceFileHelper.checkCampaignFiles gathers the files a campaign's layouts refer
 * to. A forced check lists the uncached ones with their types, while an unforced check only marks
 * files active. Other tests cover FormatBytes and FileDownloadStatusLog's counts. Every test
 * shares the Campaign fixture and AllFiles, the twelve names it is expected to yield. The expected
 * lists leave out small.jpg, ignored.mp3, none.jpg, the website, other.mp4 (configured for
 * player-2) and except.jpg (excepting player-1).
 */
using System.Collections.Generic;
using System.Json;
using System.Linq;
using NorvaLix.Helpers;
using NorvaLix.Models;
using Xunit;

namespace NorvaLix.Tests
{
    public class CampaignFileTests : TestFolder
    {
        /// <summary>
        /// jsondata is a JSON string rather than a nested object, so each feature's data is written
        /// as escaped text.
        /// </summary>
        static JsonObject Timeline(string feature, string jsondata)
        {
            return new JsonObject { { "feature_name", feature }, { "jsondata", jsondata } };
        }

        /// <summary>
        /// A campaign of two layouts: the first with audios, inserted audios and a block of every
        /// feature that carries a file; the second with a background audio_src.
        /// </summary>
        static JsonObject Campaign()
        {
            // The last timeline has no feature_name, and its none.jpg is not expected anywhere. In
            // the mixed playlist, each item's config is itself a JSON string inside the JSON.
            var timelines = new JsonArray(
                Timeline("image", "{\"image\":{\"o\":\"img.jpg\",\"s\":\"small.jpg\"}}"),
                Timeline("video", "{\"src\":\"clip.mp4\"}"),
                Timeline("slideshow", "{\"slideshow\":[{\"src\":\"s1.jpg\"},{\"src\":\"img.jpg\"}]}"),
                Timeline("animation", "{\"src\":\"ani.gif\"}"),
                Timeline("video_program", "{\"videoprogram\":[{\"src\":\"vp1.mp4\"}]}"),
                Timeline("marquee", "{\"text\":\"hi\",\"fontObject\":{\"file\":\"font.ttf\"}}"),
                Timeline("message", "{\"text\":\"no font\"}"),
                Timeline("mixed_playlist", "{\"items\":[" +
                    "{\"type\":\"image\",\"src\":\"mp.jpg\"}," +
                    "{\"type\":\"video\",\"src\":\"mp.mp4\",\"config\":\"{\\\"players\\\":[\\\"player-1\\\"]}\"}," +
                    "{\"type\":\"video\",\"src\":\"other.mp4\",\"config\":\"{\\\"players\\\":[\\\"player-2\\\"]}\"}," +
                    "{\"type\":\"image\",\"src\":\"except.jpg\",\"config\":\"{\\\"except_players\\\":[\\\"player-1\\\"]}\"}," +
                    "{\"type\":\"website\",\"src\":\"http://page\"}]}"),
                Timeline("pdf", "{\"src\":\"doc.pdf\"}"),
                new JsonObject { { "jsondata", "{\"src\":\"none.jpg\"}" } });
            // This layout has both audios and audio_src; AllFiles expects a1.mp3 but not
            // ignored.mp3.
            var first = new JsonObject
            {
                { "audios", new JsonArray(new JsonPrimitive("a1.mp3")) },
                { "audio_src", "ignored.mp3" },
                { "inserted_audios", new JsonArray(new JsonObject { { "src", "ins.mp3" } }) },
                { "blocks", new JsonArray(new JsonObject { { "timelines", timelines } }) }
            };
            // With no audios here, the audio_src bg.mp3 is expected.
            var second = new JsonObject
            {
                { "audio_src", "bg.mp3" },
                { "blocks", new JsonArray() }
            };
            return new JsonObject { { "uuid", "camp-1" }, { "layouts", new JsonArray(first, second) } };
        }

        /// <summary>
        /// Each name appears once, in the order the forced test expects filesToDownload. img.jpg is
        /// used by both the image and the slideshow but is listed once.
        /// </summary>
        static readonly string[] AllFiles = { "a1.mp3", "ins.mp3", "img.jpg", "clip.mp4", "s1.jpg", "ani.gif", "vp1.mp4", "font.ttf", "mp.jpg", "mp.mp4", "doc.pdf", "bg.mp3" };

        /// <summary>
        /// xUnit builds a new instance for each test, so the static player is set to player-1
        /// before every test.
        /// </summary>
        public CampaignFileTests()
        {
            NorvaLixConfig.player = new Models.Binding.Player { uuid = "player-1" };
        }

        [Fact]
        public void ForcedCheckListsTheUncachedFilesWithTheirTypes()
        {
            var cached = new Dictionary<string, string> { { "clip.mp4", "clip.mp4" }, { "bg.mp3", "bg.mp3" } };

            // Forced check with two of the twelve files cached, and with no earlier types or
            // queue.
            CampaignFileResource result = ResourceFileHelper.checkCampaignFiles(Campaign(), cached, true, null, null, null);

            Assert.Equal("camp-1", result.campaign_uuid);
            // dictActiveFiles holds all twelve files, cached ones included.
            Assert.Equal(AllFiles.OrderBy(f => f), result.dictActiveFiles.Keys.OrderBy(f => f));
            var missing = AllFiles.Where(f => f != "clip.mp4" && f != "bg.mp3").ToList();
            // The ten uncached files, in AllFiles order.
            Assert.Equal(missing, result.filesToDownload);
            Assert.Equal(missing, result.fileList);
            // Only the uncached files get a type, so clip.mp4 and bg.mp3 are absent.
            Assert.Equal(new Dictionary<string, string>
            {
                { "a1.mp3", "audio" }, { "ins.mp3", "audio" }, { "img.jpg", "image" }, { "s1.jpg", "image" },
                { "ani.gif", "animation" }, { "vp1.mp4", "video" }, { "font.ttf", "font" }, { "mp.jpg", "image" },
                { "mp.mp4", "video" }, { "doc.pdf", "pdf" }
            }, result.dictTypeOfRemoteFiles);
        }

        [Fact]
        public void FileAlreadyQueuedByAnEarlierCampaignIsNotQueuedAgain()
        {
            // The types and queue stand for what an earlier campaign's check produced.
            var types = new Dictionary<string, string> { { "img.jpg", "image" } };
            var queue = new List<string> { "img.jpg" };

            CampaignFileResource result = ResourceFileHelper.checkCampaignFiles(Campaign(), new Dictionary<string, string>(), true, types, null, queue);

            Assert.Equal(1, result.filesToDownload.Count(f => f == "img.jpg"));
            Assert.Contains("img.jpg", result.fileList);
            // A count of 12 with img.jpg appearing once means that the campaign added its other
            // eleven files but no second img.jpg.
            Assert.Equal(AllFiles.Length, result.filesToDownload.Count);
        }

        [Fact]
        public void UnforcedCheckOnlyMarksTheActiveFiles()
        {
            NorvaLixConfig.addNewDownloadCache("img.jpg", "img.jpg");

            // Unforced check with only the campaign: every download list stays empty although
            // eleven files are uncached.
            CampaignFileResource result = ResourceFileHelper.checkCampaignFiles(Campaign());

            Assert.Empty(result.filesToDownload);
            Assert.Empty(result.fileList);
            Assert.Empty(result.dictTypeOfRemoteFiles);
            Assert.Equal(AllFiles.Length, result.dictActiveFiles.Count);
        }

        [Fact]
        public void DownloadSizesAreShownInTheLargestUnitUpToTerabytes()
        {
            // 1536 / 1024 = 1.5 KB. TB is the largest unit, so 2^50 / 2^40 = 1024 TB.
            Assert.Equal("1.5 KB", UtilityHelper.FormatBytes(1536));
            Assert.Equal("1024 TB", UtilityHelper.FormatBytes(1L << 50));
        }

        [Fact]
        public void DownloadStatusLogCountsTotalAndDownloadedFiles()
        {
            // The layout with both audios and audio_src counts only the audios.
            var log = FileDownloadStatusLog.getLogByCampaign(Campaign(), new List<string> { "a1.mp3", "img.jpg", "mp.mp4", "unused.jpg" });

            // img.jpg is used twice (image and slideshow) and counted each time.
            Assert.Equal(AllFiles.Length + 1, log.total_file);
            // Two ways of counting both give 4 here: a1.mp3, img.jpg twice and mp.mp4, or simply
            // the four names passed in. This assertion does not tell them apart.
            Assert.Equal(4, log.downloaded);
            // A null campaign gives a null log rather than an empty one.
            Assert.Null(FileDownloadStatusLog.getLogByCampaign(null, new List<string>()));
        }
    }
}
