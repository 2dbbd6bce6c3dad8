/*
 * Sets up state shared by every test class. The static constructor copies the Config/2020 folder
 * shipped beside the test binaries into a fresh temporary folder, writes FenColumn.txt and points
 * UserContext at that copy with region 110101. The helpers build formulas, parameters, report
 * tables and the row dictionary. UseDataBase gives a test an empty SQLite file or a reset MySQL
 * database built from Sql/Schema.sql. Parallel runs are turned off for the assembly because
 * UserContext, the formula queue and DataBaseHelper.Manager are process-wide.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace FormulaService.Tests
{
    /// <summary>
    /// The process-wide setting of the tests: a copy of the shipped Config in a temporary folder,
    /// with j1_1.fen kept in fen, and the databases.
    /// </summary>
    internal static class TestData
    {
        /// <summary>
        /// A new GUID for each process keeps separate runs from sharing config copies or SQLite
        /// files.
        /// </summary>
        public static readonly string Folder = Path.Combine(Path.GetTempPath(), "formulaservice-tests-" + Guid.NewGuid().ToString("N"));

        static TestData()
        {
            string source = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "2020");
            foreach (string file in Directory.GetFiles(source, "*", SearchOption.AllDirectories))
            {
                // Keeps each file's path relative to the source folder; the + 1 drops the
                // separator that follows it.
                string target = Path.Combine(ConfigPath, file.Substring(source.Length + 1));
                Directory.CreateDirectory(Path.GetDirectoryName(target));
                File.Copy(file, target);
            }
            // Written after the copy, so it overwrites any shipped FenColumn.txt.
            File.WriteAllText(Path.Combine(ConfigPath, "FenColumn.txt"), "j1_1.fen\n");
            UserContext.Instance.CurrentYearConfigPath = ConfigPath;
            // YearOverYearTests changes this DQDM while choosing a thresholds file and then sets
            // it back to 110101.
            UserContext.Instance.Account = new ModelAccount { DQDM = "110101" };
        }

        public static string ConfigPath
        {
            get { return Path.Combine(Folder, "Config", "2020"); }
        }

        /// <summary>
        /// The formula library, emptied.
        /// </summary>
        public static JTableFormulaManager EmptyLibrary()
        {
            JTableFormulaManager manager = new JTableFormulaManager();
            // ReportLibrary saves its formulas into the manager returned here. YearOverYearTests
            // calls this on its own.
            manager.ClearDate();
            return manager;
        }

        public static ModelFormulaItem NewFormula(string id, string formula, params ModelParamMapColumn[] parameters)
        {
            // Every formula starts with RunType 1, SplitState 1, runnable and in report j1;
            // callers change RunType where they need to.
            ModelFormulaItem item = new ModelFormulaItem { FormulaID = id, Formula = formula, RunType = 1, SplitState = 1, CanRun = true, JBDM = "j1" };
            foreach (ModelParamMapColumn parameter in parameters)
            {
                parameter.FormulaID = id;
                item.ModelParamMapColumnList.Add(parameter);
                // Each table name is collected once, in parameter order; parameters without a
                // table, such as Code ones, are skipped.
                if (!string.IsNullOrEmpty(parameter.DbTableName) && !item.DbTableNames.Contains(parameter.DbTableName))
                {
                    item.DbTableNames.Add(parameter.DbTableName);
                }
            }
            // The first table becomes DbTableName. A formula with no table-bound parameter falls
            // back to j1_1, which is also added so the list never stays empty.
            item.DbTableName = item.DbTableNames.FirstOrDefault() ?? "j1_1";
            if (item.DbTableNames.Count == 0)
            {
                item.DbTableNames.Add(item.DbTableName);
            }
            return item;
        }

        public static ModelParamMapColumn Cell(string name, string table, string column)
        {
            return new ModelParamMapColumn(null, name, table, column, 1);
        }

        public static ModelParamMapColumn Code(string name)
        {
            return new ModelParamMapColumn(null, name, null, null, 2);
        }

        public static Dictionary<string, string> Values(params string[] nameValues)
        {
            // Each item is split at every '='. An item without '=' throws on v[1], a repeated name
            // throws in ToDictionary, and any text after a second '=' is dropped.
            return nameValues.Select(v => v.Split('=')).ToDictionary(v => v[0], v => v[1]);
        }

        /// <summary>
        /// A report table; the column types are those of the first row's values.
        /// </summary>
        public static DataTable Table(string name, string columns, params object[][] rows)
        {
            DataTable table = new DataTable(name);
            string[] names = columns.Split(',');
            for (int i = 0; i < names.Length; i++)
            {
                // rows[0] must exist and have a non-null value for every column, or this throws.
                // For example, { 0, "11", 7 } gives columns of Int32, String and Int32.
                table.Columns.Add(names[i], rows[0][i].GetType());
            }
            foreach (object[] row in rows)
            {
                table.Rows.Add(row);
            }
            return table;
        }

        public static DataSet Report(params DataTable[] tables)
        {
            DataSet dataSet = new DataSet();
            dataSet.Tables.AddRange(tables);
            return dataSet;
        }

        /// <summary>
        /// The row dictionary of the real-time check, from a report.
        /// </summary>
        public static Dictionary<string, List<DataRow>> Rows(DataSet report)
        {
            // Fills the dictionary read from ValidateJTablDataRows rather than a new one, setting
            // one entry per table name.
            Dictionary<string, List<DataRow>> rows = Beldevo.Year_2020_Rep.Model.Commen.CommenTableName.ValidateJTablDataRows;
            foreach (DataTable table in report.Tables)
            {
                rows[table.TableName] = table.Rows.Cast<DataRow>().ToList();
            }
            return rows;
        }

        public static JTableSetting School(string dwdm = "110101001", short xxlbdm = 211)
        {
            // DQDM is the first six digits of the school code, so School("120101001") falls in
            // region 120101.
            return new JTableSetting { DWDM = dwdm, DQDM = dwdm.Substring(0, 6), DWMC = "测试学校", LSGXDM = "1", XXLBDM = xxlbdm, JGS = 1 };
        }

        public static IEnumerable<object[]> EachDataBase()
        {
            // Every database theory runs once on SQLite and once on MySQL.
            yield return new object[] { DataBaseOptions.sqlite };
            yield return new object[] { DataBaseOptions.mysql };
        }

        /// <summary>
        /// Points DataBaseHelper at an empty database made from the shipped schema: a new SQLite file,
        /// or the MariaDB database of the setting FORMULASERVICE_MYSQL.
        /// </summary>
        public static void UseDataBase(DataBaseOptions option)
        {
            if (option == DataBaseOptions.sqlite)
            {
                // Each call makes a new SQLite file, so no rows carry over between tests.
                DataBaseHelper.Manager = new DataBaseManager { DataBaseOption = option, ConnectionString = "Data Source=" + NewSqliteFile() };
            }
            else
            {
                DataBaseHelper.Manager = new DataBaseManager { DataBaseOption = option, ConnectionString = MySqlConnectionString };
                // The MySQL database keeps its tables between runs, so these five are dropped
                // before the schema script runs.
                DataBaseHelper.ExecuteNonQuery(null, "DROP TABLE IF EXISTS validtip, validtiptemp, jblrdbvalidtip, school, transregionalschool");
            }
            // The whole schema file is sent as one command.
            DataBaseHelper.ExecuteNonQuery(null, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql", "Schema.sql")));
        }

        public static string NewSqliteFile()
        {
            Directory.CreateDirectory(Folder);
            return Path.Combine(Folder, Guid.NewGuid().ToString("N") + ".db");
        }

        public static string MySqlConnectionString
        {
            get
            {
                // The environment variable, when set, replaces the local default.
                return Environment.GetEnvironmentVariable("FORMULASERVICE_MYSQL")
                    ?? "Server=127.0.0.1;Port=3306;User ID=beldevo;Password=beldevo;Database=beldevo_2020;AllowLoadLocalInfile=true";
            }
        }
    }
}
