/*
 * Checks that recompiling after a formula is saved again under the same id replaces the code that
 * runs through FormulaCSRunManager.Instance. It also checks that a formula which fails to parse
 * makes the compile return false with a non-empty message.
 */
using System.Collections.Generic;
using Beldevo.Year_2020_Rep.Formula.Service;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class CompileTests
    {
        private readonly JTableFormulaManager _manager = EmptyLibrary();

        private readonly Dictionary<string, string> _noValues = new Dictionary<string, string>();

        [Fact]
        public void AChangedFormulaRunsItsNewCodeAfterTheNextCompile()
        {
            string msg;
            _manager.AddorSaveFormula(NewFormula("f", "a > 1", Cell("a", "j1_1", "a")));
            Assert.True(_manager.CompileAllFormulaToDll(out msg, _noValues));
            Assert.False(_manager.NeedCompile());
            // The compiled formula is run by the name "Formula" plus the id "f", with 2 (a double)
            // as the value for a, so 2 > 1 gives "True".
            Assert.Equal("True", FormulaCSRunManager.Instance.RunFormula("Formulaf", new object[] { 2d }));

            _manager.AddorSaveFormula(NewFormula("f", "a > 5", Cell("a", "j1_1", "a")));
            Assert.True(_manager.CompileAllFormulaToDll(out msg, _noValues));

            // It is the same id and the same run name, but 2 > 5 now gives "False", so the code
            // from the first compile is no longer the code that runs.
            Assert.Equal("False", FormulaCSRunManager.Instance.RunFormula("Formulaf", new object[] { 2d }));

            // the then branch can't be reached: a compiler warning, no error
            _manager.AddorSaveFormula(NewFormula("f", "if 1 > 2 then a > 5 else a > 1", Cell("a", "j1_1", "a")));
            Assert.True(_manager.CompileAllFormulaToDll(out msg, _noValues));

            // The condition 1 > 2 is false, so the else branch runs and 2 > 1 gives "True".
            Assert.Equal("True", FormulaCSRunManager.Instance.RunFormula("Formulaf", new object[] { 2d }));
        }

        [Fact]
        public void ABrokenFormulaStopsTheCompileWithItsMessage()
        {
            string msg;
            // "a > " has no right operand, so the compile must fail and msg must carry the reason.
            _manager.AddorSaveFormula(NewFormula("f", "a > ", Cell("a", "j1_1", "a")));

            Assert.False(_manager.CompileAllFormulaToDll(out msg, _noValues));
            Assert.NotEmpty(msg);
        }
    }
}
