using System.Collections.Generic;

namespace PellaRa.LineGene.Models
{
    public enum KnownQcRules
    {
        /// <summary>
        /// A negative control amplified: its Ct is below the rule value.
        /// </summary>
        NcAmp,

        PcNoAmp,

        UnkNoAmp,

        StdNoAmp
    }

    public class QcSetting
    {
        public QcSetting()
        {
            Rules = new List<QcRule>();
        }

        public List<QcRule> Rules { get; private set; }
    }

    public class QcRule
    {
        public KnownQcRules RuleId { get; set; }

        public bool IsUsed { get; set; }

        /// <summary>
        /// The Ct limit of the rule.
        /// </summary>
        public double Value { get; set; }
    }

    /// <summary>
    /// The wells of one assay that break a rule.
    /// </summary>
    public class QcRuleResult
    {
        public KnownQcRules RuleId { get; set; }

        public Assay Assay { get; set; }

        public List<int> Wells { get; set; }
    }
}
