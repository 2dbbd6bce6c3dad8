/*
 * Runs the validation formulas whose tables contain data against one school's data and collects
 * one result tip per formula run, then stores those tips in several ways. Validate comes in two
 * forms, one over a DataSet and one over a dictionary of row lists, and each can split the data by
 * the zxxcfxxlb category. Validate must run before any save method, because it sets tableSetting,
 * the tip list, the formula list and the overall pass flag that the save methods read. The CSV
 * path also needs the static Initial call first, and SaveCvsToDb to finish it.
 */
using Beldevo.Year_2020_Rep.JTableLibUnity;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using log4net;
using System;
using System.Collections.Generic;
using System.Data;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.FormulaService;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.DataAccess.ValidTip;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Model.Enums;
using Beldevo.Year_2020_Rep.DataAccess.DataHelper;
using System.IO;
using System.Linq;
using Beldevo.Year_2020_Rep.Model.Commen;
using System.Reflection;
using System.Threading;
using System.Text;
using System.Data.Common;


namespace Beldevo.Year_2020_Rep.Formula.ValidTipService
{
    /// <summary>
    /// Holds per-run state, so an instance serves one validation at a time; the CSV writer, row
    /// template and property list are static and shared by every instance.
    /// </summary>
    public class JTableValidate
    {
        /// <summary>
        /// One log4net logger shared by all instances; formula failures are logged at Debug level
        /// before being rethrown.
        /// </summary>
        private static log4net.ILog Loger = log4net.LogManager.GetLogger("JTableValidate");

        /// <summary>
        /// Static lock object, so it guards the shared CSV writer across all instances; it is also
        /// handed to the data layer by SaveModelValidtipListTempCheck.
        /// </summary>
        private static readonly object _padlock = new object();

        /// <summary>
        /// Maps each of the four paired tables to its partner in both directions, for example
        /// "j1_2f" to "j1_3f" and back, so gjcfTableValidate can start from either side.
        /// </summary>
        private Dictionary<string, string> _gjcfTableDic; 
        private JTableFormulaManagerBase _jTableFormulaManager;
        private List<ModelValidtip> _validTip;
        private JTableSetting tableSetting;
        List<ModelFormulaItem> ModelFormulaItems;

        private IDALValidTip IDALValidTip;

        /// <summary>
        /// These three statics are set only by Initial, so SaveModelValidtipListToCvs and
        /// SaveCvsToDb depend on Initial having run.
        /// </summary>
        private static FileDataWriter FileDataWriter;
        private static DataTable DataTableTemplate;
        private static List<PropertyInfo> PropertyInfoList;
        /// <summary>
        /// Left null by Validate and rebuilt on first use by the save methods, so each validation
        /// run gets a fresh ID list.
        /// </summary>
        private List<string> FormulaIdsList;

        /// <summary>
        /// Starts true for each run and becomes false as soon as any formula result fails its
        /// check; it never goes back to true within a run.
        /// </summary>
        private bool ValidateResult = true;
        private List<string> TableNames = new List<string>();
        private string FormulaIds = string.Empty;


        /// <summary>
        /// Builds the formula manager, resolves the validation-tip data access object and fills the
        /// table-pair map; the static CSV members are not touched here.
        /// </summary>
        public JTableValidate()
        {
            _jTableFormulaManager = new JTableFormulaManager();
            _validTip = new List<ModelValidtip>();

            TableNames = new List<string>();

            IDALValidTip = DALResolver.Instance.Resolve<IDALValidTip>();

            Initial_gjcfTableDic();

        }

