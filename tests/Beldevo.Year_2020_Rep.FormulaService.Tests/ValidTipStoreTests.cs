/*
 * Checks how JTableValidate writes validation tips to the validtip table, on SQLite and on MySQL,
 * using the ReportLibrary formulas and its ordinary report, in which more and row fail. Every test
 * starts from an empty database through UseDataBase and then runs one save path: a direct save,
 * generated insert SQL, a save by insert, a temporary check, removal of gjcf tips, or the CSV
 * batch. It then reads back the stored rows. The tests expect three things: only failed tips are
 * stored, an explanation in TipContent survives later saves, and only the tips of the schools and
 * formulas just validated are replaced.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.DataAccess.ValidTip;
using Beldevo.Year_2020_Rep.Formula.ValidTipService;
using Beldevo.Year_2020_Rep.FormulaService.FormulaService;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class ValidTipStoreTests : IClassFixture<ReportLibrary>
    {
        /// <summary>
        /// Ordering by DWDM and FormulaID makes the rows read from both databases comparable as
        /// lists.
        /// </summary>
        private const string StoredColumns = "DWDM,ZXXCFXXLB,GJCF,Reserved,FormulaID,DWOption,DQDM,Formula,FType,JBDM,TipContent,Fresult,DYOption,ERRORINFO,CELLField";

        public ValidTipStoreTests(ReportLibrary library)
        {
            // JTableFormulaQueue.Instance is process-wide, and a test in ValidationTests turns
            // every formula off, so all formulas are made runnable again here.
            JTableFormulaQueue.Instance.SetAllCanRun();
        }

        private static List<string> StoredTips()
        {
            return DataBaseHelper.ExecuteDataTable("SELECT " + StoredColumns + " FROM validtip ORDER BY DWDM, FormulaID").Rows.Cast<DataRow>()
                .Select(r => string.Join("|", r.ItemArray)).ToList();
        }

        private static List<string> StoredIds()
        {
            return DataBaseHelper.ExecuteDataTable("SELECT DWDM, FormulaID FROM validtip ORDER BY DWDM, FormulaID").Rows.Cast<DataRow>()
                .Select(r => r[0] + ":" + r[1]).ToList();
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void OnlyFailedTipsAreStoredAndAnExplanationIsKept(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            // A year-over-year record for the school, which the test expects this save to remove.
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO jblrdbvalidtip (DWDM, DQDM, JBDM, ZBDM) VALUES ('110101001', '110101', 'j1_1', 'jzgzs')");

            Assert.False(new JTableValidate().ValidateAndSaveModelValidtipList(ReportLibrary.OrdinaryReport(), School(), 1));
            // sum, code, fen and total hold, so only the two failing formulas are stored.
            Assert.Equal(new[] { "110101001:more", "110101001:row" }, StoredIds());
            Assert.Equal(0, DataBaseHelper.ExecuteDataTable("SELECT * FROM jblrdbvalidtip").Rows.Count);

            // With more explained but row not, the save still reports failure.
            DataBaseHelper.ExecuteNonQuery(null, "UPDATE validtip SET TipContent=@p0 WHERE FormulaID='more'", "学校已核实此数");
            Assert.False(new JTableValidate().ValidateAndSaveModelValidtipList(ReportLibrary.OrdinaryReport(), School(), 1));
            // A one-character explanation is not enough; the row-dictionary save still reports
            // failure.
            DataBaseHelper.ExecuteNonQuery(null, "UPDATE validtip SET TipContent=@p0 WHERE FormulaID='row'", "短");
            Assert.False(new JTableValidate().ValidateAndSaveModelValidtipList(Rows(ReportLibrary.OrdinaryReport()), School(), 1));
            DataBaseHelper.ExecuteNonQuery(null, "UPDATE validtip SET TipContent=@p0 WHERE FormulaID='row'", "x2 是正确的");

            // Once both failed tips carry an explanation, the save succeeds, and both explanations
            // are expected back exactly as written.
            Assert.True(new JTableValidate().ValidateAndSaveModelValidtipList(ReportLibrary.OrdinaryReport(), School(), 1));
            Assert.Equal(new[] { "学校已核实此数", "x2 是正确的" },
                DataBaseHelper.ExecuteDataTable("SELECT TipContent FROM validtip ORDER BY FormulaID").Rows.Cast<DataRow>().Select(r => r[0]));
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void InsertSqlStoresTheSameRows(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            string sql = "";
            // This save fills validtip. The apostrophe and backslash in the explanation then test
            // the quoting in the generated SQL.
            new JTableValidate().ValidateAndSaveModelValidtipList(ReportLibrary.OrdinaryReport(), School(), 1, ValidTypeOptions.UpdateOrDeleteInstensive, ref sql);
            DataBaseHelper.ExecuteNonQuery(null, "UPDATE validtip SET TipContent=@p0 WHERE FormulaID='more'", "它's \\ 对的");
            List<string> stored = StoredTips();
            DALValidTip dal = new DALValidTip();

            // This returns false because row still fails without an explanation. The SQL it leaves
            // in sql is run below.
            Assert.False(new JTableValidate().ValidateAndSaveValidtips(Rows(ReportLibrary.OrdinaryReport()), School(), 1, ValidTypeOptions.Insert, ref sql));

            // The temp table must exist before the SQL runs, and validtip is emptied in the same
            // batch. After the copy, validtip holds only what came through the SQL, which must
            // match the directly saved rows, explanation included.
            dal.CreateVaildTipTemp();
            DataBaseHelper.ExecuteNonQuery(null, sql + "DELETE FROM validtip;");
            dal.CopyDataFromTemp();
            Assert.Equal(stored, StoredTips());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void OneValidatorReplacesOnlyTheTipsOfTheFormulasRunForEachSchool(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            // An existing tip of another school.
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO validtip (DWDM, FormulaID) VALUES ('110101002', 'more')");
            JTableValidate validate = new JTableValidate();
            validate.ValidateAndSaveModelValidtipList(ReportLibrary.OrdinaryReport(), School(), 1);

            // School 110101002 sends only j1_2, so its row check fails on 1 >= 2. The test expects
            // its earlier more tip, and the first school's tips, to remain after this second call
            // on the same validator.
            validate.ValidateAndSaveModelValidtipList(Report(Table("j1_2", "zxxcfxxlb,x1,x2,y1,y2", new object[] { 0, 5, 1, 3, 2 })), School("110101002"), 1);

            Assert.Equal(new[] { "110101001:more", "110101001:row", "110101002:more", "110101002:row" }, StoredIds());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void SaveByInsertReplacesAllTheSchoolsTips(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO validtip (DWDM, FormulaID) VALUES ('110101001', 'old'), ('110101002', 'old')");
            JTableValidate validate = new JTableValidate();
            validate.Validate(ReportLibrary.OrdinaryReport(), School(), 1);

            // Reports failure because of more and row. It replaces every earlier tip of 110101001,
            // including old, and leaves 110101002's old tip.
            Assert.False(validate.SaveModelValidtipListByInsert());

            Assert.Equal(new[] { "110101001:more", "110101001:row", "110101002:old" }, StoredIds());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void TempCheckCollectsTheFailedTipsWithoutStoringThem(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            // The stored explanation of more is expected to reappear on the collected tip.
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO validtip (DWDM, FormulaID, TipContent) VALUES ('110101001', 'more', '已核实的数')");
            // ValidateTempCheckDatas.Instance is process-wide, so it is emptied before collecting.
            ValidateTempCheckDatas.Instance.Clear();

            Assert.False(new JTableValidate().ValidateTempCheck(Rows(ReportLibrary.OrdinaryReport()), School(), 1));

            List<ModelValidtip> collected = ValidateTempCheckDatas.Instance.ModelModelValidtipList;
            // Each collected tip carries the school name from School(), and validtip keeps only
            // the row inserted above.
            Assert.Equal(new[] { "more:已核实的数:测试学校", "row::测试学校" }, collected.Select(t => t.FormulaID + ":" + t.TipContent + ":" + t.DWMC));
            Assert.Equal(new[] { "110101001:more" }, StoredIds());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void GjcfTipsAreRemovedWhenTheReportHasNoGjcfTables(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            JTableValidate validate = new JTableValidate();
            DataSet gjcf = Report(Table("j1_2f", "zxxcfxxlb,gjcf,x", new object[] { 0, 1, 5 }), Table("j1_3f", "zxxcfxxlb,gjcf,y", new object[] { 0, 1, 6 }));
            // Only gjcf tables are sent, and x 5 against y 6 fails gjcf. RemoveFTableData keeps
            // that tip while the report had gjcf tables.
            validate.ValidateAndSaveModelValidtipList(gjcf, School(), 1);
            validate.RemoveFTableData("110101001");
            Assert.Equal(new[] { "110101001:gjcf" }, StoredIds());

            validate.ValidateAndSaveModelValidtipList(ReportLibrary.OrdinaryReport(), School(), 1);
            // After a report with no gjcf tables, RemoveFTableData drops the gjcf tip and leaves
            // more and row.
            validate.RemoveFTableData("110101001");

            Assert.Equal(new[] { "110101001:more", "110101001:row" }, StoredIds());
        }

        [Theory]
        [MemberData(nameof(EachDataBase), MemberType = typeof(TestData))]
        public void BatchOfTwoSchoolsGoesThroughTheCsvFile(DataBaseOptions dataBase)
        {
            UseDataBase(dataBase);
            // Three earlier tips: an explained tip of a school validated below, a tip of a school
            // in region 110101 that is not validated, and a tip in another region.
            DataBaseHelper.ExecuteNonQuery(null, "INSERT INTO validtip (DWDM, DQDM, FormulaID, TipContent) VALUES ('110101001', '110101', 'more', '已核实的数'), ('110101003', '110101', 'gone', NULL), ('120101001', '120101', 'other', NULL)");
            // The tab in the formula text tests that it reaches the Formula column unchanged
            // through the CSV file.
            new JTableFormulaManager().FingdById("more").Formula = "a\t> c";
            JTableValidate.Initial();

            Assert.False(new JTableValidate().ValidateAndSaveModelValidtipListCvs(ReportLibrary.OrdinaryReport(), School(), 1));
            DataSet second = ReportLibrary.OrdinaryReport();
            // With x2 set to 4, the second pair gives 4 >= 2, so row holds for 110101002 and only
            // more fails.
            second.Tables["j1_2"].Rows[0]["x2"] = 4;
            Assert.False(new JTableValidate().ValidateAndSaveModelValidtipListCvs(second, School("110101002"), 1));
            // Saving for region 110101 drops 110101003:gone. It keeps 120101001 and the
            // explanation on 110101001:more.
            JTableValidate.SaveCvsToDb(null, "110101");

            Assert.Equal(new[] { "110101001:more", "110101001:row", "110101002:more", "120101001:other" }, StoredIds());
            Assert.Equal(new object[] { "a\t> c", "已核实的数" },
                DataBaseHelper.ExecuteDataTable("SELECT Formula, TipContent FROM validtip WHERE DWDM='110101001' AND FormulaID='more'").Rows[0].ItemArray);
            // Puts the formula text back for the later tests in this class.
            new JTableFormulaManager().FingdById("more").Formula = "a > c";
        }
    }
}
