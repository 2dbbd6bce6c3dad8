/*
 * Tests how MappingCellHelper turns a table mapping and its items into cell names and back. A name
 * is the data table name followed by two-digit row and column positions taken from OrgPosition.
 * "all" stands for a whole row or column, and an item without a position is named by its column
 * name. A lookup returns the owning mapping narrowed to the matched items, and a failure leaves a
 * message saying why.
 */
using System.Collections.Generic;
using System.Linq;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Xunit;

namespace FormulaService.Tests
{
    public class MappingCellHelperTests
    {
        /// <summary>
        /// The three positioned cells are a at row 1 column 2, b at row 1 column 12 and c at row 10
        /// column 2. The last item has no OrgPosition.
        /// </summary>
        private static readonly ModelJTableMapping Mapping = new ModelJTableMapping
        {
            Sign = "J1-1",
            DataTableName = "j1_1",
            Items = new List<ModelJTableMappingItem>
            {
                new ModelJTableMappingItem { OrgPosition = new[] { 1, 2 }, DataColumnName = "a" },
                new ModelJTableMappingItem { OrgPosition = new[] { 1, 12 }, DataColumnName = "b" },
                new ModelJTableMappingItem { OrgPosition = new[] { 10, 2 }, DataColumnName = "c" },
                new ModelJTableMappingItem { DataColumnName = "sourcelsgxdm" }
            }
        };

        /// <summary>
        /// The first entry reads table j2_1 and has no items, so a lookup must pass over a table
        /// that does not match before it reaches Mapping.
        /// </summary>
        private static readonly ModelJTableMapping[] Mappings = { new ModelJTableMapping { DataTableName = "j2_1", Items = new List<ModelJTableMappingItem>() }, Mapping };

        private static string[] Columns(ModelJTableMapping mapping)
        {
            return mapping.Items.Select(i => i.DataColumnName).ToArray();
        }

        [Fact]
        public void CellNamesCarryTwoDigitPositions()
        {
            // Positions are zero-padded, so row 1 and column 12 become 01_12.
            Assert.Equal("j1_1_01_12", MappingCellHelper.GetCellName(Mapping, Mapping.Items[1]));
            Assert.Equal("j1_1_10_all", MappingCellHelper.GetCellRowNameWithAll(Mapping, Mapping.Items[2]));
            Assert.Equal("j1_1_all_02", MappingCellHelper.GetCellColumnNameWithAll(Mapping, Mapping.Items[0]));
        }

        /// <summary>
        /// The expected index is -1 for a single cell, 1 for a whole row, 0 for a whole column and
        /// 1 for a column named directly. The leading space in " j1_1_01_all" must not stop the
        /// match.
        /// </summary>
        [Theory]
        [InlineData("j1_1_01_12", "b", -1)]
        [InlineData(" j1_1_01_all", "a,b", 1)]
        [InlineData("j1_1_all_02", "a,c", 0)]
        [InlineData("j1_1_sourcelsgxdm", "sourcelsgxdm", 1)]
        public void CellNameToMappingFindsTheCells(string name, string columns, int expectedIndex)
        {
            string msg;
            int index;

            ModelJTableMapping found = MappingCellHelper.CellNameToMapping(Mappings, name, out msg, out index);

            Assert.Null(msg);
            Assert.Equal(columns.Split(','), Columns(found));
            Assert.Equal("J1-1", found.Sign);
            Assert.Equal(expectedIndex, index);
        }

        /// <summary>
        /// The rows fail for too few parts, an unknown table, a position with no cell (the message
        /// gives the column, then the row), and a row that holds no cells.
        /// </summary>
        [Theory]
        [InlineData("j1", "j1参数组成个数错误")]
        [InlineData("j9_1_01_02", "j9_1_01_02参数中找不到表名j9_1")]
        [InlineData("j1_1_03_02", "j1_1_03_02参数中找不到单元格02，03")]
        [InlineData("j1_1_05_all", "j1_1_05_all参数中找不到单元格")]
        public void CellNameToMappingTellsWhyANameFails(string name, string message)
        {
            string msg;
            int index;

            Assert.Null(MappingCellHelper.CellNameToMapping(Mappings, name, out msg, out index));
            Assert.Equal(message, msg);
        }

        [Fact]
        public void CellNameListMapsEachNameOnceAndCollectsTheFailures()
        {
            string msg;

            // " j1_1_01_02" differs from the first name only by a leading space, so it is not
            // added twice. j1_1_all_12 keeps only b, the one cell in column 12. j1_1_09_09 fails
            // and is named in msg while the other names are still returned.
            Dictionary<string, ModelJTableMapping> found = MappingCellHelper.CellNameToMapping(Mappings, new List<string> { "j1_1_01_02", " j1_1_01_02", "j1_1_all_12", "j1_1_09_09" }, out msg);

            Assert.Equal(new[] { "j1_1_01_02", "j1_1_all_12" }, found.Keys);
            Assert.Equal(new[] { "b" }, Columns(found["j1_1_all_12"]));
            Assert.Contains("j1_1_09_09", msg);
        }
    }
}
