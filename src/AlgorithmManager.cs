/*
 * Keeps a registry of CT analysis algorithms by name, each paired with a factory that builds an
 * algorithm instance on request. The static Analysis property lazily creates a shared manager on
 * first read and registers three named CT algorithms, all with the same factory; its setter can
 * replace the shared instance. RunAlgorithm lazily creates a DefaultRunAlgorithm in the same way.
 * GetCtAlgorithm finds the registry entry by name and calls its factory, while GetAlgorithm
 * ignores the registry and wraps the reason in an AnalysisAlgorithmController.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PellaRa.LineGene.Algorithms.Commons;
using PellaRa.LineGene.Algorithms.Run;
using PellaRa.LineGene.Models;
using PellaRaInterface;

namespace PellaRa.LineGene.Algorithms
{
    /// <summary>
    /// 算法管理器
    /// </summary>
    public class AlgorithmManager : IAnalysisAlgorithmManagerEx, IAnalysisAlgorithmManager
    {
        // 这个地方不是线程安全的
        private static IAnalysisAlgorithmManager _algorithmManager = null;
        /// <summary>
        /// Shared run algorithm, null until RunAlgorithm is first read or assigned.
        /// </summary>
        private static IRunAlgorithm _runAlgorithm = null;

        public static IAnalysisAlgorithmManager Analysis
        {
            get
            {
                // Defaults are registered only when the field is null, so a manager assigned
                // through the setter is returned as is, without the three entries; assigning null
                // makes the next read build a fresh manager with defaults.
                if (_algorithmManager == null)
                {
                    _algorithmManager = new AlgorithmManager();

                    // The three entries share one factory, so they differ only in their info: the
                    // default allows editing baseline and threshold, Linreg only threshold, and
                    // MaxSecondDerivative neither flag is set here.
                    _algorithmManager.RegistryCtAlgorithm(new CtAnalysisAlgInfo(AlgorithmNames.Ct.Default)
                    {
                        CanEditBaseline = true,
                        CanEditThreshold = true,
                        
                        LocalizedName = I18nHelper.GetMessage($"CtAlgorithm.{AlgorithmNames.Ct.Default}")
                    }, GetDefaultCtAnalysisAlgorithm);
                    _algorithmManager.RegistryCtAlgorithm(new CtAnalysisAlgInfo(AlgorithmNames.Ct.MaxSecondDerivative)
                    {
                        LocalizedName = I18nHelper.GetMessage($"CtAlgorithm.{AlgorithmNames.Ct.MaxSecondDerivative}")
                    }, GetDefaultCtAnalysisAlgorithm);
                    _algorithmManager.RegistryCtAlgorithm(new CtAnalysisAlgInfo(AlgorithmNames.Ct.Linreg)
                    {
                        CanEditThreshold = true,

                        LocalizedName = I18nHelper.GetMessage($"CtAlgorithm.{AlgorithmNames.Ct.Linreg}")
                    }, 
                    GetDefaultCtAnalysisAlgorithm);
                }

                return _algorithmManager;
            }
            set { _algorithmManager = value; }
        }

        /// <summary>
        /// 创建默认的 CT 分析算法
        /// </summary>
        /// <param name="algInfo"></param>
        /// <returns></returns>
        private static IAnalysisAlgorithm GetDefaultCtAnalysisAlgorithm(CtAnalysisAlgInfo algInfo)
        {
            // algInfo is not read, so every registered name yields an identical new
            // CtAnalysisAlgorithm on each call.
            return new CtAnalysisAlgorithm();
        }

        /// <summary>
        /// 获取算法版本信息
        /// </summary>
        /// <returns></returns>
        public static string GetAlgVersion()
        {
            return PellaRaAlg.Version();
        }
        public static IRunAlgorithm RunAlgorithm
        {
            get
            {
                if (_runAlgorithm == null)
                {
                    _runAlgorithm = new DefaultRunAlgorithm();
                }

                return _runAlgorithm;
            }
            set { _runAlgorithm = value; }
        }

        /// <summary>
        /// 默认的 CT 算法名称。
        /// </summary>
        public static readonly string DefaultCtAlgorithmName = AlgorithmNames.Ct.Default;

        /// <summary>
        /// 算法信息
        /// </summary>
        private List<AnalysisAlgorithmInfo> _algorithms;

        /// <summary>
        /// 算法管理器构造函数
        /// </summary>
        public AlgorithmManager()
        {
            _algorithms = new List<AnalysisAlgorithmInfo>();
        }

        /// <summary>
        /// 获取算法管理器中所有算法信息
        /// </summary>
        /// <returns></returns>
        public CtAnalysisAlgInfo[] GetCtAlgorithmInfos()
        {
            // Infos come back in registration order, in a new array on each call.
            return _algorithms.Select(x => x.AlgInfo).ToArray();
        }

        /// <summary>
        /// 向算法管理器注册算法
        /// </summary>
        /// <param name="algInfo"></param>
        /// <param name="algorithmProvider"></param>
        public void RegistryCtAlgorithm(CtAnalysisAlgInfo algInfo, Func<CtAnalysisAlgInfo, IAnalysisAlgorithm> algorithmProvider)
        {
            // Names are compared with string ==, which is case-sensitive; a duplicate throws
            // before anything is added, so the registry stays unchanged.
            if (_algorithms.Any(x => x.AlgInfo.Name == algInfo.Name))
            {
                throw new Exception($"Ct Algorithm(name={algInfo.Name}) has been registered.");
            }

            _algorithms.Add(new AnalysisAlgorithmInfo(algInfo, algorithmProvider));
        }

        /// <summary>
        /// 获取分析原则下详细分析算法
        /// </summary>
        /// <param name="reason"></param>
        /// <returns></returns>
        public IAnalysisAlgorithm GetAlgorithm(AnalysisReason reason)
        {
            // The registry is not consulted here; each call returns a new controller for the given
            // reason.
            return new AnalysisAlgorithmController(reason);
        }
        
        public IAnalysisAlgorithm GetCtAlgorithm(string algorithmName)
        {
            // Registration rejects duplicate names, so at most one entry can match; an unknown
            // name falls through to the exception.
            var algInfo = _algorithms.Where(x => x.AlgInfo.Name == algorithmName).FirstOrDefault();
            if (algInfo != null)
            {
                // The factory runs on every lookup, so callers get a new instance each time rather
                // than a shared one.
                return algInfo.AlgorithmProvider(algInfo.AlgInfo);
            }

            throw new Exception($"Not found ct algorithm(name={algorithmName}).");
        }
    }
}
