/*
 * Checks helper behaviour with xUnit facts that share one Site fixture from the "Site" collection:
 * quote doubling, null-tolerant date and integer checks, and one-line log entries from error.
 */
using System;
using System.Linq;
using Xunit;

namespace DataBase.Tests
{
    [Collection("Site")]
    public class UtilsTests
    {
        private Site site;

        public UtilsTests(Site site)
        {
            this.site = site;
        }

        [Fact]
        public void CheckStrDoublesQuotesAndGivesEmptyForNull()
        {
            Assert.Equal("it''s", utils.CheckStr("it's"));
            Assert.Equal("", utils.CheckStr(null));
        }

        [Fact]
        public void IsDateAndIsInt32FollowConvert()
        {
            Assert.True(utils.IsDate(null));
            Assert.True(utils.IsDate("2024-01-02"));
            Assert.False(utils.IsDate("no date"));
            Assert.True(utils.IsInt32(null));
            Assert.True(utils.IsInt32("42"));
            // This value is numeric but above Int32.MaxValue (2147483647), so it must be rejected.
            Assert.False(utils.IsInt32("3000000000"));
        }

        [Fact]
        public void ErrorAppendsEachMessageAsOneLineToTodaysLog()
        {
            site.Request();
            new error("first" + Environment.NewLine + "line");
            new error("second");
            // Only the last two log entries are compared, so earlier lines do not matter; the
            // newline in the first message is expected as a space.
            Assert.Equal(new[] { "first line", "second" }, site.Log().Skip(site.Log().Length - 2));
        }
    }
}
