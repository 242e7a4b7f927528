/*
 * Tests two run-time computations. One reduces raw fluorescence samples to one intensity per well,
 * which depends on the global AppConsts.InstrumentVersion. The other expands a run program into
 * timed units and estimates the total run time. The version is restored in finally so other tests
 * see the value they started with.
 */
using System.Linq;
using PellaRa.LineGene.Algorithms;
using PellaRa.LineGene.Models;
using Xunit;

namespace LineGene.Algorithms.Tests
{
    /// <summary>
    /// J11: raw-signal reduction during a run; J12: run-program expansion and run-time estimate.
    /// </summary>
    public class RunTests
    {
        [Fact]
        public void RawSamplesReduceToOneIntensityPerWell()
        {
            // Two wells of AppConsts.RawFlrCount samples each, and two leftover values.
            var well0 = new double[] { 3, 2500, 1000, 1002, 998, 1001, 999, 5000 };
            var well1 = new double[] { 1, 400, 500, 502, 498, 501, 499, 0 };
            // 16 samples make two wells of 8; the two trailing 7s do not form a full well and give
            // no intensity.
            var flrs = new RunChannelFlr { Flrs = well0.Concat(well1).Concat(new double[] { 7, 7 }).ToArray() };
            int version = AppConsts.InstrumentVersion;
            try
            {
                // On version 4 the expected values equal the first sample times 10000 plus the
                // second: 3 * 10000 + 2500 = 32500 and 1 * 10000 + 400 = 10400.
                AppConsts.InstrumentVersion = 4;
                Assert.Equal(new double[] { 32500, 10400 }, AlgorithmManager.RunAlgorithm.Execute(flrs));

                // On version 3 each well's intensity is expected near its middle samples: about
                // 1000 for well 0 and 400 to 510 for well 1, not pulled toward 2500 or 5000.
                AppConsts.InstrumentVersion = 3;
                var intensities = AlgorithmManager.RunAlgorithm.Execute(flrs);
                Assert.Equal(2, intensities.Length);
                Assert.InRange(intensities[0], 990, 1010);
                Assert.InRange(intensities[1], 400, 510);
            }
            finally
            {
                AppConsts.InstrumentVersion = version;
            }
        }

        [Fact]
        public void ProgramExpandsIntoTimedUnits()
        {
            var program = new RunProgram();
            var cycling = new RunStage { StageType = RunStageType.Normal, CycleCount = 2 };
            cycling.Steps.Add(new RunStep { TargetTemp = 95, HoldingSeconds = 10, RampRate = 2 });
            cycling.Steps.Add(new RunStep { TargetTemp = 60, HoldingSeconds = 20, RampRate = 2, IsScan = true });
            // Extension step: one degree more per cycle after cycle 0, up to 71.
            cycling.Steps.Add(new RunStep { TargetTemp = 70, HoldingSeconds = 5, RampRate = 2, ExtionTargetTemp = 71, ExtionBeginCycle = 0, StepTemp = 1 });
            var melt = new RunStage { StageType = RunStageType.Melting, StepTempStat = true, StepHoldingSeconds = 5 };
            melt.Steps.Add(new RunStep { TargetTemp = 62, RampRate = 2, StepTemp = 1, IsDissociation = true, IsScan = true });
            var hold = new RunStage { StageType = RunStageType.Infinite };
            hold.Steps.Add(new RunStep { TargetTemp = 4, RampRate = 2 });
            program.Stages.AddRange(new[] { cycling, melt, hold });

            // Stages, cycles and melt steps are flattened into one unit per target temperature, in
            // run order.
            var units = RunUnitExtender.Extend(program);

            // Cycle 0 holds the extension step at 70 and cycle 1 at 71, since the rise starts
            // after ExtionBeginCycle 0 and stops at 71. The melt then runs from 71 down to 62 in
            // 1-degree steps (10 melting units), and the hold at 4 ends the list.
            Assert.Equal(new double[] { 95, 60, 70, 95, 60, 71, 71, 70, 69, 68, 67, 66, 65, 64, 63, 62, 4 }, units.Select(x => x.TargetTemp));
            Assert.Equal(10, units.Count(x => x.IsMelting));
            Assert.True(units.Last().IsInfinite);
            Assert.Equal(38, units[0].RampSeconds);
            // Cycling: 58 + 50.5 + 23 + 35.5 + 50.5 + 23.5, melt: 8 + 9 * 8.5; the infinite hold is left out.
            Assert.Equal(325, RunUnitExtender.GetTotalRunSeconds(units, 2, new RunUnitInfo { TargetTemp = 25 }));
            // Three channels need 16.5 s of scanning: each 5 s melt hold (+10 s) gets 1.5 s more.
            Assert.Equal(340, RunUnitExtender.GetTotalRunSeconds(units, 3, new RunUnitInfo { TargetTemp = 25 }));
        }
    }
}
