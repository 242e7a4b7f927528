/*
 * Checks that the built-in Ct algorithms are listed with their display names and edit flags, that
 * a registered provider runs for its name, and that repeated or unknown names throw.
 */
using System;
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// J5: the Ct algorithm registry.
    /// </summary>
    public class AlgorithmRegistryTests
    {
        /// <summary>
        /// Does no analysis; it only keeps the experiment it was given, so the test can see which
        /// provider ran.
        /// </summary>
        private class RecordingAlgorithm : IAnalysisAlgorithm
        {
            public Experiment Executed;

            public void Execute(Experiment exper)
            {
                Executed = exper;
            }
        }

        /// <summary>
        /// Two wells, only well 0 with a task, 30 cycles amplifying around cycle 20; only the
        /// algorithm name changes between calls.
        /// </summary>
        private static Experiment CreateQuantExperiment(string algorithmName)
        {
            var exper = new Experiment(2);
            var detector = TestExperiments.AddDetector(exper, "GAPDH", new Dye("FAM", 1));
            TestExperiments.AddTask(exper, 0, detector, AssayTaskType.Unknown);
            TestExperiments.AddCycling(exper, 30, (ch, well, cycle) => TestExperiments.Amplification(cycle, 20));
            exper.Analysis.Setting.CtSetting.AlgorithmName = algorithmName;
            return exper;
        }

        [Fact]
        public void BuiltInAlgorithmsAreListedWithLocalizedNamesAndEditFlags()
        {
            var infos = AlgorithmManager.Analysis.GetCtAlgorithmInfos();

            // Where keeps the registry's order, so the assertion also checks the order in which
            // the three are listed.
            var builtIn = infos.Where(x => x.Name == "Default" || x.Name == "MaxSecondDerivative" || x.Name == "Linreg")
                .Select(x => $"{x.Name}:{x.LocalizedName}:{x.CanEditBaseline}:{x.CanEditThreshold}");
            Assert.Equal(new[]
            {
                "Default:Default:True:True",
                "MaxSecondDerivative:Maximum second derivative:False:False",
                "Linreg:Linear regression:False:True"
            }, builtIn);
            Assert.False(string.IsNullOrEmpty(AlgorithmManager.GetAlgVersion()));
        }

        [Fact]
        public void RegisteredProviderRunsForItsNameAndUnknownOrDuplicateNamesThrow()
        {
            // The registry keeps names across calls, as the duplicate check below shows, so a
            // fresh GUID keeps this name from clashing within the process.
            var name = "Recording-" + Guid.NewGuid();
            var algorithm = new RecordingAlgorithm();
            AlgorithmManager.Analysis.RegistryCtAlgorithm(new CtAnalysisAlgInfo(name), info => algorithm);
            var exper = CreateQuantExperiment(name);

            AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.None).Execute(exper);

            Assert.Same(exper, algorithm.Executed);
            // Assert.Throws<Exception> in xUnit demands exactly System.Exception. GetAlgorithm
            // takes no name, so the unknown name is met only when Execute reads the experiment's
            // AlgorithmName.
            Assert.Throws<Exception>(() => AlgorithmManager.Analysis.RegistryCtAlgorithm(new CtAnalysisAlgInfo(name), info => algorithm));
            Assert.Throws<Exception>(() => AlgorithmManager.Analysis.GetAlgorithm(AnalysisReason.None).Execute(CreateQuantExperiment("Unknown")));
        }
    }
}
