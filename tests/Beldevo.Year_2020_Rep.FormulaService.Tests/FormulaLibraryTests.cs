/*
 * Covers the formula library shared by the manager and JTableFormulaQueue.Instance: saving,
 * replacing and deleting formulas, reloading from file, export and import, listing run ids, and
 * choosing formulas by the tables they read. Several tests call LoadFromFile on the queue and then
 * read back through the manager, so both work on the same store. Items with SFZDY set to 1 are
 * kept apart from the others in export, import and loading.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class FormulaLibraryTests
    {
        private readonly JTableFormulaManager _manager = EmptyLibrary();

        [Fact]
        public void SavedFormulasAreFoundAgainAfterANewStart()
        {
            ModelFormulaItem preset = NewFormula("p1", "a + b == c", Cell("a", "j1_1", "a"), Cell("b", "j1_1", "b"), Cell("c", "j1_2", "c"));
            // p1 is marked with SFZDY 1 and u1 keeps the default, so the reload has to bring back
            // both kinds.
            preset.SFZDY = 1;
            _manager.AddorSaveFormula(preset);
            _manager.AddorSaveFormula(NewFormula("u1", "d > 0", Cell("d", "j2_1", "d")));
            Assert.True(_manager.NeedCompile());

            // The lookups below run after reloading from file, so they check what was stored,
            // including cell order and table names.
            JTableFormulaQueue.Instance.LoadFromFile();

            ModelFormulaItem loaded = _manager.FingdById("p1");
            Assert.Equal(new[] { "a", "b", "c" }, loaded.ModelParamMapColumnList.Select(p => p.ParamName));
            Assert.Equal("j1_2", loaded.ModelParamMapColumnList[2].DbTableName);
            // DbTableNames lists each distinct table of the cells once: j1_1 for a and b, then
            // j1_2 for c.
            Assert.Equal(new[] { "j1_1", "j1_2" }, loaded.DbTableNames);
            Assert.Equal("d", _manager.FingdById("u1").ModelParamMapColumnList.Single().DbColumnName);
        }

        [Fact]
        public void SavingAFormulaAgainReplacesIt()
        {
            _manager.AddorSaveFormula(NewFormula("u1", "d > 0", Cell("d", "j2_1", "d")));
            // Saving id u1 twice must leave a single item holding the later text.
            _manager.AddorSaveFormula(NewFormula("u1", "d > 1", Cell("d", "j2_1", "d")));

            Assert.Equal("d > 1", _manager.ModelFormulaItemCollection.Single().Formula);
        }

        [Fact]
        public void DeletedFormulasStayDeletedAfterANewStart()
        {
            foreach (string id in new[] { "u1", "u2", "u3", "u4" })
            {
                _manager.AddorSaveFormula(NewFormula(id, "d > 0", Cell("d", "j2_1", "d")));
            }

            // Both the single-id delete and the list delete must reach the stored data, because
            // after the reload only u4 is left.
            _manager.DeletFormulaById("u1");
            _manager.DeletFormulaByIdList(new List<string> { "u2", "u3" });
            JTableFormulaQueue.Instance.LoadFromFile();

            Assert.Equal(new[] { "u4" }, _manager.ModelFormulaItemCollection.Select(f => f.FormulaID));
        }

        [Fact]
        public void CustomFormulasLoadWithoutThePresetFileAndAnUnreadableFileKeepsThem()
        {
            _manager.AddorSaveFormula(NewFormula("u1", "d > 0", Cell("d", "j2_1", "d")));
            // The file is overwritten with an unclosed root element, so reading it has to fail.
            File.WriteAllText(JTableFormulaQueue.Instance.FormulaFileName, "<ArrayOfModelFormulaItem>");

            // The failed load throws but leaves u1 in place. Once the file is deleted, loading
            // succeeds and u1 is still there, so custom formulas do not depend on this file.
            Assert.ThrowsAny<System.Exception>(() => JTableFormulaQueue.Instance.LoadFromFile());
            Assert.Equal(new[] { "u1" }, _manager.ModelFormulaItemCollection.Select(f => f.FormulaID));

            File.Delete(JTableFormulaQueue.Instance.FormulaFileName);
            JTableFormulaQueue.Instance.LoadFromFile();
            Assert.Equal(new[] { "u1" }, _manager.ModelFormulaItemCollection.Select(f => f.FormulaID));
        }

        [Fact]
        public void RunIdsListTheFormulasSetToRun()
        {
            _manager.AddorSaveFormula(NewFormula("u1", "d > 0", Cell("d", "j2_1", "d")));
            // The id o'k tests quoting. GetRunIdS wraps each id in single quotes, doubles any
            // quote inside, joins the ids with commas, and also fills the given list with the raw
            // ids.
            _manager.AddorSaveFormula(NewFormula("o'k", "d > 0", Cell("d", "j2_1", "d")));
            List<string> ids = new List<string>();

            JTableFormulaQueue.Instance.SetAllCanRun();
            Assert.Equal("'u1','o''k'", JTableFormulaQueue.Instance.GetRunIdS(ids));
            Assert.Equal(new[] { "u1", "o'k" }, ids);

            JTableFormulaQueue.Instance.SetAllNotCanRun();
            // When no formula is set to run, the overload without a list returns an empty string.
            Assert.Equal("", JTableFormulaQueue.Instance.GetRunIdS());
        }

        [Fact]
        public void ImportBringsBackTheExportedKindOnly()
        {
            ModelFormulaItem preset = NewFormula("p1", "a > 0", Cell("a", "j1_1", "a"));
            preset.SFZDY = 1;
            _manager.AddorSaveFormula(preset);
            _manager.AddorSaveFormula(NewFormula("u1", "d > 0", Cell("d", "j2_1", "d")));
            string file = Path.Combine(Folder, "export.xml");

            // Only kind 0 is exported, then the collection is cleared and kind 0 is imported. p1
            // (SFZDY 1) must not come back, and the import has to flag that a compile is needed.
            _manager.OutPut(file, 0);
            _manager.ClearDate();
            _manager.Import(file, 0);

            Assert.Equal(new[] { "u1" }, _manager.ModelFormulaItemCollection.Select(f => f.FormulaID));
            Assert.Equal("d", _manager.FingdById("u1").ModelParamMapColumnList.Single().ParamName);
            Assert.True(_manager.NeedCompile());
        }

        [Fact]
        public void FormulasForTablesNeedAllTheirTables()
        {
            _manager.AddorSaveFormula(NewFormula("one", "a > 0", Cell("a", "j1_1", "a")));
            _manager.AddorSaveFormula(NewFormula("two", "a > c", Cell("a", "j1_1", "a"), Cell("c", "j1_2", "c")));
            _manager.AddorSaveFormula(NewFormula("other", "d > 0", Cell("d", "j2_1", "d")));
            // This item has no cells and a blank table name, so it must match no table list.
            ModelFormulaItem noTable = NewFormula("none", "1 > 0");
            noTable.DbTableName = "";
            _manager.AddorSaveFormula(noTable);
            List<string> tables = new List<string> { "j1_1", "j1_2" };

            // one and two are returned because every table they read is in the list. other reads
            // j2_1, so it is left out.
            Assert.Equal(new[] { "one", "two" }, _manager.GetModelFormulaItemsByTableNames(tables).Select(f => f.FormulaID));

            _manager.AddorSaveFormula(NewFormula("three", "c > 0", Cell("c", "j1_2", "c")));
            // A formula added after an earlier query shows up in the next one, so the selection is
            // worked out again on each call.
            Assert.Contains("three", _manager.GetModelFormulaItemsByTableNames(tables).Select(f => f.FormulaID));

            _manager.ClearDate();
            // After ClearDate no formula matches at all.
            Assert.Empty(_manager.GetModelFormulaItemsByTableNames(tables));
        }
    }
}
