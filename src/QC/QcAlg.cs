/*
 * Applies quality-control rules to quantification results and reports, per rule and assay, the
 * wells that break the rule. Execute runs every rule, and ExecuteRule stores the experiment and
 * setting in fields that ProcessCtRule reads. Because of that, ExecuteRule must run before a rule
 * is processed. Only the four Ct-based rule ids produce results; any other id yields null and is
 * dropped.
 */
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Models;

namespace PellaRa.LineGene.Algorithms.QC
{
	public class QcAlg
	{
		private Experiment _exper;
		private QcSetting _qcSetting;

		public List<QcRuleResult> Execute(Experiment exper, QcSetting qcSetting)
		{
			List<QcRuleResult> results = new List<QcRuleResult>();

			if (exper.HasQuanResult() == true)
			{
				foreach (QcRule qcRule in qcSetting.Rules)
				{
					List<QcRuleResult> ruleResults = this.ExecuteRule(exper, qcSetting, qcRule);

					if (ruleResults != null)
					{
						results.AddRange(ruleResults);
					}
				}
			}

			return results;
		}

		/// <summary>
		/// Returns null for a disabled rule and an empty list when there is no quantification
		/// result; assays whose rule result has no wells are left out.
		/// </summary>
		public List<QcRuleResult> ExecuteRule(Experiment exper, QcSetting qcSetting, QcRule rule)
		{
			if (!rule.IsUsed)
			{
				return null;
			}

			_exper = exper;
			_qcSetting = qcSetting;

			List<QcRuleResult> results = new List<QcRuleResult>();
			if (exper.HasQuanResult() == true)
			{
				List<Assay> assays = exper.GetPlateUsedAssays();
				foreach (Assay assay in assays)
				{
					QcRuleResult ruleResult = ProcessRule(rule, assay);
					if (ruleResult != null && ruleResult.Wells.Count > 0)
					{
						results.Add(ruleResult);
					}
				}
			}

			return results;
		}

		private QcRuleResult ProcessRule(QcRule rule, Assay assay)
		{
			if (rule.RuleId == KnownQcRules.NcAmp ||
			    rule.RuleId == KnownQcRules.PcNoAmp ||
			    rule.RuleId == KnownQcRules.UnkNoAmp ||
			    rule.RuleId == KnownQcRules.StdNoAmp)
			{
				// NcAmp flags negative-control wells whose Ct is below the rule value; the three
				// NoAmp rules flag positive-control, unknown and standard wells whose Ct is above
				// it.
				bool ctIsLessThan = true;
				AssayTaskType taskType = AssayTaskType.Unknown;
				if (rule.RuleId == KnownQcRules.NcAmp)
				{
					ctIsLessThan = true;
					taskType = AssayTaskType.Nc;
				}
				else if (rule.RuleId == KnownQcRules.PcNoAmp)
				{
					ctIsLessThan = false;
					taskType = AssayTaskType.Pc;
				}
				else if (rule.RuleId == KnownQcRules.UnkNoAmp)
				{
					ctIsLessThan = false;
					taskType = AssayTaskType.Unknown;
				}
				else if (rule.RuleId == KnownQcRules.StdNoAmp)
				{
					ctIsLessThan = false;
					taskType = AssayTaskType.Standard;
				}

				List<int> wells = this.ProcessCtRule(assay, taskType, ctIsLessThan, rule.Value);
				if (wells.Count > 0)
				{
					return new QcRuleResult
					{
						RuleId = rule.RuleId,
						Assay = assay,
						Wells = wells
					};
				}
			}

			return null;
		}

		private List<int> ProcessCtRule(Assay assay, AssayTaskType taskType, bool isLessThan, double ctValue)
		{
			List<int> wells = new List<int>();
			foreach (CtWcResult wcResult in this._exper.Analysis.Result.WcResults)
			{
				Well well = this._exper.Plate.Wells[wcResult.WellIndex];
                // The well's first assay task on the result's channel decides the task type and
                // assay; results with no such task are ignored.
                AssayTask assayTask = well.FindAssayTasks(x => x.ChannelIndex == wcResult.ChannelIndex).FirstOrDefault();
				if (assayTask != null)
				{
					if (assayTask.TaskType == taskType && assayTask.Assay == assay)
					{
						double ct = wcResult.Ct;

						// A Ct of 1 or less is treated as no amplification and becomes
						// double.MaxValue, so with a rule value of 35 the NoAmp rules flag it but
						// NcAmp never does.
						if (ct <= 1)
						{
							ct = double.MaxValue;
						}

						if (isLessThan == true)
						{
							if (ct < ctValue)
							{
								wells.Add(wcResult.WellIndex);
							}
						}
						else
						{
							if (ct > ctValue)
							{
								wells.Add(wcResult.WellIndex);
							}
						}
					}
				}
			}

			return wells;
		}
	}
}
