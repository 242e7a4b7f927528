/*
 * Holds one expanded run unit: its stage, step and cycle position, start and target temperatures,
 * holding time, ramp rate and time, and its scan, melting and infinite flags.
 */
using System.Text;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms
{
    public class RunUnitInfo
    {
        public int Stage { get; set; }
        public int Step { get; set; }
        public int Cycle { get; set; }
        public bool IsScan { get; set; }
        /// <summary>
        /// 升温开始温度
        /// </summary>
        public double StartTemp { get; set; }
        /// <summary>
        /// 本阶段需要达到的温度.
        /// </summary>
        public double TargetTemp { get; set; }
        /// <summary>
        /// 温度停留时间，不包括过渡时间和信号采集时间
        /// </summary>
        public int HoldingSeconds { get; set; }
        /// <summary>
        /// 过渡温度需要的升温速率
        /// </summary>
        public double RampRate { get; set; }
        /// <summary>
        /// 过渡温度需要的时间.
        /// </summary>
        public double RampSeconds { get; set; }
        /// <summary>
        /// 本阶段是否属于熔解阶段.
        /// </summary>
        public bool IsMelting { get; set; }
        /// <summary>
        /// 是否是无穷时间步骤.
        /// </summary>
        public bool IsInfinite { get; set; }
        /// <summary>
        /// MemberwiseClone gives a fully independent copy, because every property is an int, double
        /// or bool.
        /// </summary>
        public RunUnitInfo DeepClone()
        {
            return (RunUnitInfo)this.MemberwiseClone();
        }
        /// <summary>
        /// Writes every property as comma-separated name=value pairs. Ramp rate and ramp seconds
        /// get at most two decimals, and the integer holding seconds prints as a plain number.
        /// </summary>
        public override string ToString()
        {
            StringBuilder sb = new StringBuilder();
            sb.AppendFormat("Stage={0},", Stage);
            sb.AppendFormat("Step={0},", Step);
            sb.AppendFormat("Cycle={0},", Cycle);
            sb.AppendFormat("IsScan={0},", IsScan);
            sb.AppendFormat("StartTemp={0},", StartTemp);
            sb.AppendFormat("TargetTemp={0},", TargetTemp);
            sb.AppendFormat("RampRate={0:0.##},", RampRate);
            sb.AppendFormat("HoldingSeconds={0:0.##},", HoldingSeconds);
            sb.AppendFormat("RampSeconds={0:0.##},", RampSeconds);
            sb.AppendFormat("IsMelting={0},", IsMelting);
            sb.AppendFormat("IsInfinite={0}", IsInfinite);
            return sb.ToString();
        }
    }
}
