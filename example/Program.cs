/*
 * Runs the library end to end against a throwaway SQLite database. It points configuration and the
 * database at a new temporary folder and creates the tables from Sql/Schema.sql. It then registers
 * two formulas on table j1_1, compiles them and, only if compiling succeeds, marks the queue
 * runnable. Finally it validates a one-row report for one school and prints the tips held in
 * memory next to the rows stored in validtip. The setup order matters: the config path and
 * DataBaseHelper.Manager must be set before anything reads configuration or touches the database.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.ValidTipService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model.Enums;

namespace Beldevo.Year_2020_Rep.FormulaService.Example
{
    /// <summary>
    /// What a caller of the library does: keep formulas, compile them, validate one school's report and store the failed checks.
    /// </summary>
    public class Program
    {
        public static int Main()
        {
            // 配置和数据库放在临时目录
            string folder = Path.Combine(Path.GetTempPath(), "formulaservice-example-" + Guid.NewGuid().ToString("N"));
            // FenColumnConfigHelper reads its file from this path once and caches the result, so
            // the path has to be set before anything reads configuration.
            UserContext.Instance.CurrentYearConfigPath = Path.Combine(folder, "Config", "2020");
            Directory.CreateDirectory(folder);
            // Replaces the default manager, whose option would be mysql, so every later
            // DataBaseHelper call opens a SQLite connection to report.db.
            DataBaseHelper.Manager = new DataBaseManager { DataBaseOption = DataBaseOptions.sqlite, ConnectionString = "Data Source=" + Path.Combine(folder, "report.db") };
            // A null transaction makes ExecuteNonQuery open and close its own connection, so the
            // schema script runs by itself.
            DataBaseHelper.ExecuteNonQuery(null, File.ReadAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Sql", "Schema.sql")));

            // 两条公式，第二条带中间结果
            JTableFormulaManager manager = new JTableFormulaManager();
            manager.AddorSaveFormula(Formula("1001", "a + b == c"));
            ModelFormulaItem second = Formula("1002", "a > c");
            second.IntermediateResultsList.Add(Formula("1002", "a + b"));
            manager.AddorSaveFormula(second);

            string msg;
            // On failure the process exits with 1 before any validation runs.
            if (!manager.CompileAllFormulaToDll(out msg, new Dictionary<string, string>()))
            {
                Console.WriteLine("compile failed: " + msg);
                return 1;
            }
            // Called only once compilation has succeeded.
            JTableFormulaQueue.Instance.SetAllCanRun();

            // 一所学校的报表：1001 通过，1002 不通过
            DataTable j1_1 = new DataTable("j1_1");
            j1_1.Columns.Add("zxxcfxxlb", typeof(short));
            foreach (string column in new[] { "a", "b", "c" })
            {
                j1_1.Columns.Add(column, typeof(double));
            }
            // The row holds zxxcfxxlb=0, a=1, b=2 and c=3. Formula 1001 gives 1 + 2 == 3, which is
            // true, and formula 1002 gives 1 > 3, which is false.
            j1_1.Rows.Add(0, 1, 2, 3);
            DataSet report = new DataSet();
            report.Tables.Add(j1_1);
            JTableSetting school = new JTableSetting { DWDM = "110101001", DQDM = "110101", DWMC = "Example school", XXLBDM = 211, JGS = 1 };

            JTableValidate validate = new JTableValidate();
            bool passed = validate.ValidateAndSaveModelValidtipList(report, school, 1);

            Console.WriteLine("all explained: {0}", passed);
            foreach (var tip in validate.GetModelValidtipList())
            {
                Console.WriteLine("tip {0}: Check={1} CELLField={2} Fresult={3}", tip.FormulaID, tip.Check, tip.CELLField, tip.Fresult);
            }
            // Reads the stored rows back directly, to show what the validation wrote to the
            // database.
            foreach (DataRow row in DataBaseHelper.ExecuteDataTable("SELECT DWDM, FormulaID, CELLField, Fresult FROM validtip").Rows)
            {
                Console.WriteLine("validtip row: {0}", string.Join(" | ", row.ItemArray));
            }
            return 0;
        }

        /// <summary>
        /// Builds a formula on j1_1 and maps each of a, b and c that appears as a substring of the
        /// text to the j1_1 column of the same name. For "a &gt; c" that adds the mappings a and c;
        /// for "a + b" it adds a and b.
        /// </summary>
        private static ModelFormulaItem Formula(string id, string formula)
        {
            ModelFormulaItem item = new ModelFormulaItem { FormulaID = id, Formula = formula, RunType = 1, SplitState = 1, DbTableName = "j1_1" };
            item.DbTableNames.Add("j1_1");
            foreach (string name in new[] { "a", "b", "c" })
            {
                if (formula.Contains(name))
                {
                    item.ModelParamMapColumnList.Add(new ModelParamMapColumn(id, name, "j1_1", name, 1));
                }
            }
            return item;
        }
    }
}
