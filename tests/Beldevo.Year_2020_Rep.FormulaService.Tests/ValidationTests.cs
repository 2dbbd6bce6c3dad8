/*
 * Runs the ReportLibrary formulas through JTableValidate.Validate on a report given either as a
 * DataSet or as the row dictionary from Rows. It reads the tips from GetModelValidtipList and
 * checks which formulas hold, which cells failed and the Fresult value. The tests cover a school
 * split by zxxcfxxlb, a formula checked per gjcf row, a region-dependent formula and a filtered
 * sum. The constructor gives each test a new SQLite database and makes every formula runnable
 * again, because one test here turns them off through the process-wide queue.
 */
using System.Collections.Generic;
using System.Data;
using System.Linq;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Formula.ValidTipService;
using Beldevo.Year_2020_Rep.Model;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class ValidationTests : IClassFixture<ReportLibrary>
    {
        private readonly JTableValidate _validate;

        public ValidationTests(ReportLibrary library)
        {
            UseDataBase(Beldevo.Year_2020_Rep.Model.Enums.DataBaseOptions.sqlite);
            JTableFormulaQueue.Instance.SetAllCanRun();
            _validate = new JTableValidate();
        }

        private Dictionary<string, ModelValidtip> Tips()
        {
            // Keyed by FormulaID, so a repeated id throws; it is used only where each formula
            // gives one tip.
            return _validate.GetModelValidtipList().ToDictionary(t => t.FormulaID);
        }

        [Fact]
        public void CompiledFormulasRunByName()
        {
            // The compiled method is named Formula followed by the id. It takes doubles in
            // parameter order and returns the text True or False.
            Assert.Equal("True", FormulaCSRunManager.Instance.RunFormula("Formulasum", new object[] { 1d, 2d, 3d }));
            Assert.Equal("False", FormulaCSRunManager.Instance.RunFormula("Formulasum", new object[] { 1d, 2d, 4d }));
        }

        [Fact]
        public void ValidateGivesOneTipAFormula()
        {
            // Expected results: sum (1 + 2 == 3), code on 110101001, fen (150 read as 1.5) and
            // total (3 + 7 == 10) hold, while more (1 > 3) fails.
            Assert.False(_validate.Validate(ReportLibrary.OrdinaryReport(), School(), 1));

            Dictionary<string, ModelValidtip> tips = Tips();
            Assert.Equal(new[] { "code", "fen", "more", "row", "sum", "total" }, tips.Keys.OrderBy(k => k));
            Assert.True(tips["sum"].Check);
            Assert.True(tips["code"].Check);
            Assert.True(tips["fen"].Check);
            Assert.True(tips["total"].Check);
            Assert.False(tips["more"].Check);
            Assert.Equal("j1_1.a,j1_1.c", tips["more"].CELLField);
            // Fresult is the intermediate a + b, which is 1 + 2 = 3.
            Assert.Equal("[3]", tips["more"].Fresult);
            Assert.Equal("110101001", tips["more"].DWDM);
            Assert.False(tips["row"].Check);
            // Only the failing pair is named: x1 5 >= y1 3 holds, but x2 1 >= y2 2 does not.
            Assert.Equal("j1_2.x2,j1_2.y2", tips["row"].CELLField);
        }

        [Fact]
        public void SumCountsOnlyTheRowsOfTheFilter()
        {
            DataSet report = ReportLibrary.OrdinaryReport();
            // With the third row recoded from 21 to 12, total is expected to fail, so that row's
            // 100 now counts toward the sum.
            report.Tables["j1_7"].Rows[2]["sourcelsgxdm"] = "12";

            _validate.Validate(report, School(), 1);

            Assert.False(Tips()["total"].Check);
            Assert.Equal("j1_7.n", Tips()["total"].CELLField);
        }

        [Fact]
        public void CodeFormulaFailsForAnotherRegion()
        {
            _validate.Validate(ReportLibrary.OrdinaryReport(), School("120101001"), 1);

            Assert.False(Tips()["code"].Check);
        }

        [Fact]
        public void SplitSchoolIsCheckedForEachPart()
        {
            DataTable j1_1 = Table("j1_1", "zxxcfxxlb,a,b,c,fen",
                new object[] { 412, 1, 2, 3, 150 }, new object[] { 411, 1, 1, 2, 150 }, new object[] { 413, 1, 1, 5, 150 }, new object[] { 416, 0, 0, 0, 150 });

            // One sum tip is expected for each zxxcfxxlb row, in row order: 1+2==3, 1+1==2, 1+1==5
            // fails, and 0+0==0.
            _validate.Validate(Report(j1_1), School(xxlbdm: 412), 2);

            List<ModelValidtip> sums = _validate.GetModelValidtipList().Where(t => t.FormulaID == "sum").ToList();
            Assert.Equal(new short[] { 412, 411, 413, 416 }, sums.Select(t => t.ZXXCFXXLB));
            Assert.Equal(new[] { true, true, false, true }, sums.Select(t => t.Check));
        }

        [Fact]
        public void GjcfFormulaIsCheckedForEachGjcfRow()
        {
            DataSet report = Report(
                Table("j1_2f", "zxxcfxxlb,gjcf,x", new object[] { 0, 1, 5 }, new object[] { 0, 2, 7 }),
                Table("j1_3f", "zxxcfxxlb,gjcf,y", new object[] { 0, 2, 6 }, new object[] { 0, 1, 5 }));

            // Rows are paired by gjcf rather than by position: gjcf 1 gives 5 == 5 and gjcf 2
            // gives 7 == 6. The report keeps both of its rows.
            _validate.Validate(report, School(), 1);

            Assert.Equal(new[] { "1:True", "2:False" }, _validate.GetModelValidtipList().Select(t => t.GJCF + ":" + t.Check));
            Assert.Equal(2, report.Tables["j1_2f"].Rows.Count);
        }

        [Fact]
        public void RowDictionaryGivesTheSameAnswersForTheFormulasSetToRun()
        {
            _validate.Validate(ReportLibrary.OrdinaryReport(), School(), 1);
            List<string> fromDataSet = _validate.GetModelValidtipList().Select(t => t.FormulaID + t.Check + t.CELLField + t.Fresult).ToList();

            // The same report given as a row dictionary must produce identical tips in the same
            // order.
            Assert.False(_validate.Validate(Rows(ReportLibrary.OrdinaryReport()), School(), 1));
            Assert.Equal(fromDataSet, _validate.GetModelValidtipList().Select(t => t.FormulaID + t.Check + t.CELLField + t.Fresult));

            // With only more runnable, the dictionary path yields a tip for more alone.
            JTableFormulaQueue.Instance.SetAllNotCanRun();
            new JTableFormulaManager().FingdById("more").CanRun = true;
            _validate.Validate(Rows(ReportLibrary.OrdinaryReport()), School(), 1);
            Assert.Equal(new[] { "more" }, _validate.GetModelValidtipList().Select(t => t.FormulaID));
        }

        [Fact]
        public void RowDictionaryOfASplitSchoolIsCheckedForEachPart()
        {
            DataTable j1_1 = Table("j1_1", "zxxcfxxlb,a,b,c,fen", new object[] { 414, 1, 2, 3, 150 }, new object[] { 411, 1, 1, 5, 150 }, new object[] { 413, 1, 1, 2, 150 });

            // Expected results: 414 gives 1+2==3, 411 gives 1+1==5 and fails, and 413 gives
            // 1+1==2.
            _validate.Validate(Rows(Report(j1_1)), School(xxlbdm: 414), 2);

            Assert.Equal(new[] { "414:True", "411:False", "413:True" },
                _validate.GetModelValidtipList().Where(t => t.FormulaID == "sum").Select(t => t.ZXXCFXXLB + ":" + t.Check));
        }
    }
}
