/*
 * Builds a formula library of seven formulas over j1_1, j1_2, j1_7 and the gjcf tables j1_2f and
 * j1_3f, compiles it and marks every formula runnable. xUnit builds it once for each test class
 * that takes it as a fixture. OrdinaryReport supplies the report whose expected results the tests
 * assert against. The formulas and the report values are chosen together, so changing a number in
 * one changes which checks pass.
 */
using System.Collections.Generic;
using System.Data;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    /// <summary>
    /// A formula library of each kind, saved and compiled into the run DLL as the program does.
    /// </summary>
    public class ReportLibrary
    {
        public ReportLibrary()
        {
            JTableFormulaManager manager = EmptyLibrary();
            // With the ordinary report, sum holds: 1 + 2 == 3.
            manager.AddorSaveFormula(NewFormula("sum", "a + b == c", Cell("a", "j1_1", "a"), Cell("b", "j1_1", "b"), Cell("c", "j1_1", "c")));

            ModelFormulaItem more = NewFormula("more", "a > c", Cell("a", "j1_1", "a"), Cell("c", "j1_1", "c"));
            // The intermediate result reuses the id more, and its table list is cleared after
            // NewFormula fills it. The validation test expects its value, a + b = 1 + 2 = 3, as
            // the Fresult [3] of the failing more tip.
            ModelFormulaItem result = NewFormula("more", "a + b", Cell("a", "j1_1", "a"), Cell("b", "j1_1", "b"));
            result.DbTableNames.Clear();
            more.IntermediateResultsList.Add(result);
            manager.AddorSaveFormula(more);

            ModelParamMapColumn x = Cell("x", "j1_2", "x");
            // Each parameter of row lists two columns. With RunType 2, the tests expect the pairs
            // x1/y1 (5 >= 3) and x2/y2 (1 >= 2) to be checked separately, with only the second
            // pair failing.
            x.DbColumnNameList = new List<ModelParamMapColumn> { Cell("x", "j1_2", "x1"), Cell("x", "j1_2", "x2") };
            ModelParamMapColumn y = Cell("y", "j1_2", "y");
            y.DbColumnNameList = new List<ModelParamMapColumn> { Cell("y", "j1_2", "y1"), Cell("y", "j1_2", "y2") };
            ModelFormulaItem row = NewFormula("row", "x >= y", x, y);
            row.RunType = 2;
            manager.AddorSaveFormula(row);

            ModelFormulaItem sum = NewFormula("total", "s == 10", Cell("s", "j1_7", "n"));
            sum.RunType = 3;
            // total sums j1_7.n over the rows chosen by Extend sum_1. For the check to hold, only
            // 3 + 7 = 10 may be counted, so the row coded 21 with n 100 is left out.
            sum.Extend = "sum_1";
            manager.AddorSaveFormula(sum);

            // code holds only when the first two characters of the school code are 11. School()
            // gives 110101001, and a is 1.
            manager.AddorSaveFormula(NewFormula("code", "subs(dwdm,1,2) == \"11\" && a >= 0", Code("dwdm"), Cell("a", "j1_1", "a")));
            manager.AddorSaveFormula(NewFormula("fen", "fen == 1.5", Cell("fen", "j1_1", "fen"), new ModelParamMapColumn(null, "1.5", null, null, 3)));
            manager.AddorSaveFormula(NewFormula("gjcf", "x == y", Cell("x", "j1_2f", "x"), Cell("y", "j1_3f", "y")));

            string msg;
            // If compilation fails, the fixture fails with the message returned in msg.
            Assert.True(manager.CompileAllFormulaToDll(out msg, new Dictionary<string, string>()), msg);
            JTableFormulaQueue.Instance.SetAllCanRun();
        }

        /// <summary>
        /// One school's report: sum, code and fen hold, more fails, row fails on its second cells, total holds.
        /// </summary>
        public static DataSet OrdinaryReport()
        {
            // Every row has zxxcfxxlb 0. fen is stored as 150 while its formula compares with 1.5,
            // which relies on FenColumn.txt listing j1_1.fen.
            return Report(
                Table("j1_1", "zxxcfxxlb,a,b,c,fen", new object[] { 0, 1, 2, 3, 150 }),
                Table("j1_2", "zxxcfxxlb,x1,x2,y1,y2", new object[] { 0, 5, 1, 3, 2 }),
                Table("j1_7", "zxxcfxxlb,sourcelsgxdm,n", new object[] { 0, "0", 3 }, new object[] { 0, "11", 7 }, new object[] { 0, "21", 100 }));
        }
    }
}
