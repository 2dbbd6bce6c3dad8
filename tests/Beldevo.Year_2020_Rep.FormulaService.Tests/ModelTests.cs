/*
 * Checks the formula and parameter models. Building them from DataTable rows and from data readers
 * must give the same field values, and deep cloning and copying must keep the nested collections
 * apart. InitialData must prepare the derived fields. The file also covers calling a method by
 * name through InvokeMethodHelper and the change events raised by FormulaText.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Linq;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.FormulaService.FormulaModel;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class ModelTests
    {
        /// <summary>
        /// There are two rows: f1 fills every field, and f2 has empty text fields and later gets a
        /// DBNull ErrorInfo.
        /// </summary>
        private static DataTable FormulaRows()
        {
            DataTable table = Table("formula", "FormulaID,JBDM,Formula,FormulaRun,ErrorInfo,FType,SFZDY,SplitState,Extend,DbTableName,CreatTime,RunType",
                new object[] { "f1", "j1", "a > 0", "", "错误", 2, 1, 3, "sum_1", "j1_1", new DateTime(2020, 9, 1), 3 },
                new object[] { "f2", "j2", "b > 0", "", "", 1, 0, 1, "", "j2_1", new DateTime(2020, 9, 2), 1 });
            // This is set after the table is built so f2 reads ErrorInfo as DBNull. The model must
            // turn that into an empty string.
            table.Rows[1]["ErrorInfo"] = DBNull.Value;
            return table;
        }

        private static DataTable ParamRows()
        {
            return Table("param", "Id,FormulaID,ParamName,DbTableName,DbColumnName,ParamType",
                new object[] { "1", "f1", "a", "j1_1", "a1", 1 }, new object[] { "2", "f1", "dwdm", "", "", 2 });
        }

        /// <summary>
        /// Reads each table row through a DataTableReader and passes it to the given constructor,
        /// so the reader-based constructors can be tested without a database.
        /// </summary>
        private static List<T> Read<T>(DataTable table, Func<DbDataReader, T> load)
        {
            List<T> items = new List<T>();
            using (DataTableReader reader = table.CreateDataReader())
            {
                while (reader.Read())
                {
                    items.Add(load(reader));
                }
            }
            return items;
        }

        [Fact]
        public void FormulaItemsComeFromRowsAndReaders()
        {
            List<ModelFormulaItem> fromRows = ModelFormulaItem.DataTableToList(FormulaRows());
            List<ModelFormulaItem> fromReader = Read(FormulaRows(), reader => new ModelFormulaItem(reader));

            // The expected text is f1's fields in Describe's order. CreatTime is checked
            // separately on the next lines.
            Assert.Equal("f1|j1|a > 0|错误|2|1|3|sum_1|j1_1|3", Describe(fromRows[0]));
            Assert.Equal(string.Empty, fromRows[1].ErrorInfo);
            Assert.Equal(new DateTime(2020, 9, 2), fromRows[1].CreatTime);
            Assert.Equal(fromRows.Select(Describe), fromReader.Select(Describe));
            Assert.Equal(fromRows.Select(Describe), ModelFormulaItem.DataTableToObservableCollection(FormulaRows()).Select(Describe));
        }

        private static string Describe(ModelFormulaItem f)
        {
            // Joins the compared fields with '|' so two items can be compared as one string.
            // CreatTime and FormulaRun are left out.
            return string.Join("|", f.FormulaID, f.JBDM, f.Formula, f.ErrorInfo, f.FType, f.SFZDY, f.SplitState, f.Extend, f.DbTableName, f.RunType);
        }

        [Fact]
        public void ParamMapsComeFromRowsAndReaders()
        {
            List<ModelParamMapColumn> fromRows = ModelParamMapColumn.DataTableToList(ParamRows());
            List<ModelParamMapColumn> fromReader = Read(ParamRows(), reader => new ModelParamMapColumn(reader));

            Func<ModelParamMapColumn, string> describe = p => string.Join("|", p.Id, p.FormulaID, p.ParamName, p.DbTableName, p.DbColumnName, p.ParamType);
            // The second row has empty table and column names, which gives the two bars side by
            // side.
            Assert.Equal(new[] { "1|f1|a|j1_1|a1|1", "2|f1|dwdm|||2" }, fromRows.Select(describe));
            Assert.Equal(fromRows.Select(describe), fromReader.Select(describe));
            Assert.Equal(fromRows.Select(describe), ModelParamMapColumn.DataTableToObservableCollection(ParamRows()).Select(describe));
        }

        [Fact]
        public void DeepCloneCopiesTheCollectionsApart()
        {
            // A cell on table j1_2f is what makes HasJTableGjcf true and sets JTableGjcfName after
            // InitialData, as the last two asserts require.
            ModelParamMapColumn x = Cell("x", "j1_2f", "x");
            x.DbColumnNameList = new List<ModelParamMapColumn> { Cell("x", "j1_2f", "x1") };
            ModelFormulaItem item = NewFormula("f", "x > 0", x);
            item.IntermediateResultsList.Add(NewFormula("f", "x", Cell("x", "j1_2f", "x")));
            item.InitialData();

            // Changing the copy's nested column list, intermediate list or table names must leave
            // the original untouched.
            ModelFormulaItem copy = item.DeepCloneWithCollection();
            copy.ModelParamMapColumnList[0].DbColumnNameList[0].DbColumnName = "changed";
            copy.IntermediateResultsList[0].Formula = "changed";
            copy.DbTableNames.Add("changed");

            Assert.Equal("x1", item.ModelParamMapColumnList[0].DbColumnNameList[0].DbColumnName);
            Assert.Equal("x", item.IntermediateResultsList[0].Formula);
            Assert.Equal(new[] { "j1_2f" }, item.DbTableNames);
            Assert.True(copy.HasJTableGjcf);
            Assert.Equal("j1_2f", copy.JTableGjcfName);
        }

        [Fact]
        public void CopiedFormulaIsTheSameValueUntilChanged()
        {
            ModelFormulaItem item = NewFormula("f", "a > 0", Cell("a", "j1_1", "a"));
            item.IntermediateResultsList.Add(NewFormula("f", "a", Cell("a", "j1_1", "a")));
            item.RunType = 3;
            ModelFormulaItem copy = NewFormula("g", "b > 0");

            // After copying, IsSameValue sees the two as equal. Changing RunType or an
            // intermediate formula's text then breaks the match, so both are part of the
            // comparison.
            copy.CopyDataFromObject(item);

            Assert.True(copy.IsSameValue(item));
            Assert.Equal(3, copy.RunType);
            Assert.Equal("a", copy.ModelParamMapColumnList.Single().ParamName);
            copy.RunType = 1;
            Assert.False(copy.IsSameValue(item));
            copy.RunType = 3;
            copy.IntermediateResultsList[0].Formula = "a + 1";
            Assert.False(copy.IsSameValue(item));
        }

        [Fact]
        public void InitialDataDropsTemporaryParametersAndFindsTheGjcfTable()
        {
            // The extra parameter, built with 3 as its last argument and no table or column, is
            // removed by InitialData from the item and from its intermediate item. Only the type 1
            // cell stays.
            ModelFormulaItem item = NewFormula("f", "y > 1", Cell("y", "j1_3f", "y"), new ModelParamMapColumn(null, "1", null, null, 3));
            item.IntermediateResultsList.Add(NewFormula("f", "y + 1", Cell("y", "j1_3f", "y"), new ModelParamMapColumn(null, "1", null, null, 3)));

            item.InitialData();

            Assert.Equal(new[] { 1 }, item.ModelParamMapColumnList.Select(p => p.ParamType));
            Assert.Single(item.IntermediateResultsList[0].ModelParamMapColumnList);
            Assert.Equal("j1_3f", item.JTableGjcfName);
        }

        /// <summary>
        /// Sample has a private instance method and a public static void method, so InvokeMethod is
        /// shown reaching both kinds.
        /// </summary>
        private class Sample
        {
            /// <summary>
            /// A static counter. InvokeMethodCallsAMethodByName expects it to be 1, so no other
            /// test may call Count.
            /// </summary>
            private static int _calls;

            private string Join(string a, int b)
            {
                // String plus int concatenates, so "a" and 1 give "a1".
                return a + b;
            }

            public static void Count()
            {
                _calls++;
            }

            public static int Calls
            {
                get { return _calls; }
            }
        }

        [Fact]
        public void InvokeMethodCallsAMethodByName()
        {
            InvokeMethodHelper helper = new InvokeMethodHelper();

            Assert.Equal("a1", helper.InvokeMethod(new Sample(), "Join", "a", 1));
            // Count returns void, and for that InvokeMethod gives null.
            Assert.Null(helper.InvokeMethod(new Sample(), "Count"));
            Assert.Equal(1, Sample.Calls);
        }

        [Fact]
        public void FormulaTextTellsItsViewOfTooltipChanges()
        {
            FormulaText text = new FormulaText();
            List<string> changed = new List<string>();
            // Records the name of each property change event in the order it is raised.
            text.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            text.TooltipText = "a > 0";
            text.TooltipTextShow = false;
            text.ShowText = "a";

            // Setting ShowText raises no event, so only the two tooltip properties appear, in the
            // order they were set.
            Assert.Equal(new[] { "TooltipText", "TooltipTextShow" }, changed);
            Assert.False(text.TooltipTextShow);
        }
    }
}
