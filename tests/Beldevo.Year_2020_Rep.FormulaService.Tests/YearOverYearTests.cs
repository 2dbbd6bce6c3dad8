/*
 * Checks the comparison of this year's report with last year's. The tests cover which thresholds
 * workbook under Formula/setting_jbdbyy is chosen for a region code and what it holds. They also
 * cover how a change past its bounds is stored in jblrdbvalidtip until a reason is given, when
 * such records are deleted, and how GetLastSql reads last year's tables. The constructor empties
 * the formula library, so these tests run without the ReportLibrary formulas. Staff builds a
 * one-value j1_1 report of jzgzs, which is used for both years.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Beldevo.Year_2020_Rep.Configuration;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Formula.ValidTipService;
using Beldevo.Year_2020_Rep.FormulaService;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class YearOverYearTests
    {
        /// <summary>
        /// The eight tables GetLastSql is expected to read: four for a j1 table and four for a j2
        /// table.
        /// </summary>
        private static readonly string[] LastYearTables = { "j1_1", "j1_2", "j1_3", "j1_7", "j2_1", "j2_2", "j2_3", "j2_6" };

        public YearOverYearTests()
        {
            EmptyLibrary();
        }

        private static DataSet Staff(int count)
        {
            return Report(Table("j1_1", "zxxcfxxlb,jzgzs", new object[] { 0, count }));
        }

        private static List<string> Stored()
        {
            return DataBaseHelper.ExecuteDataTable("SELECT DWDM, ZBDM, CurrentValue, LastValue, ZengJian, ChangeType, ChangeReason FROM jblrdbvalidtip").Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray)).ToList();
        }

        [Fact]
        public void ThresholdsFileIsChosenByRegionCode()
        {
            string folder = Path.Combine(ConfigPath, "Formula", "setting_jbdbyy");
            // Copies of the default 00.xlsx under a two-digit name and a six-digit name. The
            // finally block deletes them and restores DQDM so later tests see the shipped setting.
            File.Copy(Path.Combine(folder, "00.xlsx"), Path.Combine(folder, "11.xlsx"));
            File.Copy(Path.Combine(folder, "00.xlsx"), Path.Combine(folder, "110101.xlsx"));
            try
            {
                // Expected choices: 110101.xlsx for 110101001, 11.xlsx for 110102, and 00.xlsx
                // when neither matches, as for 120101001.
                Dictionary<string, string> chosen = new[] { "110101001", "110102", "120101001" }.ToDictionary(d => d, d =>
                {
                    UserContext.Instance.Account.DQDM = d;
                    return Path.GetFileName(new setting_jbdbyy().setting_jbdbyyFileName);
                });

                Assert.Equal(new[] { "110101.xlsx", "11.xlsx", "00.xlsx" }, chosen.Values);
            }
            finally
            {
                UserContext.Instance.Account.DQDM = "110101";
                File.Delete(Path.Combine(folder, "11.xlsx"));
                File.Delete(Path.Combine(folder, "110101.xlsx"));
            }
        }

        [Fact]
        public void ThresholdsAreReadIntoTheJ1AndJ2Lists()
        {
            setting_jbdbyy setting = new setting_jbdbyy();

            jblrdbvalidtip j1 = setting.J1jblrdbvalidtipCollection.Single();
            // The shipped workbook holds one j1 row, jzgzs in j1_1 with bounds -0.3 and 0.3, and
            // one j2 row, zxszs.
            Assert.Equal(new object[] { "j1_1", "j1_1", "教职工总数", "jzgzs", "jzgzs", -0.3, 0.3 },
                new object[] { j1.LastJBDM, j1.JBDM, j1.ZBMC, j1.LastZBDM, j1.ZBDM, j1.Minvalue, j1.Maxvalue });
            Assert.Equal("zxszs", setting.J2jblrdbvalidtipCollection.Single().ZBDM);
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void AChangePastABoundIsStoredUntilExplained(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            JTableValidate validate = new JTableValidate();

            // 120 against 100 is a rise of 0.2, inside 0.3, so nothing is stored.
            Assert.True(validate.ValidateAndSavejblrdbvalidtipList(Staff(120), Staff(100), School(), 1));
            Assert.Empty(Stored());

            Assert.False(validate.ValidateAndSaveModelValidtipList(Staff(60), Staff(100), School(), 1));
            // 60 against 100 is a fall of 0.4. The stored ZengJian is -0.4 × 10000 = -4000, with
            // ChangeType 2, and the four-argument ValidateAndSaveModelValidtipList stores it too.
            Assert.Equal(new[] { "110101001|jzgzs|60|100|-4000|2|" }, Stored());
            // Without a ChangeReason, the record keeps the save failing.
            Assert.False(validate.ValidateAndSavejblrdbvalidtipList(Staff(60), Staff(100), School(), 1));

            DataBaseHelper.ExecuteNonQuery(null, "UPDATE jblrdbvalidtip SET ChangeReason='学校合并'");
            string sql = "";
            // Once ChangeReason is set, the Insert save succeeds and the reason is kept.
            Assert.True(validate.ValidateAndSaveModelValidtipList(Staff(60), Staff(100), School(), 1, ValidTypeOptions.Insert, ref sql));
            Assert.Equal(new[] { "110101001|jzgzs|60|100|-4000|2|学校合并" }, Stored());

            // With no change, the record is removed.
            Assert.True(validate.ValidateAndSavejblrdbvalidtipList(Staff(100), Staff(100), School(), 1));
            Assert.Empty(Stored());

            // 157 against 100 is a rise of 0.57, past 0.3, giving ZengJian 0.57 × 10000 = 5700 and
            // ChangeType 1.
            validate.ValidateAndSavejblrdbvalidtipList(Staff(157), Staff(100), School(), 1);
            Assert.Equal(new[] { "110101001|jzgzs|157|100|5700|1|" }, Stored());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void RecordsAreDeletedForSchoolsNotCompared(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            JTableValidate validate = new JTableValidate();
            JTableSetting notFirstLevel = School();
            // JGS 2 instead of School()'s 1; a save for such a school is expected to delete the
            // records.
            notFirstLevel.JGS = 2;
            validate.ValidateAndSavejblrdbvalidtipList(Staff(60), Staff(100), School(), 1);

            Assert.True(validate.ValidateAndSavejblrdbvalidtipList(Staff(60), Staff(100), notFirstLevel, 1));
            Assert.Empty(Stored());

            validate.ValidateAndSavejblrdbvalidtipList(Staff(60), Staff(100), School(), 1);
            // A school row with ZXXLB 2 for the same code also leads to deletion on the next save.
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO school (DWDM, ZXXLB) VALUES ('110101001', 2)");
            validate.ValidateAndSavejblrdbvalidtipList(Staff(60), Staff(100), School(), 1);
            Assert.Empty(Stored());
        }

        [Fact]
        public void WithoutLastYearsDataOnlyASchoolThatChangedRegionKeepsItsRecords()
        {
            UseDataBase(DataBaseOptions.mysql);
            JTableValidate validate = new JTableValidate();
            validate.ValidateAndSavejblrdbvalidtipList(Staff(60), Staff(100), School(), 1);
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO transregionalschool (DWDM) VALUES ('110101001')");

            // With an empty last-year DataSet, the record stays only while the school is listed in
            // transregionalschool.
            validate.ValidateAndSavejblrdbvalidtipList(Staff(60), new DataSet(), School(), 1);
            Assert.Single(Stored());

            DataBaseHelper.ExecuteNonQuery(null, "DELETE FROM transregionalschool");
            validate.ValidateAndSavejblrdbvalidtipList(Staff(60), new DataSet(), School(), 1);
            Assert.Empty(Stored());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void LastSqlReadsLastYearsFourTables(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            ModelComparedSetting compared = new ModelComparedSetting();
            string prefix = "";
            DataBaseManager current = DataBaseHelper.Manager;
            if (dataBase == DataBaseOptions.mysql)
            {
                // On MySQL, last year's tables sit in another database and are named with its
                // prefix. On SQLite, they go in a separate file, with DataBaseHelper pointed at it
                // only while the tables are created.
                compared.LastDataBase = Environment.GetEnvironmentVariable("FORMULASERVICE_MYSQL_LASTDATABASE") ?? "beldevo_2019";
                prefix = compared.LastDataBase + ".";
            }
            else
            {
                compared.LastConnectionString = "Data Source=" + NewSqliteFile();
                DataBaseHelper.Manager = new DataBaseManager { DataBaseOption = dataBase, ConnectionString = compared.LastConnectionString };
            }
            foreach (string table in LastYearTables)
            {
                // Each table gets two rows for 110101001 and one for the code o'k, which the
                // doubled quote inserts.
                DataBaseHelper.ExecuteNonQuery(null, string.Format("DROP TABLE IF EXISTS {0}{1}; CREATE TABLE {0}{1} (dwdm VARCHAR(20), zxxcfxxlb INT, xxlbdm INT, v INT); " +
                    "INSERT INTO {0}{1} VALUES ('110101001', 0, 411, 1), ('110101001', 413, 412, 2), ('o''k', 0, 411, 3);", prefix, table));
            }
            // The current database is restored before GetLastSql, which finds last year's data
            // through compared.
            DataBaseHelper.Manager = current;

            DataSet j1 = setting_jbdbyy.Instance.GetLastSql("j1_1", "110101001", 411, compared);
            DataSet j2 = setting_jbdbyy.Instance.GetLastSql("j2_1", "110101001", 413, compared);
            DataSet quoted = setting_jbdbyy.Instance.GetLastSql("j2_1", "o'k", 411, compared);

            // Expected results: j1_7 returns both rows of 110101001, j2_6 returns only the v 2 row
            // when 413 is given, and the code o'k is matched despite its apostrophe.
            Assert.Equal(new[] { "j1_1", "j1_2", "j1_3", "j1_7" }, j1.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(2, j1.Tables[3].Rows.Count);
            Assert.Equal(new[] { "j2_1", "j2_2", "j2_3", "j2_6" }, j2.Tables.Cast<DataTable>().Select(t => t.TableName));
            Assert.Equal(2, Convert.ToInt32(j2.Tables[3].Rows.Cast<DataRow>().Single()["v"]));
            Assert.Equal(3, Convert.ToInt32(quoted.Tables[0].Rows.Cast<DataRow>().Single()["v"]));
        }
    }
}
