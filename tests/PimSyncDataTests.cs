using DeviceSync.PimSync;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// The matching rule of the PIM work rows: an id that is set must agree, an empty one matches any.
    /// </summary>
    public class PimSyncDataTests
    {
        [Fact]
        public void EqualsMatchesSetIdsAndTreatsEmptyIdsAsWildcards()
        {
            var full = new PimSyncData { LeftId = "L1", RightId = "R1" };

            Assert.True(full.Equals(new PimSyncData { LeftId = "L1", RightId = "R1" }));
            Assert.False(full.Equals(new PimSyncData { LeftId = "L1", RightId = "R2" }));
            Assert.False(full.Equals(null));
            Assert.True(new PimSyncData { RightId = "R1" }.Equals(full));
            Assert.False(full.Equals(new PimSyncData { RightId = "R1" }));
            Assert.Equal(full.GetHashCode(), new PimSyncData { LeftId = "L1", RightId = "R1" }.GetHashCode());
        }

        [Fact]
        public void ExecutorComparerFollowsTheMatchingRule()
        {
            var comparer = new PimSyncExecutor().Comparer;
            var full = new PimSyncData { LeftId = "L1", RightId = "R1" };

            Assert.True(comparer.Equals(full, new PimSyncData { LeftId = "L1", RightId = "R1" }));
            Assert.False(comparer.Equals(full, new PimSyncData { LeftId = "L2", RightId = "R2" }));
        }
    }
}
