using System.Linq;
using NorvaLix.Models;
using Xunit;

namespace NorvaLix.Tests
{
    public class AdsDisplayReportTests : TestFolder
    {
        [Fact]
        public void InsertedRowsAreReadBackAndRemovedUpToAnId()
        {
            AdsDisplayReport.insert(new AdsDisplayReport("ad-1", "First", 1000, 6000, 5));
            AdsDisplayReport.insert(new AdsDisplayReport("ad-2", "Second", 6000, 16000, 10));
            AdsDisplayReport.insert(new AdsDisplayReport("ad-3", "Third", 16000, 17000, 1));

            var rows = AdsDisplayReport.GetAllReports().Cast<AdsDisplayReport>().ToList();
            Assert.Equal(new[] { "ad-1", "ad-2", "ad-3" }, rows.Select(r => r.ad_uuid));
            var second = rows[1];
            Assert.Equal("Second", second.ad_name);
            Assert.Equal(6000, second.display_start);
            Assert.Equal(16000, second.display_end);
            Assert.Equal(10, second.duration);

            AdsDisplayReport.removeCurrentAndBefore(second.id);

            Assert.Equal(new[] { "ad-3" }, AdsDisplayReport.GetAllReports().Cast<AdsDisplayReport>().Select(r => r.ad_uuid));
        }
    }
}
