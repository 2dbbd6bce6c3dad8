/*
 * Holds a process-wide list of ModelValidtip results, so callers can gather check outcomes and
 * later empty them.
 */
using Beldevo.Year_2020_Rep.Model;
using log4net;
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.FormulaService.FormulaService
{
    /// <summary>
    /// 临时保存数据校验的结果.主要是保存CS用
    /// </summary>
    public class ValidateTempCheckDatas
    {
        private static readonly object _padlock = new object();

        private static ValidateTempCheckDatas _instance;

        private ILog log = LogManager.GetLogger("ValidateTempCheckDatas");

        public List<ModelValidtip> ModelModelValidtipList { get; set; }

        public static ValidateTempCheckDatas Instance
        {
            get
            {
                // Double-checked locking: the outer test skips the lock once the instance exists.
                // The inner test stops two threads that both saw null from each creating an
                // instance.
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new ValidateTempCheckDatas();
                        }
                    }
                }
                return _instance;
            }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="ValidateTempCheckDatas"/> class.
        /// </summary>
        public ValidateTempCheckDatas()
        {
            // The constructor is public, so instances created directly get lists separate from the
            // one behind Instance.
            ModelModelValidtipList = new List<ModelValidtip>();
        }

        /// <summary>
        /// Empties the shared list in place, so references to ModelModelValidtipList held elsewhere
        /// also see it empty.
        /// </summary>
        public void Clear()
        {
            ModelModelValidtipList.Clear();
        }
    }
}
