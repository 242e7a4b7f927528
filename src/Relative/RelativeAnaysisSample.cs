using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.Relative
{
    /// <summary>
    /// 相对数据来自一个样品的GOI&HKG的Ct值集合定义
    /// </summary>
    public class RelativeAnaysisSample
    {
        /// <summary>
        /// 获取样品ID
        /// </summary>
        public string SampleId { get; private set; }

        /// <summary>
        /// 获取 是否标准品
        /// </summary>
        public bool IsStandardComparison { get; private set; }

        /// <summary>
        /// 获取计算时所需的数据
        /// </summary>
        public RelativeAssayData[] Datas { get; private set; }

        /// <summary>
        /// 样品 构造函数
        /// </summary>
        /// <param name="sampleId">样品ID</param>
        /// <param name="datas">相对定量分析前期准备的原始数据</param>
        /// <param name="standardComparison">是否标准品</param>
        public RelativeAnaysisSample(string sampleId, RelativeAssayData[] datas, bool standardComparison)
        {
            // The datas array is stored as given, so later changes to it show through this sample.
            this.SampleId = sampleId;
            this.Datas = datas;
            this.IsStandardComparison = standardComparison;
        }
    }
}
