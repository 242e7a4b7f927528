using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    /// <summary>
    /// 相对定量分析前期准备的原始数据
    /// </summary>
    public class RelativeAssayData
    {
        /// <summary>
        /// 获取 靶标
        /// </summary>
        public Assay Assay
        {
            get; private set;
        }

        /// <summary>
        /// 获取 相对定量分析前期准备的CT（循环阈值）值集合
        /// </summary>
        public CtWcResult[] WcResults
        {
            get; private set;
        }

        /// <summary>
        /// 相对定量分析前期准备的原始数据 构造函数
        /// </summary>
        /// <param name="assay">靶标</param>
        /// <param name="wcResults">相对定量分析前期准备的CT（循环阈值）值集合</param>
        public RelativeAssayData(Assay assay, CtWcResult[] wcResults)
        {
            this.Assay = assay;
            this.WcResults = wcResults;
        }
    }
}
