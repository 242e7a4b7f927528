using PellaRa.LineGene.Algorithms;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    public class SmokeTest
    {
        [Fact]
        public void VersionIsReported()
        {
            Assert.False(string.IsNullOrEmpty(AlgorithmManager.GetAlgVersion()));
        }
    }
}
