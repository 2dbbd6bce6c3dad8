/*
 * Loads the year-over-year comparison items from a spreadsheet chosen by the user's region code
 * and serves them, split into j1 and j2 lists, through one lazily created instance. On first
 * access, Instance builds the object: field initializers set the formula folder, then the
 * constructor calls InitialData, which picks the file through setting_jbdbyyFileName and parses
 * it. GetLastSql and its two helpers read the previous year's rows for one unit from the
 * configured database. They then rename the result tables so the comparison code can find them by
 * name.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using GemBox.Spreadsheet;
using log4net;

namespace Beldevo.Year_2020_Rep.FormulaService
{
    /// <summary>
    /// 校校同比增减异常变更公式单例类
    /// </summary>
    public class setting_jbdbyy
    {
        private static readonly object _padlock = new object();
        private List<jblrdbvalidtip> _j1jblrdbvalidtipCollection;

        private List<jblrdbvalidtip> _j2jblrdbvalidtipCollection;
        private static setting_jbdbyy _instance;

        private ILog Log = LogManager.GetLogger("setting_jbdbyy");
        /// <summary>
        /// Field initializers run before the constructor body, so both paths are set when
        /// InitialData reads setting_jbdbyyFileName.
        /// </summary>
        private string path = Path.Combine(UserContext.Instance.CurrentYearConfigPath, "Formula", "setting_jbdbyy");
        private string pathQuanGuo = Path.Combine(UserContext.Instance.CurrentYearConfigPath, "Formula", "setting_jbdbyy", "00.xlsx");

        public string setting_jbdbyyFileName
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                // Tries the full region code, then shorter prefixes, then 00.xlsx; e.g. 123456789
                // tries 123456789.xlsx, 123456.xlsx, 1234.xlsx and 12.xlsx in that order, and
                // codes of any length other than 9, 6, 4 or 2 go straight to 00.xlsx.
                string filePath = null;
                string dqdm = UserContext.Instance.Account.DQDM;
                if (dqdm.Length == 9)
                {
                    filePath = Path.Combine(path, dqdm + ".xlsx");
                    if (!File.Exists(filePath))
                    {
                        filePath = Path.Combine(path, dqdm.Remove(6) + ".xlsx");
                        if (!File.Exists(filePath))
                        {
                            filePath = Path.Combine(path, dqdm.Remove(4) + ".xlsx");
                            if (!File.Exists(filePath))
                            {
                                filePath = Path.Combine(path, dqdm.Remove(2) + ".xlsx");
                                if (!File.Exists(filePath))
                                {
                                    filePath = pathQuanGuo;
                                }
                            }
                        }
                    }
                }
                else if (dqdm.Length == 6)
                {
                    filePath = Path.Combine(path, dqdm + ".xlsx");
                    if (!File.Exists(filePath))
                    {
                        filePath = Path.Combine(path, dqdm.Remove(4) + ".xlsx");
                        if (!File.Exists(filePath))
                        {
                            filePath = Path.Combine(path, dqdm.Remove(2) + ".xlsx");
                            if (!File.Exists(filePath))
                            {
                                filePath = pathQuanGuo;
                            }
                        }
                    }
                }
                else if (dqdm.Length == 4)
                {
                    filePath = Path.Combine(path, dqdm + ".xlsx");
                    if (!File.Exists(filePath))
                    {
                        filePath = Path.Combine(path, dqdm.Remove(2) + ".xlsx");
                        if (!File.Exists(filePath))
                        {
                            filePath = pathQuanGuo;
                        }
                    }
                }
                else if (dqdm.Length == 2)
                {
                    filePath = Path.Combine(path, dqdm + ".xlsx");
                    if (!File.Exists(filePath))
                    {
                        filePath = pathQuanGuo;
                    }
                }
                else
                {
                    filePath = pathQuanGuo;
                }
                // The national path is returned even if that file does not exist;
                // Havesetting_jbdbyyFile reports whether the chosen path exists.
                return filePath;
            }
        }

        public bool Havesetting_jbdbyyFile
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return File.Exists(setting_jbdbyyFileName);
            }
        }

        public static setting_jbdbyy Instance
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                // The outer test avoids locking once the instance exists, and the inner test keeps
                // two first callers from each building one; a load error escapes this getter and
                // leaves _instance null for the next access.
                if (_instance == null)
                {
                    lock (_padlock)
                    {
                        if (_instance == null)
                        {
                            _instance = new setting_jbdbyy();
                        }
                    }
                }
                return _instance;
            }
        }

        public List<jblrdbvalidtip> J1jblrdbvalidtipCollection
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return _j1jblrdbvalidtipCollection;
            }
            [System.Diagnostics.DebuggerHidden]
            set
            {
                _j1jblrdbvalidtipCollection = value;
            }
        }

        public List<jblrdbvalidtip> J2jblrdbvalidtipCollection
        {
            [System.Diagnostics.DebuggerHidden]
            get
            {
                return _j2jblrdbvalidtipCollection;
            }
            [System.Diagnostics.DebuggerHidden]
            set
            {
                _j2jblrdbvalidtipCollection = value;
            }
        }

        public setting_jbdbyy()
        {
            // Both lists are filled from the spreadsheet as soon as the object is built.
            InitialData();
        }

        public DataSet GetLastSql(string TableName, string dwdm, Int16 xxlbdm, ModelComparedSetting comparSetting)
        {
            DataSet dataSet = null;
            // Only j1 and j2 table names are handled; any other name returns null.
            if (TableName.StartsWith("j1"))
            {
                dataSet = Instance.GetJ1LastSql(dwdm, comparSetting);
            }
            else if (TableName.StartsWith("j2"))
            {
                dataSet = Instance.GetJ2LastSql(dwdm, xxlbdm, comparSetting);
            }
            return dataSet;
        }

        public DataSet GetJ1LastSql(string dwdm, ModelComparedSetting comparSetting)
        {
            DataSet dataSet = null;
            StringBuilder builder = null;
            // Four SELECTs run in one batch for the unit; MySQL and SQL Server qualify tables with
            // LastDataBase (SQL Server adds dbo), while SQLite opens LastConnectionString instead,
            // and any other option returns null.
            switch (DataBaseHelper.Manager.DataBaseOption)
            {
                case DataBaseOptions.mysql:
                    // MySQL treats a backslash in a string literal as an escape, so only this
                    // branch also doubles backslashes.
                    builder = new StringBuilder(string.Format(
                        "SELECT * FROM {1}.j1_1 WHERE dwdm='{0}';\r\nSELECT * FROM {1}.j1_2 WHERE dwdm='{0}';\r\nSELECT * FROM {1}.j1_3 WHERE dwdm='{0}';\r\nSELECT * FROM {1}.j1_7 WHERE dwdm='{0}';\r\n",
                            EscapeSqlLiteral(dwdm, true), comparSetting.LastDataBase));
                    dataSet = DataBaseHelper.GetDataSet(builder.ToString());
                    break;
                case DataBaseOptions.sqlserver:
                    builder = new StringBuilder(string.Format(
                        "SELECT * FROM {1}.dbo.j1_1 WHERE dwdm='{0}';\r\nSELECT * FROM {1}.dbo.j1_2 WHERE dwdm='{0}';\r\nSELECT * FROM {1}.dbo.j1_3 WHERE dwdm='{0}';\r\nSELECT * FROM {1}.dbo.j1_7 WHERE dwdm='{0}';\r\n",
                            EscapeSqlLiteral(dwdm, false), comparSetting.LastDataBase));
                    dataSet = DataBaseHelper.GetDataSet(builder.ToString());
                    break;
                case DataBaseOptions.sqlite:
                    builder = new StringBuilder(string.Format(
                        "SELECT * FROM j1_1 WHERE dwdm='{0}';\r\nSELECT * FROM j1_2 WHERE dwdm='{0}';\r\nSELECT * FROM j1_3 WHERE dwdm='{0}';\r\nSELECT * FROM j1_7 WHERE dwdm='{0}';\r\n",
                            EscapeSqlLiteral(dwdm, false)));
                    dataSet = SQLiteHelper.ExecuteDataSet(comparSetting.LastConnectionString, builder.ToString());
                    break;
            }
            if (dataSet != null)
            {
                // Result tables arrive in statement order and are renamed so callers can find them
                // as j1_1, j1_2, j1_3 and j1_7; this expects all four to come back.
                dataSet.Tables[0].TableName = "j1_1";
                dataSet.Tables[1].TableName = "j1_2";
                dataSet.Tables[2].TableName = "j1_3";
                dataSet.Tables[3].TableName = "j1_7";
            }
            return dataSet;
        }

        public DataSet GetJ2LastSql(string dwdm, Int16 xxlbdm, ModelComparedSetting comparSetting)
        {
            DataSet dataSet = null;
            StringBuilder builder = null;
            switch (DataBaseHelper.Manager.DataBaseOption)
            {
                case DataBaseOptions.mysql:
                    // Rows with zxxcfxxlb 0 are matched on xxlbdm, other rows on zxxcfxxlb; e.g.
                    // with xxlbdm 5, a row with zxxcfxxlb 0 and xxlbdm 5 matches, and so does a
                    // row with zxxcfxxlb 5 whatever its xxlbdm.
                    builder =
                        new StringBuilder(
                            string.Format(
                                "SELECT * FROM {1}.j2_1 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={2} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={2} END;\r\nSELECT * FROM {1}.j2_2 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={2} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={2} END;\r\nSELECT * FROM {1}.j2_3 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={2} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={2} END;\r\nSELECT * FROM {1}.j2_6 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={2} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={2} END;\r\n",
                                EscapeSqlLiteral(dwdm, true), comparSetting.LastDataBase, xxlbdm));
                    dataSet = DataBaseHelper.GetDataSet(builder.ToString());
                    break;
                case DataBaseOptions.sqlserver:
                    // SQL Server's CASE cannot yield a predicate, so each CASE returns 1 for a
                    // matching row and is compared with 1, giving the same row filter as the other
                    // branches.
                    builder =
                        new StringBuilder(
                            string.Format(
                                "SELECT * FROM {1}.dbo.j2_1 WHERE dwdm='{0}' AND ((CASE WHEN (zxxcfxxlb=0 and xxlbdm = {2}) THEN 1 END)=1 OR (CASE WHEN (zxxcfxxlb!=0 and zxxcfxxlb={2}) THEN 1 END)=1);\r\nSELECT * FROM {1}.dbo.j2_2 WHERE dwdm='{0}' AND ((CASE WHEN (zxxcfxxlb=0 and xxlbdm = {2}) THEN 1 END)=1 OR (CASE WHEN (zxxcfxxlb!=0 and zxxcfxxlb={2}) THEN 1 END)=1);\r\nSELECT * FROM {1}.dbo.j2_3 WHERE dwdm='{0}' AND ((CASE WHEN (zxxcfxxlb=0 and xxlbdm = {2}) THEN 1 END)=1 OR (CASE WHEN (zxxcfxxlb!=0 and zxxcfxxlb={2}) THEN 1 END)=1);\r\nSELECT * FROM {1}.dbo.j2_6 WHERE dwdm='{0}' AND ((CASE WHEN (zxxcfxxlb=0 and xxlbdm = {2}) THEN 1 END)=1 OR (CASE WHEN (zxxcfxxlb!=0 and zxxcfxxlb={2}) THEN 1 END)=1);\r\n" ,
                                EscapeSqlLiteral(dwdm, false), comparSetting.LastDataBase, xxlbdm));
                    dataSet = DataBaseHelper.GetDataSet(builder.ToString());
                    break;
                case DataBaseOptions.sqlite:
                    builder =
                        new StringBuilder(
                            string.Format(
                                "SELECT * FROM j2_1 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={1} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={1} END;\r\nSELECT * FROM j2_2 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={1} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={1} END;\r\nSELECT * FROM j2_3 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={1} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={1} END;\r\nSELECT * FROM j2_6 WHERE dwdm='{0}' and CASE WHEN zxxcfxxlb=0 THEN xxlbdm={1} WHEN zxxcfxxlb!=0 THEN zxxcfxxlb={1} END;\r\n",
                                EscapeSqlLiteral(dwdm, false), xxlbdm));
                    dataSet = SQLiteHelper.ExecuteDataSet(comparSetting.LastConnectionString, builder.ToString());
                    break;
            }
            if (dataSet != null)
            {
                // Same positional renaming as the j1 set, with j2_6 as the fourth table.
                dataSet.Tables[0].TableName = "j2_1";
                dataSet.Tables[1].TableName = "j2_2";
                dataSet.Tables[2].TableName = "j2_3";
                dataSet.Tables[3].TableName = "j2_6";
            }
            return dataSet;
        }

        /// <summary>
        /// 转义SQL字符串常量中的特殊字符
        /// </summary>
        private static string EscapeSqlLiteral(string value, bool escapeBackslash)
        {
            // Null passes through unchanged.
            if (value == null)
            {
                return null;
            }
            if (escapeBackslash)
            {
                // Backslashes first, then single quotes: a\b'c becomes a\\b''c with
                // escapeBackslash and a\b''c without it.
                value = value.Replace("\\", "\\\\");
            }
            return value.Replace("'", "''");
        }

        private void InitialData()
        {
            _j1jblrdbvalidtipCollection = new List<jblrdbvalidtip>();
            _j2jblrdbvalidtipCollection = new List<jblrdbvalidtip>();
            // Loading the spreadsheet here also means any file or format error aborts construction
            // of the instance.
            ExcelFile file = ExcelFile.Load(setting_jbdbyyFileName);
            var row = file.Worksheets[0].Rows.GetEnumerator();
            // The first MoveNext skips the header row; the loop then parses each remaining row.
            if (row.MoveNext())
            {
                while (row.MoveNext())
                {
                    var currentRow = row.Current;
                    // Rows with an empty first cell are ignored, and rows with an empty cell at
                    // index 4 are dropped before being added.
                    if (currentRow.Cells[0].Value != null)
                    {
                        try
                        {
                            jblrdbvalidtip jblrdbvalidtip = new jblrdbvalidtip();
                            jblrdbvalidtip.LastJBDM = currentRow.Cells[0].Value.ToString().Trim();
                            jblrdbvalidtip.JBDM = currentRow.Cells[1].Value.ToString().Trim();
                            jblrdbvalidtip.ZBMC = currentRow.Cells[2].Value.ToString().Trim();
                            if (currentRow.Cells[4].Value == null)
                            {
                                continue;
                            }
                            jblrdbvalidtip.LastZBDM = currentRow.Cells[4].Value.ToString().Trim();
                            jblrdbvalidtip.ZBDM = currentRow.Cells[5].Value.ToString().Trim();
                            // Cells 9 and 10 hold the lower and upper ratio limits used by
                            // Validate(list); an empty cell leaves the property unset.
                            var data = currentRow.Cells[9].Value;
                            if (data != null)
                            {
                                jblrdbvalidtip.Minvalue = Convert.ToDouble(data);
                            }
                            data = currentRow.Cells[10].Value;
                            if (data != null)
                            {
                                jblrdbvalidtip.Maxvalue = Convert.ToDouble(data);
                            }
                            // Items are split by current-year table prefix, so anything not
                            // starting with j1 goes into the j2 list.
                            if (jblrdbvalidtip.JBDM.StartsWith("j1"))
                            {
                                _j1jblrdbvalidtipCollection.Add(jblrdbvalidtip);
                            }
                            else
                            {
                                _j2jblrdbvalidtipCollection.Add(jblrdbvalidtip);
                            }
                        }
                        catch (Exception)
                        {
                            // An empty required cell or a non-numeric limit throws; the row index
                            // is logged and the exception rethrown, stopping the load.
                            Log.DebugFormat("第{0}行：错误", currentRow.Index);
                            throw;
                        }

                    }
                }
            }
        }
    }
}
