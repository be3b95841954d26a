using SOLRETOR;
using Xunit;

namespace Tests
{
    public class ResourceCheckTests
    {
        [Fact]
        public void EnoughOnlyWhenEveryResourceIsEnough()
        {
            Assert.True(new EnoughResourcesCheckResult(true));
            Assert.False(new EnoughResourcesCheckResult());
            EnoughResourcesCheckResult oneShort = new EnoughResourcesCheckResult(true);
            oneShort.metals = false;
            Assert.False(oneShort);
        }
    }
}
