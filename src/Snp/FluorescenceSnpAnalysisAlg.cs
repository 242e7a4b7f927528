/*
 * Calls genotypes for one detector from end-point fluorescence, treating each well's X and Y
 * intensities as a point and classifying it by the slope of the line from the origin. The public
 * Execute first marks every well Unknown. It stops early when the chosen cycle is below 5, or when
 * X or Y never exceeds 300 in any well. It then marks wells with both intensities at or below 150
 * as NoDetected and passes the rest to the private Execute.
 */
namespace PellaRa.LineGene.Algorithms.Snp
{
    using System;
    using System.Linq;
    using PellaRa.LineGene.Models;

    /// <summary>
    /// 荧光值分型算法。AxCt荧光值由Y轴(HEX)与X轴(FAM\MGB)组成
    /// </summary>
    class FluorescenceSnpAnalysisAlg
    {
        public struct Settings
        {
            public static readonly double HomozygoteAngle = 22;
            public static readonly double HeterozygoteAngle = 30;

            /// <summary>
            /// 最小扩增循环
            /// </summary>
            public static readonly int MinCycle = 5;
            /// <summary>
            /// 坐标原点荧光差，坐标原点距离荧光值小于150则为 NTC (snp calls = 4 )
            /// </summary>
            public static readonly int MinFluorescence = 150;
            /// <summary>
            /// 扩增荧光
            /// </summary>
            public static readonly int StartAnalysisFluorescence = 300;
        }


        public void Execute(ISnpAnalyzedTarget target)
        {
            foreach (var result in target.SnpResult.WdResults)
            {
                result.Genotype = SnpGenotype.Unknown;
            }

            if (target.SnpSetting.CycleIndex < Settings.MinCycle)
                return;

            if (target.SnpResult.WdResults.Any(x => x.Data[0] > Settings.StartAnalysisFluorescence) == false
                || target.SnpResult.WdResults.Any(x => x.Data[1] > Settings.StartAnalysisFluorescence) == false)
                return;

            // At least one well passed the 300 check, so this set is never empty and the Max calls
            // below always have data.
            var availResults = target.SnpResult.WdResults.Where(x => x.Data[0] > Settings.MinFluorescence
                || x.Data[1] > Settings.MinFluorescence).ToArray();

            foreach (var result in target.SnpResult.WdResults)
            {
                if (!availResults.Any(x => object.ReferenceEquals(x, result)))
                {
                    result.Genotype = SnpGenotype.NoDetected;
                }
            }

            Execute(availResults);
        }

        private void Execute(SnpWdResult[] results)
        {
            var maxX = results.Max(x => x.Data[0]);
            var maxY = results.Max(y => y.Data[1]);
            // The inner angle is 22 + (90 - 44 - 30) / 2 = 30. Slopes below tan 22° are X
            // homozygotes and those above tan 68° are Y homozygotes. Slopes between tan 30° and
            // tan 60° are heterozygotes, and the 22–30° and 60–68° bands stay Unknown.
            var innerAngle = Settings.HomozygoteAngle + (90 - Settings.HomozygoteAngle * 2 - Settings.HeterozygoteAngle) / 2;
            var tanOutX = Math.Tan(Settings.HomozygoteAngle * Math.PI / 180);
            var tanOutY = Math.Tan((90 - Settings.HomozygoteAngle) * Math.PI / 180);
            var tanInX = Math.Tan(innerAngle * Math.PI / 180);
            var tanInY = Math.Tan((innerAngle + Settings.HeterozygoteAngle) * Math.PI / 180);
            //乘以一个系数，使其坐标系变化.
            var baseValue = Math.Max(1000, maxY) / Math.Max(1000, maxX);
            tanOutX *= baseValue;
            tanOutY *= baseValue;
            tanInX *= baseValue;
            tanInY *= baseValue;

            //分型.
            foreach (var result in results)
            {
                //如果X周数据较小，则为Homozygote Y Call.
                if (result.Data[0] < Settings.MinFluorescence)
                {
                    result.Genotype = SnpGenotype.HomozygoteYCall;
                    continue;
                }

                //如果Y轴数据较小，则为Homozygote X Call.
                if (result.Data[1] < Settings.MinFluorescence)
                {
                    result.Genotype = SnpGenotype.HomozygoteXCall;
                    continue;
                }

                // X is at least 150 here, so the ratio is always finite.
                var k = result.Data[1] / result.Data[0];
                if (k < tanOutX)
                {
                    result.Genotype = SnpGenotype.HomozygoteXCall;
                }
                else if (k > tanOutY)
                {
                    result.Genotype = SnpGenotype.HomozygoteYCall;
                }
                else if (k > tanInX && k < tanInY)
                {
                    result.Genotype = SnpGenotype.Heterozygote;
                }
                else
                {
                    // 未知.
                }
            }
        }
    }
}
