/*
 * Keeps one shared list of formula items, loaded from two XML files under the current year's
 * configuration folder, and writes it back split by the SFZDY value. The constructor loads both
 * files through the formula data-access object and calls InitialData on each item. Edits are saved
 * by SaveFormulas, and SaveCs also writes the whole list as a C# source file. Lookups by a list of
 * table names are cached in a dictionary that SaveFormulas resets. The CanRun flag on each item
 * decides which formula IDs GetRunIdS joins into a quoted list.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.FormulaDal;
using Beldevo.Year_2020_Rep.Configuration;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Text;
using log4net;
using GemBox.Spreadsheet;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 公式队列
    /// </summary>
    public class JTableFormulaQueue : IDisposable
    {
        /// <summary>
        /// Backing list for ModelFormulaItemCollection, ordered with Formula.xml items before
        /// FormulaCustom.xml items; Dispose sets it to null.
        /// </summary>
        ObservableCollection<ModelFormulaItem> _modelFormulaItemCollection;

        /// <summary>
        /// Loading happens here, so the first read of Instance does the file reads; if LoadFromFile
        /// throws, the exception leaves the constructor, _instance stays null and the next read of
        /// Instance tries again.
        /// </summary>
        public JTableFormulaQueue()
        {
            InitialData();
        }

        log4net.ILog log = log4net.LogManager.GetLogger("JTableFormulaQueue");
        public string AppPath
        {
            get
            {
                return AppDomain.CurrentDomain.BaseDirectory;
            }
        }
        
        public string CsFilename
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FormulaCSTemplate.CsFileName);
            }
        }
        public string DllFilename
        {
            get
            {
                return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, FormulaCSTemplate.DllFileName);
            }
        }
       
        /// <summary>
        /// Both file paths are rebuilt from UserContext on every access, so a change of the current
        /// year configuration path changes which files are read and written.
        /// </summary>
        public string FormulaFileName
        {
            get
            {
                return Path.Combine(Beldevo.Year_2020_Rep.Configuration.UserContext.Instance.CurrentYearConfigPath, "Formula", "Formula.xml");
            }
        }

        public string FormulaCustomFileName
        {
            get
            {
                return Path.Combine(Beldevo.Year_2020_Rep.Configuration.UserContext.Instance.CurrentYearConfigPath, "Formula", "FormulaCustom.xml");
            }
        }

        static JTableFormulaQueue _instance;
        private static readonly object _padlock = new object();
        /// <summary>
        /// Double-checked lock around lazy creation; the same _padlock also guards the table-name
        /// cache.
        /// </summary>
        public static JTableFormulaQueue Instance
        {
            get
            {
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new JTableFormulaQueue();
                        }
                    }
                }
                return _instance;
            }
        }

        private IFormulaDal _formulaDal;

        public ObservableCollection<ModelFormulaItem> ModelFormulaItemCollection
        {
            get { return _modelFormulaItemCollection; }
            set { _modelFormulaItemCollection = value; }
        }
        /// <summary>
        /// 需要编译
        /// </summary>
        public bool NeedCompile { get; set; }

        /// <summary>
        /// Cache of formula lists per table-name key; the key is each name followed by a comma, so
        /// ["A","B"] gives "A,B," and ["B","A"] is a separate entry.
        /// </summary>
        private Dictionary<string, List<ModelFormulaItem>> _jTableValidateDic;
        /// <summary>
        /// Replaces the dictionary rather than clearing it, so lists already handed to callers stay
        /// unchanged; nothing is done when it is already empty.
        /// </summary>
        public void jTableValidateDicClear()
        {
            if (_jTableValidateDic.Count > 0)
            {
                _jTableValidateDic = new Dictionary<string, List<ModelFormulaItem>>();
            }
        }
        /// <summary>
        /// 保存公式列表
        /// </summary>
        public void SaveFormulas()
        {
            // Cached lists are reset first because they were built from the collection as it stood
            // before the edits being saved.
            jTableValidateDicClear();
            ObservableCollection<ModelFormulaItem> _modelFormulaItemCollectionYsz = new ObservableCollection<ModelFormulaItem>();
            ObservableCollection<ModelFormulaItem> _modelFormulaItemCollectionCustom = new ObservableCollection<ModelFormulaItem>();
            foreach (ModelFormulaItem item in ModelFormulaItemCollection)
            {
                // SFZDY equal to 1 routes an item to Formula.xml; any other value routes it to
                // FormulaCustom.xml.
                if (item.SFZDY == 1)
                {
                    _modelFormulaItemCollectionYsz.Add(item);
                }
                else
                {
                    _modelFormulaItemCollectionCustom.Add(item);
                }
            }
            // Formula.xml is written only when at least one item has SFZDY 1, whereas the custom
            // file is written even when its list is empty.
            if (_modelFormulaItemCollectionYsz.Count > 0)
            {
                _formulaDal.SaveFormulas(_modelFormulaItemCollectionYsz, FormulaFileName);
            }
            _formulaDal.SaveFormulas(_modelFormulaItemCollectionCustom, FormulaCustomFileName);
        }
        /// <summary>
        /// 保存cs文件
        /// </summary>
        public void SaveCs()
        {
            // The XML files are saved first, then the C# file is generated from the full
            // collection.
            SaveFormulas();
            _formulaDal.SaveCs(ModelFormulaItemCollection, CsFilename);
        }

        /// <summary>
        /// 加载公式列表文件
        /// </summary>
        public void LoadFromFile()
        {
            try
            {
                // If both files exist, custom items are appended after the Formula.xml items; if
                // only the custom file exists, it alone is loaded; if neither exists, the list
                // starts empty.
                if (File.Exists(FormulaFileName))
                {
                    _modelFormulaItemCollection = _formulaDal.LoadFromFile(FormulaFileName);

                    if (File.Exists(FormulaCustomFileName))
                    {
                        ObservableCollection<ModelFormulaItem> _custom = _formulaDal.LoadFromFile(FormulaCustomFileName);

                        foreach (ModelFormulaItem item in _custom)
                        {
                            _modelFormulaItemCollection.Add(item);
                        }
                    }

                }
                else
                {
                    _modelFormulaItemCollection = File.Exists(FormulaCustomFileName) ? _formulaDal.LoadFromFile(FormulaCustomFileName) : new ObservableCollection<ModelFormulaItem>();
                }
            }
            catch (Exception ex)
            {
                log.Error(ex);
                log.Debug(ex.Message);
                // Rethrown after logging, so a failed load also fails the constructor.
                throw;
            }
            
            
        }


        /// <summary>
        /// Every caller with the same table list gets the same cached List instance, so changes
        /// made to it are seen by later callers.
        /// </summary>
        public List<ModelFormulaItem> GetModelFormulaItemsByTableNames(List<string> tableNames)
        {
            List<ModelFormulaItem> _modelFormulaItems = null;
            StringBuilder sb = new StringBuilder();
            tableNames.ForEach(s => sb.Append(s).Append(','));
            string key = sb.ToString();
            lock (_padlock)
            {
                if (!_jTableValidateDic.Keys.Contains(key))
                {
                    // InitialjTableValidateDic takes _padlock again; C# locks are re-entrant for
                    // the same thread, so this nested lock does not block.
                    InitialjTableValidateDic(tableNames, key);
                }
                _modelFormulaItems = _jTableValidateDic[key];
            }
            return _modelFormulaItems;
        }

        public void SetAllCanRun()
        {
            foreach (ModelFormulaItem modelFormulaItem in ModelFormulaItemCollection)
            {
                modelFormulaItem.CanRun = true;
            }
        }
        public void SetAllNotCanRun()
        {
            foreach (ModelFormulaItem modelFormulaItem in ModelFormulaItemCollection)
            {
                modelFormulaItem.CanRun = false;
            }
        }
        /// <summary>
        /// 获取需要运行规则的ID拼接结果
        /// </summary>
        /// <returns></returns>
        public string GetRunIdS(List<string> formulaIds = null)
        {
            string runIds = "";
            StringBuilder sbIds = new StringBuilder();
            foreach (ModelFormulaItem modelFormulaItem in ModelFormulaItemCollection)
            {
                if (modelFormulaItem.CanRun)
                {
                    if (formulaIds != null)
                    {
                        formulaIds.Add(modelFormulaItem.FormulaID);
                    }
                    sbIds.Append("'");
                    sbIds.Append((modelFormulaItem.FormulaID ?? "").Replace("'", "''"));
                    sbIds.Append("',");
                }
            }
            // Drops the trailing comma; with no runnable item the result is an empty string.
            if (sbIds.Length > 1)
            {
                sbIds.Length = sbIds.Length - 1;
            }
            runIds = sbIds.ToString();
            return runIds;
        }

        /// <summary>
        /// Writes only the items whose SFZDY matches to the given file, leaving the cache and the
        /// two main files untouched.
        /// </summary>
        internal void OutPut(string filename, int SFZDY)
        {
            IEnumerable<ModelFormulaItem> _formulaItems = ModelFormulaItemCollection.Where(item => item.SFZDY == SFZDY);
            ObservableCollection<ModelFormulaItem> _new = new ObservableCollection<ModelFormulaItem>();
            foreach (ModelFormulaItem item in _formulaItems)
            {
                _new.Add(item);
            }
            _formulaDal.SaveFormulas(_new, filename);
        }

        internal void Import(string filename, int SFZDY)
        {
            // A missing file leaves the collection unchanged and saves nothing.
            if (File.Exists(filename))
            {
                ObservableCollection<ModelFormulaItem> _new = _formulaDal.LoadFromFile(filename);
                foreach (ModelFormulaItem item in _new)
                {
                    if (item.SFZDY == SFZDY)
                    {
                        // ToList takes a snapshot because removing items while the Where query is
                        // being enumerated would throw; every existing item with the same
                        // FormulaID is replaced by the imported one.
                        List<ModelFormulaItem> _modelFormulaItems = Instance.ModelFormulaItemCollection.Where(f => f.FormulaID == item.FormulaID).ToList();
                        foreach (ModelFormulaItem _modelFormulaItem in _modelFormulaItems)
                        {
                            Instance.ModelFormulaItemCollection.Remove(_modelFormulaItem);
                        }
                        item.InitialData();
                        Instance.ModelFormulaItemCollection.Add(item);
                    }
                }
                // Persists the merged collection and resets the table-name cache.
                SaveFormulas();
            }
        }

        /// <summary>
        /// Order matters: the cache and the data-access object must exist before LoadFromFile uses
        /// them, and items are initialised only after loading.
        /// </summary>
        void InitialData()
        {
            NeedCompile = false;
            _jTableValidateDic = new Dictionary<string, List<ModelFormulaItem>>();
            _formulaDal = new FormulaDal.FormulaDal();
            LoadFromFile();
            foreach (ModelFormulaItem item in ModelFormulaItemCollection)
            {
                item.InitialData();
            }
        }
        private void InitialjTableValidateDic(List<string> tableNames, string key)
        {
            List<ModelFormulaItem> _modelFormulaItems = null;
            lock (_padlock) // 线程安全
            {
                // Checked again under the lock so that two threads asking for the same key add
                // only one entry.
                if (!_jTableValidateDic.Keys.Contains(key))
                {
                    _modelFormulaItems = new List<ModelFormulaItem>();
                    foreach (ModelFormulaItem item in ModelFormulaItemCollection)
                    {
                        // Membership is decided by each item's InTableNames against the whole
                        // table list.
                        if (item.InTableNames(tableNames))
                        {
                            _modelFormulaItems.Add(item);
                        }
                    }
                    _jTableValidateDic.Add(key, _modelFormulaItems);
                }
            }
        }
        /// <summary>
        /// 释放资源
        /// </summary>
        /// <remarks>实现了IDisposable接口</remarks>
        public void Dispose()
        {
            // Only the collection is released; the static _instance is not reset, so Instance
            // keeps returning this same object afterwards.
            if (_modelFormulaItemCollection != null)
            {
                _modelFormulaItemCollection.Clear();
                _modelFormulaItemCollection = null;
            }
        }
    }
}