        /// <summary>
        /// Returns the live list rather than a copy, so the next Validate call clears what a caller
        /// holds.
        /// </summary>
        public List<ModelValidtip> GetModelValidtipList()
        {
            return _validTip;
        }

       
        /// <summary>
        /// Finds the formulas for tables that contain data, decides which data slices to run them
        /// on, runs each runnable formula on each slice, and returns true only if every produced
        /// tip passed. A null setting throws at once; a null or table-less DataSet returns true
        /// with no tips and no formulas loaded.
        /// </summary>
        public bool Validate(DataSet dataSetall, JTableSetting _tableSetting, int split)
        {
            if (_tableSetting == null)
            {
                throw new NullReferenceException("学校信息为空！");
            }

            _validTip.Clear();
            TableNames.Clear();
            ValidateResult = true;

            tableSetting = _tableSetting;

            ValidateResult = true;

            // The tip list and table names are already cleared above, so an early return leaves no
            // results from a previous run behind.
            if (dataSetall == null || dataSetall.Tables == null || dataSetall.Tables.Count == 0)
            {
                return ValidateResult;
            }

            // Empty tables are taken out of dataSetall itself, so the caller's DataSet changes,
            // and only the remaining table names are used to pick formulas.
            RemoveNoDataTableAndGetHaveDataTableNames(dataSetall);

            ModelFormulaItems = _jTableFormulaManager.GetModelFormulaItemsByTableNames(TableNames);
            // Reset so the save methods rebuild the run ID list from the freshly loaded formulas.
            FormulaIdsList = null;

            _validTip.Clear();

            List<DataSet> dataSetList = new List<DataSet>();

            // split 1 validates the whole DataSet once. Any other value splits by school category
            // for three XXLBDM values and falls back to the whole DataSet for all other values.
            if (split == 1)
            {
                dataSetList.Add(dataSetall);
            }
            else
            {
                // Each listed case adds one filtered copy per category, so for example a
                // yijiquanrizhipeigeng school gets four slices, those with zxxcfxxlb equal to each
                // of the four category codes, and every formula runs four times.
                switch (tableSetting.XXLBDM)
                {
                    case (int) XXLBType.yijiquanrizhipeigeng:
                        {
                            string xxlb = ((int) XXLBType.yijiquanrizhipeigeng).ToString();
                            DataSet ds = GetDataSet(dataSetall, xxlb);
                            dataSetList.Add(ds);

                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.quanrizhipeigeng).ToString()));
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.yijisushilitebie).ToString()));
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.yijizhipeigeng).ToString()));
                        }
                        break;
                   
                    case (int) XXLBType.guangbozhipeigeng:
                        {
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.guangbozhipeigeng).ToString()));
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.quanrizhipeigeng).ToString()));
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.yijisushilitebie).ToString()));
                        }
                        break;
                    case (int) XXLBType.kongzhipeigeng:
                        {
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.kongzhipeigeng).ToString()));
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.yijisushilitebie).ToString()));
                            dataSetList.Add(GetDataSet(dataSetall, ((int) XXLBType.yijizhipeigeng).ToString()));
                        }
                        break;
                    
                    // XXLBDM values not listed above are not split, even when split is not 1.
                    default:
                        {
                            dataSetList.Add(dataSetall);
                        }
                        break;
                }
            }


            // Formulas with CanRun false are skipped and produce no tip; they are also left out of
            // the ID list built by GetRunIdS.
            foreach (var item in ModelFormulaItems)
            {
                if (!item.CanRun)
                {
                    continue;
                }
                try
                {
                    foreach (var ds in dataSetList)
                    {

                        // RunType3 formulas run once per slice and take a single gjcf value from
                        // the first row of their gjcf table. Other formulas that have a gjcf table
                        // run once per row through gjcfTableValidate.
                        if (item.RunType == FormulaCommenInt.RunType3)
                        {
                            short gjcf = 0;
                            if (item.HasJTableGjcf)
                            {
                                DataTable gjcfTable = ds.Tables[item.JTableGjcfName];

                                // DataTableCollection returns null for an unknown name, so a
                                // missing or empty gjcf table skips this formula for this slice
                                // only, with no tip recorded.
                                if (gjcfTable == null || gjcfTable.Rows.Count == 0)
                                {
                                    continue;
                                }

                                gjcf = gjcfTable.Achieve<short>(0, "gjcf");
                            }
                           

                            ValidateFormula(tableSetting, split, item, ds, gjcf);
                        }
                        else
                        {
                            if (item.HasJTableGjcf)
                            {
                                gjcfTableValidate(split, item, ds, item.JTableGjcfName);
                            }
                            else
                            {
                                ValidateFormula(tableSetting, split, item, ds);
                            }

                        }

                    }

                }
                catch (Exception ex)
                {
                    // Any failure inside a formula stops the whole validation. The original
                    // exception goes only to the log, and the caller gets a new exception whose
                    // message holds the formula ID and text.
                    string message = "公式 " + item.FormulaID + " 执行错误：" + item.Formula;
                    Loger.Debug(message);
                    Loger.Debug(ex);
                    throw new Exception(message);
                }
                
            }

            return ValidateResult;

        }

        /// <summary>
        /// Records the names of non-empty tables in TableNames, which accumulates until Validate
        /// clears it, and removes the empty tables from the given DataSet. Removal happens in a
        /// second loop because the Tables collection cannot change while it is being enumerated.
        /// </summary>
        public void RemoveNoDataTableAndGetHaveDataTableNames(DataSet dataSetall)
        {
            List<string> removeTableNames = new List<string>();

            foreach (DataTable table in dataSetall.Tables)
            {
                if (table.Rows.Count == 0)
                {
                    removeTableNames.Add(table.TableName);
                }
                else
                {
                    TableNames.Add(table.TableName);
                }
            }

            foreach (var tablename in removeTableNames)
            {
                dataSetall.Tables.Remove(tablename);
            }
        }

        /// <summary>
        /// Runs one formula once per row of a paired table. Each time, the DataSet briefly holds a
        /// one-row copy of that table and the partner table's first row with the same gjcf.
        /// Example: rows with gjcf 1, 2, 3 and partner rows with gjcf 2 and 3 give three runs, and
        /// the first run sees an empty partner table.
        /// </summary>
        void gjcfTableValidate(int split, ModelFormulaItem Mitem, DataSet ds, string tablename)
        {
            DataTable dt = ds.Tables[tablename];
            // tablename must be one of the four keys in _gjcfTableDic, otherwise the dictionary
            // lookup throws KeyNotFoundException.
            DataTable dtGjcf = ds.Tables[_gjcfTableDic[tablename]];

            // The originals are removed so the one-row clones, which keep the same table names,
            // can be added under those names.
            ds.Tables.Remove(dt);
            ds.Tables.Remove(dtGjcf);

            for (int i = 0; i < dt.Rows.Count; i++)
            {
                DataTable newDt = dt.Clone();
                DataTable newDtGjcf = dtGjcf.Clone();

                newDt.ImportRow(dt.Rows[i]);
                // Read from the original table, since the clone's row index matches i only by
                // coincidence; this value both selects the partner row and tags the resulting tip.
                short rowGjcf = dt.Achieve<short>(i, "gjcf");
                // Only the first partner row with a matching gjcf is taken; later duplicates are
                // ignored.
                for (int j = 0; j < dtGjcf.Rows.Count; j++)
                {
                    short gjcfValue = dtGjcf.Achieve<short>(j, "gjcf");

                    if (gjcfValue == rowGjcf)
                    {
                        newDtGjcf.ImportRow(dtGjcf.Rows[j]);
                        break;
                    }
                }

                ds.Tables.Add(newDt);
                ds.Tables.Add(newDtGjcf);
                ValidateFormula(tableSetting, split, Mitem, ds, rowGjcf);
                // Removed after each run so the next iteration can add fresh clones under the same
                // names.
                ds.Tables.Remove(newDt);
                ds.Tables.Remove(newDtGjcf);
            }

            // The original tables are put back, but at the end of the collection, so table order
            // in the DataSet may differ from before.
            ds.Tables.Add(dt);
            ds.Tables.Add(dtGjcf);

        }

        /// <summary>
        /// Creates the action for the formula's run type, runs it on the given DataSet and records
        /// the tip tagged with gjcf, which is 0 when the formula has no gjcf table. A failing check
        /// clears ValidateResult.
        /// </summary>
        private void ValidateFormula(JTableSetting tableSetting, int split, ModelFormulaItem Mitem, DataSet ds,
            short gjcf = 0)
        {

            try
            {
                FormulaAction formulaAction = FormulaActionFactory.CreateFormulaAction(Mitem.RunType);

                formulaAction.InitialDate(ds, tableSetting, Mitem, split);
                ModelValidtip validTip = formulaAction.Validate();
                // Overwrites whatever GJCF the action set, so the tip carries the value chosen by
                // the caller.
                validTip.GJCF = gjcf;
                _validTip.Add(validTip);
                if (!validTip.Check)
                {
                    ValidateResult = false;
                }
            }
            catch (Exception ex)
            {
                Loger.DebugFormat("运行公式失败：ID{0} {1}", Mitem.FormulaID, Mitem.Formula);
                Loger.Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Returns a new DataSet with a filtered copy of every table, keeping only rows whose
        /// zxxcfxxlb equals the given code; tables with no matching rows stay in as empty tables.
        /// The source is not modified.
        /// </summary>
        DataSet GetDataSet(DataSet dataSet, string filter)
        {
            // DataTable.Select parses this as an expression, so every table in the set needs a
            // zxxcfxxlb column.
            filter = "zxxcfxxlb=" + filter;

            DataSet newDataSet = new DataSet();

            for (int i = 0; i < dataSet.Tables.Count; i++)
            {
                // Clone copies the schema only, and ImportRow then copies each matching row with
                // its values.
                DataTable ctable = dataSet.Tables[i].Clone();
                ctable.TableName = dataSet.Tables[i].TableName;

                //过滤出符合此次学校的数据
                DataRow[] filterRows = dataSet.Tables[i].Select(filter);
                foreach (var dr in filterRows)
                {
                    ctable.ImportRow(dr);
                }

                newDataSet.Tables.Add(ctable);
            }

            return newDataSet;

        }

        /// <summary>
        /// Both directions are registered because a formula's gjcf table may be either member of a
        /// pair.
        /// </summary>
        private void Initial_gjcfTableDic()
        {
            _gjcfTableDic = new Dictionary<string, string>();

            _gjcfTableDic.Add("j1_2f", "j1_3f");
            _gjcfTableDic.Add("j1_3f", "j1_2f");
            _gjcfTableDic.Add("j2_2f", "j2_3f");
            _gjcfTableDic.Add("j2_3f", "j2_2f");

        }


        /// <summary>
        /// In UpdateOrDeleteInstensive mode, existing tips are updated in place, or deleted for
        /// this school and the run's formulas when there are no tips. In any other mode, only an
        /// INSERT statement for the validtiptemp table is built into sql, and nothing is deleted.
        /// </summary>
        public bool SaveValidtips(ValidTypeOptions validType, ref string sql)
        {
            bool result = true;

            // Built lazily from the formulas of the last Validate call; both the list and the
            // quoted ID string come from the same pass.
            if (FormulaIdsList == null)
            {
                FormulaIdsList = new List<string>();
                FormulaIds = GetRunIdS(FormulaIdsList);
            }
            if (validType == ValidTypeOptions.UpdateOrDeleteInstensive)
            {
                if (_validTip.Count > 0)
                {
                    result = IDALValidTip.UpdateModelValidtipList(_validTip, FormulaIdsList);
                }
                else
                {
                    // The delete is skipped when no runnable formulas exist, since FormulaIds is
                    // then an empty string.
                    if (tableSetting != null && !string.IsNullOrEmpty(tableSetting.DWDM) && FormulaIds.Length > 0)
                    {
                        IDALValidTip.DeleteByDWDM(tableSetting.DWDM, FormulaIds);
                    }
                }
            }
            else
            {
                if (_validTip.Count > 0)
                {
                    result = IDALValidTip.GetInsertValidtipsSql("validtiptemp",_validTip,FormulaIdsList, ref sql);
                    Thread.Sleep(10);
                }
            }

            return result;
        }

        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool SaveModelValidtipList()
        {
            // Same logic as the update-or-delete branch of SaveValidtips, without the mode choice.
            bool result = true;

            if (FormulaIdsList == null)
            {
                FormulaIdsList = new List<string>();
                FormulaIds = GetRunIdS(FormulaIdsList);
            }
            if (_validTip.Count > 0)
            {
                result = IDALValidTip.UpdateModelValidtipList(_validTip, FormulaIdsList);
            }
            else
            {
                if (tableSetting != null && !string.IsNullOrEmpty(tableSetting.DWDM) && FormulaIds.Length > 0)
                {
                    IDALValidTip.DeleteByDWDM(tableSetting.DWDM, FormulaIds);
                }
            }
            return result;
        }

        /// <summary>
        /// Adds the ID of each runnable formula to formulaIds and returns them as a quoted,
        /// comma-separated string. For example, IDs A1 and B2 give "'A1','B2'", and no runnable
        /// formulas give an empty string.
        /// </summary>
        private string GetRunIdS(List<string> formulaIds)
        {
            StringBuilder sb = new StringBuilder();
            ModelFormulaItems.ForEach(item =>
            {
                if(item.CanRun)
                {
                    formulaIds.Add(item.FormulaID);
                    sb.Append("'");
                    sb.Append(item.FormulaID);
                    sb.Append("',");
                }
            });
            // Cuts the trailing comma; with no IDs the builder is empty and is left as it is.
            if(sb.Length>1)
            sb.Length = sb.Length - 1;
            return sb.ToString();
        }
        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool SaveModelValidtipListToCvs()
        {
            // Writes each failing tip as a row of the shared CSV file and returns false if any
            // failing tip has no stored content for the same key, or stored content shorter than 4
            // characters. Passing tips are neither written nor checked. Needs Initial and a prior
            // Validate.
            bool result = true;

            DataTable table = DataTableTemplate.Clone();

            // Stored rows for this school that already have tip content, used to carry existing
            // content over to the new failing tips.
            DataTable tipValidate = this.IDALValidTip.GetDateHaseTipContentByDWDM(tableSetting.DWDM);

            Dictionary<string,DataRow> dictionaryTipContent=new Dictionary<string, DataRow>(); 

            if (tipValidate != null)
            {
                foreach (DataRow row in tipValidate.Rows)
                {
                    string dwdm = row["DWDM"].ToString();
                    string FormulaID = row["FormulaID"].ToString();
                    string ZXXCFXXLB = row["ZXXCFXXLB"].ToString();
                    string Reserved = row["Reserved"].ToString();
                    string GJCF = row["GJCF"].ToString();

                    string Key = string.Join("\u0001", dwdm, FormulaID, ZXXCFXXLB, Reserved, GJCF);
                    dictionaryTipContent.Add(Key,row);
                }
            }

            foreach (var item in _validTip)
            {
                // Only failing tips reach the CSV; when no stored rows came back at all, every
                // failing tip makes the result false.
                if (!item.Check)
                {
                  
                    bool contain = false;

                    if (tipValidate != null)
                    {

                        string keyjudge = string.Join("\u0001", item.DWDM, item.FormulaID, item.ZXXCFXXLB, item.Reserved, item.GJCF);

                        if (dictionaryTipContent.Keys.Contains(keyjudge))
                        {
                            DataRow rowContain = dictionaryTipContent[keyjudge];
                            string newMessage = rowContain["tipContent"].ToString();
                            item.TipContent = newMessage;
                            contain = true;

                            // A matched content shorter than 4 characters still counts as missing
                            // for the result, but the row is written either way.
                            if (item.TipContent.Length < 4)
                            {
                                result = false;

                            }
                        }
                    }

                    if (!contain)
                    {
                        result = false;
                    }

                       
                    DataRow row = table.NewRow();

                    // Copies the fixed list of properties by name into the row, so the template
                    // table must have a column for each of those property names.
                    PropertyInfoList.ForEach(p =>
                    {
                        row[p.Name] = p.GetValue(item, null);
                    });

                    table.Rows.Add(row);



                }
            }

            // The writer is static and shared, so writes from different instances are serialized
            // on the same lock.
            lock (_padlock)
            {
                FileDataWriter.WriteAuto(table);

            }

            return result;
        }

        /// <summary>
        /// Uses tableSetting, so it only works after Validate has set it.
        /// </summary>
        private void Deletjblrdbvalidtip()
        {
            DALResolver.Instance.Resolve<Beldevo.Year_2020_Rep.IDAL.Ijblrdbvalidtip>().DeleteByDWDM(tableSetting.DWDM, null);
        }

        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool ValidateAndSaveModelValidtipList(DataSet dataSet, JTableSetting tableSetting, int split)
        {
            // Order matters: validate first so the save sees fresh tips, then clear the school's
            // jblrdb tips.
            try
            {
                Validate(dataSet, tableSetting, split);
                bool result = SaveModelValidtipList();
                Deletjblrdbvalidtip();
                return result;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Same sequence as the overload above, but saving through SaveValidtips, so in insert mode
        /// the result is an SQL string in sql rather than a database write.
        /// </summary>
        public bool ValidateAndSaveModelValidtipList(DataSet dataSet, JTableSetting tableSetting, int split, ValidTypeOptions validType, ref string sql)
        {
            try
            {
                Validate(dataSet, tableSetting, split);
                bool result = SaveValidtips(validType, ref sql);
                Deletjblrdbvalidtip();
                return result;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                throw;
            }
        }
        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool ValidateAndSavejblrdbvalidtipList(DataSet dataSet,DataSet lastYeardataSet, JTableSetting tableSetting, int split)
        {
            // Unlike Validate, a split run filters both datasets by the school's own XXLBDM code
            // only, with no multi-category expansion.
            DataSet dsProcess, lastYearProcess;

            if (split == 1)
            {
                dsProcess = dataSet;
                lastYearProcess = lastYeardataSet;
            }
            else
            {
                string filter = tableSetting.XXLBDM.ToString();

                dsProcess = GetDataSet(dataSet, filter);
                lastYearProcess = GetDataSet(lastYeardataSet, filter);
            }


            // The action receives filtered copies when split is not 1, so the caller's DataSets
            // are only read here.
            ValidateAndSavejblrdbvalidtipAction action = new ValidateAndSavejblrdbvalidtipAction();

            return action.ValidateAndSavejblrdbvalidtipList(dsProcess, lastYearProcess, tableSetting);
        }

        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool ValidateAndSaveModelValidtipList(DataSet dataSet,DataSet lastYeardataSet, JTableSetting tableSetting, int split)
        {
         
            try
            {
                Validate(dataSet, tableSetting, split);
                bool result = SaveModelValidtipList();


                // Both saves always run, even if the first returns false, and the overall result
                // is their logical AND.
                bool result2 = ValidateAndSavejblrdbvalidtipList(dataSet,lastYeardataSet, tableSetting,split);

                return result && result2;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                throw;
            }
        }
        /// <summary>
        /// Like the overload above, with the first save going through SaveValidtips in the given
        /// mode.
        /// </summary>
        public bool ValidateAndSaveModelValidtipList(DataSet dataSet,DataSet lastYeardataSet, JTableSetting tableSetting, int split, ValidTypeOptions validType, ref string sql)
        {

            try
            {
                Validate(dataSet, tableSetting, split);
                bool result = SaveValidtips(validType, ref sql);

                bool result2 = ValidateAndSavejblrdbvalidtipList(dataSet, lastYeardataSet,tableSetting, split);

                return result && result2;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Must run before the CSV methods. It creates the shared tab-separated writer on a new
        /// file, fixes the property list that picks CSV columns, creates the temporary tip table
        /// through the data layer and keeps its schema as the row template.
        /// </summary>
        public static void Initial()
        {
            string appDataDir = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
            string folder = "Beldevo";
            string fileName = "{0}.csv";
            Guid id = Guid.NewGuid();
            // A new GUID gives each Initial call its own file under the common application data
            // folder.
            string tempFile = Path.Combine(appDataDir, folder, string.Format(fileName, id.ToString()));

            FileDataWriter = new FileDataWriter(tempFile, "\t");

            Type type = typeof (ModelValidtip);
            PropertyInfoList = new List<PropertyInfo>();

            // The order here is the order in which values are copied into template rows;
            // Type.GetProperty returns null for a name that does not exist.
            string[] properties = new string[]
            {
                "DWDM",
                "ZXXCFXXLB",
                "GJCF",
                "Reserved",
                "FormulaID",
                "DWOption",
                "DQDM",
                "Formula",
                "FType",
                "JBDM",
                "TipContent",
                "Fresult",
                "DYOption",
                "ERRORINFO",
                "CELLField",

            };

            foreach (string property in properties)
            {
                var p = type.GetProperty(property);

                PropertyInfoList.Add(p);
            }



            IDALValidTip dal = DALResolver.Instance.Resolve<IDALValidTip>();
            //创建临时数据表
            dal.CreateVaildTipTemp();

            // This schema, named validtiptemp, is what SaveModelValidtipListToCvs clones for every
            // batch of rows.
            DataTableTemplate = dal.GetDatTable();

            DataTableTemplate.TableName = "validtiptemp";

            Loger.Debug("初始化数据完成！");
        }

        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool ValidateAndSaveModelValidtipListCvs(DataSet dataSet, JTableSetting tableSetting, int split)
        {
            // Validates and appends the failing tips to the shared CSV file; nothing goes to the
            // database until SaveCvsToDb runs.
            try
            {
                Validate(dataSet, tableSetting, split);
                bool result = SaveModelValidtipListToCvs();
                return result;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// Finishes a CSV run. It closes the shared file, bulk-loads it, replaces this school's
        /// tips, or a region's tips within vaildateRange when dwdm is empty, with the temp-table
        /// copy, and then deletes the file.
        /// </summary>
        public static void SaveCvsToDb(string dwdm,string dqdm, List<string> vaildateRange = null )
        {
            // Flush and close come before the bulk load so the file holds every buffered row and
            // is no longer open for writing.
            FileDataWriter.Flush();
            FileDataWriter.Close();
            DataBaseHelper.WriteDataBySqlBulkCopy(FileDataWriter.FilePath, "\t");

            var dal = DALResolver.Instance.Resolve<IDALValidTip>();

            if (!string.IsNullOrEmpty(dwdm))
            {
                dal.Delete(null, dwdm, "", null, null);
            }
            else
            {
                //删掉校级公式和区县公告校的公式
                dal.DeleteByDQDM(null,dqdm, vaildateRange,"");
            }
               
            // Runs after the delete so freshly loaded rows replace the old ones instead of sitting
            // beside them.
            dal.CopyDataFromTemp();

            ClearCvsFile();

            Loger.Debug("保存cvs到数据库完成！");
        }

        /// <summary>
        /// A failed delete is only logged, so a leftover file does not fail a save that has already
        /// finished.
        /// </summary>
        private static void ClearCvsFile()
        {
            try
            {
                if (File.Exists(FileDataWriter.FilePath))
                {
                    File.Delete(FileDataWriter.FilePath);
                }

            }
            catch(Exception ex)
            {
                Loger.Debug(ex);
            }
        }

        /// <summary>
        /// Relies on TableNames from the last Validate call; the removal happens only when neither
        /// j1_3f nor j2_3f had data.
        /// </summary>
        public void RemoveFTableData(string dwdm)
        {
            if (!TableNames.Contains("j2_3f") && !TableNames.Contains("j1_3f"))
            {
                IDALValidTip.RemoveFTableData(dwdm);
            }
        }

        /// <summary>
        /// Dictionary-based counterpart of validate-then-SaveValidtips; on failure the school's
        /// DWDM is logged too.
        /// </summary>
        public bool ValidateAndSaveValidtips(Dictionary<string, List<DataRow>> data, JTableSetting tableSetting, int split, ValidTypeOptions validType, ref string sql)
        {
            try
            {
                Validate(data, tableSetting, split);

                return SaveValidtips(validType, ref sql);
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                if (this.tableSetting != null)
                {
                    Loger.Debug(this.tableSetting.DWDM);
                }
                throw;
            }
        }

        /// <summary>
        /// Dictionary-based validate, save, then clear of the school's jblrdb tips, in the same
        /// order as the DataSet overload.
        /// </summary>
        public bool ValidateAndSaveModelValidtipList(Dictionary<string, List<DataRow>> data, JTableSetting tableSetting, int split)
        {
            try
            {
                Validate(data, tableSetting, split);
                bool result = SaveModelValidtipList();
                Deletjblrdbvalidtip();
                return result;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                if (this.tableSetting != null)
                {
                    Loger.Debug(this.tableSetting.DWDM);
                }
                throw;
            }
        }

        /// <summary>
        /// Validates and stores the tips through the temp-check path instead of the normal tip
        /// store.
        /// </summary>
        public bool ValidateTempCheck(Dictionary<string, List<DataRow>> data, JTableSetting tableSetting, int split)
        {
            try
            {
                Validate(data, tableSetting, split);
                bool result = SaveModelValidtipListTempCheck(tableSetting);
                return result;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                if (this.tableSetting != null)
                {
                    Loger.Debug(this.tableSetting.DWDM);
                }
                throw;
            }
        }

        /// <summary>
        /// Stamps each tip with the school's name and codes from the given setting, then inserts
        /// them alongside the shared temp-check list under the class-wide lock; with no tips
        /// nothing is written.
        /// </summary>
        public bool SaveModelValidtipListTempCheck(JTableSetting tableSetting)
        {
            bool result = true;

            if (_validTip.Count > 0)
            {
                //写入学校error中需要的字段
                foreach (var item in _validTip)
                {
                    item.DWMC = tableSetting.DWMC;
                    item.LSGXDM = tableSetting.LSGXDM;
                    item.XXLBDM = tableSetting.XXLBDM;
                }

                result = IDALValidTip.InsertModelValidtipListFromDbTipContentTempCheck(_validTip, Beldevo.Year_2020_Rep.FormulaService.FormulaService.ValidateTempCheckDatas.Instance.ModelModelValidtipList, _padlock);
            }

            return result;
        }

        /// <summary>
        /// 文件上报检查结果保存
        /// </summary>
        /// <returns></returns>
        public bool SaveModelValidtipListByInsert()
        {
            // Insert-based save: with tips, they are inserted; with none, all of the school's tips
            // are deleted, because no formula ID list is passed.
            bool result = true;
            if (_validTip.Count > 0)
            {
                result = IDALValidTip.InsertModelValidtipListFromDbTipContent(_validTip);
            }
            else
            {
                if (tableSetting != null && !string.IsNullOrEmpty(tableSetting.DWDM))
                {
                    IDALValidTip.DeleteByDWDM(tableSetting.DWDM, null);
                }
            }
            return result;
        }

     

        /// <summary>
        /// Dictionary form of Validate: each key is a table name mapped to its rows. Unlike the
        /// DataSet form, empty entries are kept and only left out of TableNames, and failing
        /// formulas also increase their NotPassCount.
        /// </summary>
        public bool Validate(Dictionary<string, List<DataRow>> data, JTableSetting _tableSetting, int split)
        {
            if (_tableSetting == null)
            {
                throw new NullReferenceException("学校信息为空！");
            }

            _validTip.Clear();
            TableNames.Clear();
            ValidateResult = true;

            tableSetting = _tableSetting;

            ValidateResult = true;

            // Only a null dictionary returns early; an empty one goes on and loads formulas for no
            // tables.
            if (data == null)
            {
                return ValidateResult;
            }

            RemoveNoDataTableAndGetHaveDataTableNames(data);

            ModelFormulaItems = _jTableFormulaManager.GetModelFormulaItemsByTableNames(TableNames);
            FormulaIdsList = null;

            _validTip.Clear();

            // Each entry is one data slice, built the same way as the DataSet slices in the other
            // Validate.
            List<Dictionary<string, List<DataRow>>> dictionaryList = new List<Dictionary<string, List<DataRow>>>();

            if (split == 1)
            {
                dictionaryList.Add(data);
            }
            else
            {
                switch (tableSetting.XXLBDM)
                {
                    case (int) XXLBType.yijiquanrizhipeigeng:
                        {
                            string xxlb = ((int) XXLBType.yijiquanrizhipeigeng).ToString();
                            Dictionary<string, List<DataRow>> rowdic = GetDataDictionary(data, xxlb);
                            dictionaryList.Add(rowdic);

                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.quanrizhipeigeng).ToString()));
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.yijisushilitebie).ToString()));
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.yijizhipeigeng).ToString()));
                        }
                        break;

                    case (int) XXLBType.guangbozhipeigeng:
                        {
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.guangbozhipeigeng).ToString()));
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.quanrizhipeigeng).ToString()));
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.yijisushilitebie).ToString()));
                        }
                        break;
                    case (int) XXLBType.kongzhipeigeng:
                        {
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.kongzhipeigeng).ToString()));
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.yijisushilitebie).ToString()));
                            dictionaryList.Add(GetDataDictionary(data, ((int) XXLBType.yijizhipeigeng).ToString()));
                        }
                        break;

                    default:
                        {
                            dictionaryList.Add(data);
                        }
                        break;
                }
            }


            foreach (var item in ModelFormulaItems)
            {
                try
                {
                    // Same per-formula flow as the DataSet form, including wrapping any failure in
                    // a new exception that names the formula.
                    if (item.CanRun)
                    {
                        foreach (var dictionary in dictionaryList)
                        {

                            if (item.RunType == FormulaCommenInt.RunType3)
                            {
                                short gjcf = 0;
                                if (item.HasJTableGjcf)
                                {
                                    var gjcfTable = dictionary[item.JTableGjcfName];

                                    if (gjcfTable == null || gjcfTable.Count == 0)
                                    {
                                        continue;
                                    }

                                    // The first row of the gjcf rows supplies the single gjcf
                                    // value for a RunType3 run.
                                    gjcf = Convert.ToInt16(gjcfTable[0]["gjcf"]);
                                }


                                ValidateFormula(tableSetting, split, item, dictionary, gjcf);
                            }
                            else
                            {
                                if (item.HasJTableGjcf)
                                {
                                    gjcfTableValidate(split, item, dictionary, item.JTableGjcfName);
                                }
                                else
                                {
                                    ValidateFormula(tableSetting, split, item, dictionary);
                                }

                            }

                        }
                    }

                }
                catch (Exception ex)
                {
                    string message = "公式 " + item.FormulaID + " 执行错误：" + item.Formula;
                    Loger.Debug(message);
                    Loger.Debug(ex);
                    throw new Exception(message);
                }

            }

            return ValidateResult;

        }

        /// <summary>
        /// Same one-row-at-a-time pairing as the DataSet form, done by swapping the list objects
        /// stored under the two table names instead of adding and removing tables.
        /// </summary>
        void gjcfTableValidate(int split, ModelFormulaItem Mitem, Dictionary<string, List<DataRow>> data, string tablename)
        {
            List<DataRow> rows = data[tablename];

            // tablename must be a key of _gjcfTableDic, and both table names must be present in
            // data.
            List<DataRow> rowsGjcf = data[_gjcfTableDic[tablename]];



            // Example: rows with gjcf 1 and 2 and partner rows with gjcf 2 give two runs, the
            // first with an empty partner list and the second with the matching row.
            for (int i = 0; i < rows.Count; i++)
            {
                var newRows = new List<DataRow>();

                var newRowsGjcf = new List<DataRow>();

                newRows.Add(rows[i]);
                short rowGjcf = Convert.ToInt16(rows[i]["gjcf"]);

                for (int j = 0; j < rowsGjcf.Count; j++)
                {
                    short gjcfValue = Convert.ToInt16(rowsGjcf[j]["gjcf"]);

                    if (gjcfValue == rowGjcf)
                    {
                        newRowsGjcf.Add(rowsGjcf[j]);
                        break;
                    }
                }

                // These replace the dictionary entries, not the original lists, so the original
                // lists keep all their rows for the restore below.
                data[tablename] = newRows;
                data[_gjcfTableDic[tablename]] = newRowsGjcf;
                ValidateFormula(tableSetting, split, Mitem, data, rowGjcf);
            }

            // Puts the full lists back so later formulas see the complete data.
            data[tablename] = rows;
            data[_gjcfTableDic[tablename]] = rowsGjcf;

        }

        /// <summary>
        /// Same as the DataSet overload, but the action validates against the dictionary, and a
        /// failure also counts against the formula item.
        /// </summary>
        private void ValidateFormula(JTableSetting tableSetting, int split, ModelFormulaItem Mitem,
            Dictionary<string, List<DataRow>> ds, short gjcf = 0)
        {

            try
            {
                FormulaAction formulaAction = FormulaActionFactory.CreateFormulaAction(Mitem.RunType);

                formulaAction.InitialDate(ds, tableSetting, Mitem, split);

                ModelValidtip validTip = formulaAction.ValidateByDictionary();
                validTip.GJCF = gjcf;
                _validTip.Add(validTip);
                if (!validTip.Check)
                {
                    // The count is kept on the formula item, so it grows with every failing run of
                    // that formula, across slices and gjcf rows.
                    Mitem.NotPassCount++;
                    ValidateResult = false;
                }
            }
            catch (Exception ex)
            {
                Loger.DebugFormat("运行公式失败：ID{0} {1}", Mitem.FormulaID, Mitem.Formula);
                Loger.Debug(ex);
                throw;
            }
        }


        /// <summary>
        /// Builds a slice holding, for every table name in CommenTableName.ValidateJTablDataRows,
        /// only the rows whose zxxcfxxlb text equals filter. Each of those names must be a key in
        /// data; keys of data outside that set are not carried over.
        /// </summary>
        private Dictionary<string, List<DataRow>> GetDataDictionary(Dictionary<string, List<DataRow>> data, string filter)
        {
            // Copying the shared dictionary only supplies the key set; every value is replaced
            // below with a new list, so the shared lists are not modified.
            Dictionary<string, List<DataRow>> newDict = new Dictionary<string, List<DataRow>>(CommenTableName.ValidateJTablDataRows);

            foreach (var dicttable in CommenTableName.ValidateJTablDataRows.Keys)
            {
                newDict[dicttable]=new List<DataRow>();

                // Compares the column as text, so the category code must match its string form
                // exactly.
                foreach (DataRow dr in data[dicttable])
                {
                    if (dr["zxxcfxxlb"].ToString() == filter)
                    {
                        newDict[dicttable].Add(dr);
                    }
                }

            }

            return newDict;

        }

        #region 新的数据逻辑实用了字典数据结构
        /// <summary>
        /// Only records non-empty entries in TableNames; unlike the DataSet overload, nothing is
        /// removed from data.
        /// </summary>
        public void RemoveNoDataTableAndGetHaveDataTableNames(Dictionary<string, List<DataRow>> data)
        {
            foreach (var item in data.Keys)
            {
                if (data[item].Count != 0)
                {
                    TableNames.Add(item);
                }
            }
        }

        #endregion

    }
}
