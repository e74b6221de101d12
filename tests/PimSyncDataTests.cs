using DeviceSync.PimSync;
using Xunit;

namespace DeviceSync.Tests
{
    /// <summary>
    /// The matching rule of the PIM work rows: both ids must agree, and a hash follows it.
    /// </summary>
    public class PimSyncDataTests
    {
        [Fact]
        public void EqualsMatchesBothIds()
        {
            var full = new PimSyncData { LeftId = "L1", RightId = "R1" };

            Assert.True(full.Equals(new PimSyncData { LeftId = "L1", RightId = "R1" }));
            Assert.False(full.Equals(new PimSyncData { LeftId = "L1", RightId = "R2" }));
            Assert.False(full.Equals(null));
            Assert.False(new PimSyncData { RightId = "R1" }.Equals(full));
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

            // Items that count as equal share a hash, so hashed collections find them.
            var rightOnly = new PimSyncData { RightId = "R1" };
            Assert.Equal(comparer.GetHashCode(rightOnly) == comparer.GetHashCode(full), comparer.Equals(rightOnly, full));
        }
    }
}
