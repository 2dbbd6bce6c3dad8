/*
 * Runs one configured check formula against a school's report data and fills a ModelValidtip with
 * the outcome. A caller first calls one InitialDate overload (a DataSet, or a dictionary of row
 * lists), then the matching Validate or ValidateByDictionary. The result object is built before
 * CanRun, because the split rules read its ZXXCFXXLB. Subclasses do the actual evaluation and
 * clear Check on failure, using AddRuleParserParams and GetTableColumnDate to collect positional
 * arguments in CsParams. When a check fails and the process-wide flag allows it, each item in
 * IntermediateResultsList runs through a fresh action from FormulaActionFactory, and the values
 * are joined into Fresult.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using System.Data;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.Unity;

namespace Beldevo.Year_2020_Rep.Formula.FormulaService
{
    /// <summary>
    /// BS/CS端检查公式类的抽象类
    /// </summary>
    public abstract class FormulaAction
    {
        #region  log
        protected static log4net.ILog Loger = log4net.LogManager.GetLogger("FormulaAction");
        #endregion

        /// <summary>
        /// Read once from CommentConfig by the static constructor. When false, failed checks skip
        /// the extra intermediate-result pass in both Validate and ValidateByDictionary.
        /// </summary>
        private static bool RunIntermediateResults = true;
        public FormulaAction()
        {
            // Each instance gets its own argument list, so actions created for intermediate
            // results do not share arguments with the action that created them.
            CsParams = new List<object>();
        }

        #region 初始化 IntermediateResults
        static FormulaAction()
        {
            RunIntermediateResults =CommentConfig.RunIntermediateResults;
        }
        #endregion

        /// <summary>
        /// Positional arguments for the generated formula method. Built-in values and computed
        /// values are appended in one pass over ModelParamMapColumnList, so their order follows
        /// that list.
        /// </summary>
        protected List<object> CsParams;
        /// <summary>
        /// 当前的DataSet
        /// </summary>
        protected DataSet _DataSet;
        /// <summary>
        /// 当前学校的信息
        /// </summary>
        protected JTableSetting _JTableSetting;
        /// <summary>
        /// 设置公式类的对象
        /// </summary>
        protected ModelFormulaItem _ModelFormulaItem;
        /// <summary>
        /// 返回对象
        /// </summary>
        protected ModelValidtip _ModelValidtip;


        /// <summary>
        /// Split mode passed in by the caller. CanRun reacts to 2 and 3, and AddRuleParserParams
        /// uses 1 to choose the school's own category code for xxlbdm.
        /// </summary>
        protected int _Split;
        /// <summary>
        /// Prepares a DataSet-based run and leaves _Data unset, so AddRuleParserParams reads from
        /// _DataSet. It must come before Validate, which dereferences the data, the school setting
        /// and the formula item.
        /// </summary>
        public void InitialDate(DataSet __dataSet, JTableSetting __shoolInf, ModelFormulaItem __mfItem, int __split)
        {
            this._Split = __split;
            this._DataSet = __dataSet;

            this._JTableSetting = __shoolInf;
            this._ModelFormulaItem = __mfItem;
        }

        /// <summary>
        /// Check starts true and only the subclass clears it, so a formula skipped by CanRun counts
        /// as passed. Exceptions are logged and passed on to the caller.
        /// </summary>
        public virtual ModelValidtip Validate()
        {
            try
            {
                //实例化初始化设置对象
                this._ModelValidtip = InitialModelValidtip(); 
                if (CanRun())//公式需要执行
                {
                    ModelFormulaItemExecute();
                }
                //公式执行失败，再得到计算的中间结果
                if (!_ModelValidtip.Check && RunIntermediateResults)
                {
                    // Runs only after a failed check and only while the config flag is on, so
                    // passing formulas cost no extra work.
                    GetFresult();
                }
            }
            catch (Exception ex)
            {
                Loger.Debug("执行校验失败");
                throw ex;
            }
            return _ModelValidtip;
        }
        protected abstract void ModelFormulaItemExecute();

        public virtual string IntermediateResultsExecute()
        {
            return string.Empty;
        }


        /// <summary>
        /// Handles ParamType2 parameters and appends their values to CsParams: values named here
        /// come from the school setting, and any other name comes from the first row of the mapped
        /// table column. Returns true when it consumed the parameter. False tells the subclass to
        /// compute the value itself and append it at the same position.
        /// </summary>
        protected virtual bool AddRuleParserParams(ModelParamMapColumn mmc)
        {
            bool AddRuleParserParams = false;
            if (mmc.ParamType == FormulaCommenInt.ParamType2)
            {
                switch (mmc.ParamName)
                {
                    case "dwdm"://单位代码
                        {
                            CsParams.Add(_JTableSetting.DWDM.ToString());
                            break;
                        }
                    case "dqdm"://地区代码
                        {
                            CsParams.Add(_JTableSetting.DQDM.ToString());
                            break;
                        }
                    case "phx"://代码规则
                        {
                            CsParams.Add(_JTableSetting.PHX);
                            break;
                        }
                    case "mzxx"://民族信息
                        {
                            CsParams.Add(_JTableSetting.MZXX);
                            break;
                        }
                    case "lsgxdm"://隶属关系代码
                        {
                            CsParams.Add(_JTableSetting.LSGXDM.ToString());
                            break;
                        }
                    case "xxlbdm"://学校类别代码
                        // Split mode 1 uses the school's registered category. Every other mode
                        // uses the ZXXCFXXLB read from the data into _ModelValidtip, which must
                        // therefore already exist.
                        if (_Split == 1)
                        {
                            CsParams.Add(_JTableSetting.XXLBDM.ToString());
                        }
                        else
                        {
                            CsParams.Add(_ModelValidtip.ZXXCFXXLB.ToString());
                        }
                        break;
                    case "cxfldm"://分列代码
                        CsParams.Add(_JTableSetting.CXFLDM.ToString()); break;
                    default:
                        {
                            string dbColumnValue = "";
                            // DataSet runs take priority. Dictionary runs, where _DataSet stays
                            // null, read the first row of the named list. With neither source, an
                            // empty string is passed.
                            if (_DataSet != null)
                            {
                                dbColumnValue = _DataSet.Tables[mmc.DbTableName].Achieve<string>(0, mmc.DbColumnName);
                            }
                            else if (_Data != null)
                            {
                                dbColumnValue = _Data[mmc.DbTableName][0][mmc.DbColumnName].ToString();
                            }
                            CsParams.Add(dbColumnValue);
                            break;
                        }
                }
                AddRuleParserParams = true;
            }
            return AddRuleParserParams;
        }


        /// <summary>
        /// 获取公式校验失败后的计算出的中间结果
        /// </summary>
        void GetFresult()
        {
            StringBuilder sb = new StringBuilder();
            // Each intermediate item may have its own RunType, so a new action is created per item
            // and given the same data, school setting and split mode.
            foreach (ModelFormulaItem mfi in _ModelFormulaItem.IntermediateResultsList)
            {
                //初始化设置校验公式项实体类别
                FormulaAction fm = FormulaActionFactory.CreateFormulaAction(mfi.RunType);
                fm.InitialDate(this._DataSet, this._JTableSetting, mfi, _Split);
                string r = fm.IntermediateResultsExecute();
                // Every value is followed by the separator. For example, results "12" and "30"
                // give "12<sep>30<sep>", which the Trim below turns into "[12<sep>30]". The Trim
                // also strips separators at the start.
                sb.AppendFormat("{0}{1}", r, FormulaCommentString.CELLFieldJionStr);
            }
            if (_ModelFormulaItem.IntermediateResultsList.Count > 0)
            {
                _ModelValidtip.Fresult = string.Format("[{0}]",sb.ToString().Trim(FormulaCommentString.CELLFieldJionStr));
            }
            else
            {
                // With no intermediate items, Fresult gets a fixed placeholder message rather than
                // an empty bracket pair.
                _ModelValidtip.Fresult = "[综合校验公式不显示计算结果]";
            }
        }


        /// <summary>
        /// Unsplit formulas always run. Split formulas in mode 3 run only when cfxxlbdmCanRun
        /// allows it. In mode 2 they run only when it does not, and that rule applies only while
        /// CommentConfig.SplitAutoValidate is off. Every other case runs.
        /// </summary>
        protected bool CanRun()
        {
            if (this._ModelFormulaItem.SplitState == SplitCommentInt.SplitNo)
            {
                return true;
            }
            else
            {
                bool result = true;
                if (this._Split == 3)//正向校验
                {
                    result = cfxxlbdmCanRun();
                }
                else if (!CommentConfig.SplitAutoValidate)
                {
                    if (this._Split == 2)
                    {
                        result = !cfxxlbdmCanRun();
                    }
                }
                return result;
            }
        }

        /// <summary>
        /// 得到指定DataTable.Rows[rownumber]指定column的double值,不存在和获取失败返回0
        /// </summary>
        /// <param name="Table">指定DataSet</param>
        /// <param name="rowNumber">行编号</param>
        /// <param name="DbColumnName">列名</param>
        /// <returns>不存在和获取失败返回0</returns>
        protected double GetTableColumnDate(DataTable Table, string DbTableName, int rowNumber, string DbColumnName)
        {
            try
            {
                double getTableColumnDate = 0;
                object temp = Table.Rows[rowNumber][DbColumnName];
                if (temp != null)
                {
                    getTableColumnDate = Convert.ToDouble(temp);
                    // Values in columns that FenColumnConfigHelper flags are divided by 100, so a
                    // stored 1250 is returned as 12.5.
                    if (FenColumnConfigHelper.IsFenColumn(DbColumnName, DbTableName))
                    {
                        getTableColumnDate = getTableColumnDate / 100.0;
                    }
                }
                return getTableColumnDate;
            }
            catch (Exception eex)
            {
                Loger.DebugFormat("编号{0}获取值{1}.{2}失败", _ModelFormulaItem.FormulaID, DbTableName, DbColumnName);
                Loger.Debug(_ModelFormulaItem.Formula);
                Loger.Debug(eex);
                return 0;
            }
        }
        /// <summary>
        /// Same conversion for a single row, used by dictionary runs that keep rows in lists.
        /// Errors likewise log and yield 0.
        /// </summary>
        protected double GetTableColumnDate(DataRow TableRow, string DbTableName, string DbColumnName)
        {
            try
            {
                double getTableColumnDate = 0;
                object temp = TableRow[DbColumnName];
                if (temp != null)
                {
                    getTableColumnDate = Convert.ToDouble(temp);
                    if (FenColumnConfigHelper.IsFenColumn(DbColumnName, DbTableName))
                    {
                        getTableColumnDate = getTableColumnDate / 100.0;
                    }
                }
                return getTableColumnDate;
            }
            catch (Exception eex)
            {
                Loger.DebugFormat("编号{0}获取值{1}.{2}失败", _ModelFormulaItem.FormulaID, DbTableName, DbColumnName);
                Loger.Debug(_ModelFormulaItem.Formula);
                Loger.Debug(eex);
                return 0;
            }
        }

        #region cfxxlbdm是否执行规则

        /// <summary>
        /// Returns false only for auto-split formulas at a school whose category is one of the
        /// three listed types and equals the ZXXCFXXLB read from the data. A listed category with
        /// an equal ZXXCFXXLB gives false; a different value gives true.
        /// </summary>
        private bool cfxxlbdmCanRun()
        {
            bool result = true;
            Int16[] CanFilterArray = new Int16[] { (short)XXLBType.yijiquanrizhipeigeng, (short)XXLBType.guangbozhipeigeng, (short)XXLBType.kongzhipeigeng };
            if (this._ModelFormulaItem.SplitState == SplitCommentInt.SplitAuto && CanFilterArray.Contains(this._JTableSetting.XXLBDM))
            {
                result = !(this._JTableSetting.XXLBDM == this._ModelValidtip.ZXXCFXXLB);
            }
            return result;
        }


        #endregion

        /// <summary>
        /// 初始东西设置校验公式项
        /// </summary>
        private ModelValidtip InitialModelValidtip()
        {
            // ZXXCFXXLB comes from the zxxcfxxlb column in row 0 of the first table, so a DataSet
            // run needs that table and column. The other fields copy identity and display data
            // from the formula item and the school setting.
            return new ModelValidtip()
            {
                Check = true,
                DWDM = _JTableSetting.DWDM,
                ZXXCFXXLB = _DataSet.Tables[0].Achieve<short>(0, "zxxcfxxlb"),
                FormulaID = _ModelFormulaItem.FormulaID,
                Formula = _ModelFormulaItem.Formula,
                ERRORINFO = _ModelFormulaItem.ErrorInfo,
                FType = (sbyte)_ModelFormulaItem.FType,
                JBDM = _ModelFormulaItem.JBDM,
                DWOption = _JTableSetting.DWOption,
                DQDM = _JTableSetting.DQDM,
                DYOption = (sbyte)_ModelFormulaItem.SFZDY
            };
        }

        #region ByDictionary

        /// <summary>
        /// Prepares a dictionary run keyed by table name. _DataSet is not touched, so it stays null
        /// on a fresh instance and AddRuleParserParams falls through to _Data.
        /// </summary>
        public void InitialDate(Dictionary<string, List<DataRow>> __data, JTableSetting __shoolInf, ModelFormulaItem __mfItem, int __split)
        {
            this._Split = __split;

            this._Data = __data;

            this._JTableSetting = __shoolInf;
            this._ModelFormulaItem = __mfItem;
        }

        protected Dictionary<string, List<DataRow>> _Data;

        /// <summary>
        /// Same flow as Validate, but over the row lists instead of the DataSet.
        /// </summary>
        public virtual ModelValidtip ValidateByDictionary()
        {
            try
            {
                //实例化初始化设置对象
                this._ModelValidtip = InitialModelValidtipByDictionary(); 
                if (CanRun())//公式需要执行
                {
                    ModelFormulaItemExecuteByDictionary();
                }
                //公式执行失败，再得到计算的中间结果
                if (!_ModelValidtip.Check && RunIntermediateResults)
                {
                    GetFresultByDictionary();

                }
            }
            catch (Exception ex)
            {
                Loger.Debug("执行校验失败");
                throw ex;
            }
            return _ModelValidtip;
        }

        private ModelValidtip InitialModelValidtipByDictionary()
        {
            ModelValidtip item = new ModelValidtip();
            item.Check = true;
            item.DWDM = _JTableSetting.DWDM;
            // ZXXCFXXLB is taken from the first row of the first non-empty list, in dictionary
            // enumeration order. If every list is empty, it keeps its default value.
            foreach (var list in _Data.Values)
            {
                if (list.Count > 0)
                {
                    item.ZXXCFXXLB = Convert.ToInt16(list[0]["zxxcfxxlb"]);
                    break;
                }
            }
            item.FormulaID = _ModelFormulaItem.FormulaID;
            item.Formula = _ModelFormulaItem.Formula;
            item.ERRORINFO = _ModelFormulaItem.ErrorInfo;
            item.FType = (sbyte)_ModelFormulaItem.FType;
            item.JBDM = _ModelFormulaItem.JBDM;
            item.DWOption = _JTableSetting.DWOption;
            item.DYOption = (sbyte)_ModelFormulaItem.SFZDY;
            item.DQDM = _JTableSetting.DQDM;
            return item;

        }

        protected abstract void ModelFormulaItemExecuteByDictionary();

        public virtual string IntermediateResultsExecuteByDictionary()
        {
            return string.Empty;
        }

        /// <summary>
        /// Dictionary counterpart of GetFresult: child actions receive _Data and run
        /// IntermediateResultsExecuteByDictionary.
        /// </summary>
        void GetFresultByDictionary()
        {
            StringBuilder sb = new StringBuilder();
            foreach (ModelFormulaItem mfi in _ModelFormulaItem.IntermediateResultsList)
            {
                //初始化设置校验公式项实体类别
                FormulaAction fm = FormulaActionFactory.CreateFormulaAction(mfi.RunType);
                fm.InitialDate(this._Data, this._JTableSetting, mfi, _Split);
                string r = fm.IntermediateResultsExecuteByDictionary();
                sb.AppendFormat("{0}{1}", r, FormulaCommentString.CELLFieldJionStr);
            }
            if (_ModelFormulaItem.IntermediateResultsList.Count > 0)
            {
                _ModelValidtip.Fresult = string.Format("[{0}]", sb.ToString().Trim(FormulaCommentString.CELLFieldJionStr));
            }
            else
            {
                _ModelValidtip.Fresult = "[综合校验公式不显示计算结果]";
            }
        }
        #endregion
    }
}
