/*
 * Runs the compiled formula DLL's methods by name. On first use it loads the DLL from its bytes
 * and creates one instance of the year's FormulaCSRun type. It also builds a fast-invoke delegate
 * for each method the first time that method is called. The instance and the delegate cache are
 * shared state, guarded by one lock. UnLoad clears both, so the next RunFormula call loads the DLL
 * again.
 */
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 运行编译好的公式DLL中的公式，每个方法只绑定一次
    /// </summary>
    public class FormulaCSRunManager
    {
        private static readonly FormulaCSRunManager _instance = new FormulaCSRunManager();
        private readonly object _padlock = new object();

        private object _formulaCSRun;
        private Dictionary<string, ModelFormulaCSRun> _methods = new Dictionary<string, ModelFormulaCSRun>();

        public static FormulaCSRunManager Instance
        {
            get { return _instance; }
        }

        /// <summary>
        /// 运行公式对应的方法，第一次运行时加载公式DLL
        /// </summary>
        public object RunFormula(string methodName, object[] args)
        {
            object formulaCSRun;
            ModelFormulaCSRun run;
            lock (_padlock)
            {
                if (_formulaCSRun == null)
                {
                    // 从字节加载，文件不被占用，重新编译时可以覆盖
                    Assembly assembly = Assembly.Load(File.ReadAllBytes(JTableFormulaQueue.Instance.DllFilename));
                    // The type name comes from the current year; for example, year 2020 gives
                    // "Beldevo.Year_2020_Rep.Run.FormulaCSRun".
                    _formulaCSRun = assembly.CreateInstance(string.Format("Beldevo.Year_{0}_Rep.Run.FormulaCSRun", UserContext.Instance.CurrentYear));
                }
                // The instance is read under the lock, so this call still has an instance even if
                // UnLoad clears the field before the invoke.
                formulaCSRun = _formulaCSRun;
                if (!_methods.TryGetValue(methodName, out run))
                {
                    MethodInfo methodInfo = formulaCSRun.GetType().GetMethod(methodName);
                    run = new ModelFormulaCSRun { MethodInfo = methodInfo, FastInvokeHandler = new DynamicMethodExecutor(methodInfo).Execute };
                    _methods.Add(methodName, run);
                }
            }
            // The invoke runs outside the lock, so several formulas can run at the same time.
            return run.FastInvokeHandler(formulaCSRun, args);
        }

        /// <summary>
        /// 卸载公式，下次运行时加载新编译的DLL
        /// </summary>
        public void UnLoad()
        {
            lock (_padlock)
            {
                _formulaCSRun = null;
                _methods = new Dictionary<string, ModelFormulaCSRun>();
            }
        }
    }
}
