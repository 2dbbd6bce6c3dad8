/*
 * Converts between table cells and text names of the form table_row_column, where one position may
 * be "all" or the name may end in a source keyword. The GetCell methods build names from a
 * mapping's table name and a cell's OrgPosition. CellNameToMapping parses a name, finds the first
 * mapping with that table name, and returns a new mapping that holds only the matched items;
 * MultiCell and the SingleCell overloads do the matching. The list overload runs this for many
 * names and gathers error lines.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Model;
namespace Beldevo.Year_2020_Rep.Formula.Service
{
    public class MappingCellHelper
    {
        /// <summary>
        /// Prefix placed in front of any position value below 10.
        /// </summary>
        public static string Start_0 = "0";
        /// <summary>
        /// 获得单元格名字
        /// </summary>
        /// <param name="mapping"></param>
        /// <param name="cell"></param>
        /// <returns></returns>
        public static string GetCellName(ModelJTableMapping mapping, ModelJTableMappingItem cell)
        {
            // Example: table "T", row 3, column 12 gives "03" and "12", so the name is "T_03_12".
            // Values of 10 or more are used as they are.
            string str0 =cell.OrgPosition[FormulaCommenInt.RowIndex]>=10?cell.OrgPosition[FormulaCommenInt.RowIndex].ToString():Start_0+ cell.OrgPosition[FormulaCommenInt.RowIndex].ToString() ;
            string str1 = cell.OrgPosition[FormulaCommenInt.ColumIndex] >= 10 ? cell.OrgPosition[FormulaCommenInt.ColumIndex].ToString() : Start_0 + cell.OrgPosition[FormulaCommenInt.ColumIndex].ToString(); 

            var name = string.Format(FormulaCommentString.CellNameFormat, mapping.DataTableName, str0, str1);

            return name;
        }

        /// <summary>
        /// Row-wide name with the same padding and the column replaced by "all", e.g. "T_03_all".
        /// CellNameToMapping hands such names to MultiCell using the second-to-last segment.
        /// </summary>
        public static string GetCellRowNameWithAll(ModelJTableMapping mapping, ModelJTableMappingItem cell)
        {
            string str0 = cell.OrgPosition[FormulaCommenInt.RowIndex] >= 10 ? cell.OrgPosition[FormulaCommenInt.RowIndex].ToString() : Start_0 + cell.OrgPosition[FormulaCommenInt.RowIndex].ToString();

            var name = string.Format(FormulaCommentString.CellNameFormat, mapping.DataTableName, str0, FormulaCommentString.All);

            return name;
        }

        /// <summary>
        /// Column-wide counterpart, e.g. "T_all_12". CellNameToMapping resolves it by matching the
        /// last segment against OrgPosition[1].
        /// </summary>
        public static string GetCellColumnNameWithAll(ModelJTableMapping mapping, ModelJTableMappingItem cell)
        {
           string str1 = cell.OrgPosition[FormulaCommenInt.ColumIndex] >= 10 ? cell.OrgPosition[FormulaCommenInt.ColumIndex].ToString() : Start_0 + cell.OrgPosition[FormulaCommenInt.ColumIndex].ToString(); 

            var name = string.Format(FormulaCommentString.CellNameFormat, mapping.DataTableName,  FormulaCommentString.All, str1);

            return name;
        }

        /// <summary>
        ///获得映射
        ///映射Items为空说明是1*1
        ///映射Items不为空说明是多行多列
        ///列明说明是All 对应改行数值
        ///行名说明是All 对应改列数值
        ///Items为空只有一个数值看msg是否为空是空说明没有错，反正说明有错误
        /// </summary>
        /// <param name="mapping"></param>
        /// <param name="cellname"></param>
        /// <returns></returns>
        public static ModelJTableMapping CellNameToMapping(IEnumerable<ModelJTableMapping> mappings, string cellname, out string msg, out int index )
        {
            msg = null;
            index = -1;
            // Trimming first keeps outer spaces out of both the table name and the position
            // segments.
            cellname = cellname.Trim();
            string str0 = null;
            string str1 = null;
            // Splits on every underscore, so a table name that contains underscores spans several
            // leading segments, which are rejoined below.
            var columns = cellname.Split('_');
            if (columns.Length < 2)
            {
                msg = string.Format("{0}参数组成个数错误", cellname);
                return null;
            }
            string dataTableName = null;
            // By default the last two segments are positions and all the earlier ones form the
            // table name.
            var nameLen = columns.Length - 2;

            // This is a case-sensitive substring test, and Sourcelsgxdm wins if both keywords
            // appear. A keyword name is read as table name plus one keyword segment, e.g.
            // "T_sourcedqdm" gives table "T".
            if (cellname.Contains(FormulaCommentString.Sourcelsgxdm))
            {
                nameLen = columns.Length - 1;
                str0 = FormulaCommentString.Sourcelsgxdm;
            }
            else if (cellname.Contains(FormulaCommentString.Sourcedqdm))
            {
                nameLen = columns.Length - 1;
                str0 = FormulaCommentString.Sourcedqdm;
            }
            else
            {
                // str0 is the last segment and str1 the one before it, so "T_03_12" gives str0
                // "12" and str1 "03".
                str0 = columns[columns.Length - 1];
                str1 = columns[columns.Length - 2];
            }
            
            

            // With nameLen 0 (a two-segment name such as "03_12") the loop does not run,
            // dataTableName stays null, and the lookup below compares against null.
            for (int i = 0; i < nameLen; i++)
            {
                dataTableName += columns[i] + "_";
            }
            if (dataTableName != null)
            {
                // Removes the separator the loop appends, along with any underscores at either end
                // of the joined name.
                dataTableName = dataTableName.Trim('_');
            }
            // Only the first mapping with this exact, case-sensitive table name is searched; later
            // mappings with the same name are ignored.
            var firstmapColl = mappings.Where(m => m.DataTableName == dataTableName);
            if (firstmapColl.Count() == 0)
            {
                msg = string.Format("{0}参数中找不到表名{1}", cellname, dataTableName);
                return null;
            }
            var firstmap = firstmapColl.First();
            // Matched items go into this new mapping's own list, so the source mapping's Items
            // list is not modified.
            var mapnew = new ModelJTableMapping() { Sign = firstmap.Sign, DataTableName = firstmap.DataTableName };
            mapnew.Items = new List<ModelJTableMappingItem>();
            // Checked before str1, so "T_all_all" lands here and then fails because "all" is not a
            // number. Items are matched on OrgPosition[0], and the out index is then set to 1, the
            // slot that varies across the result.
            if (str0 == FormulaCommentString.All)
            {
                index = 0;
                msg = MultiCell(cellname, msg, str1, firstmap, mapnew, index);
                index = 1;
            }
            else if (str0 == FormulaCommentString.Sourcelsgxdm)
            {
                // Keyword names match by column name, not by position, yet the out index is still
                // reported as 1.
                index = 0;
                msg = SingleCell(FormulaCommentString.Sourcelsgxdm, msg, firstmap, mapnew);
                index = 1;
            }
            else if (str0 == FormulaCommentString.Sourcedqdm)
            {
                index = 0;
                msg = SingleCell(FormulaCommentString.Sourcedqdm, msg, firstmap, mapnew);
                index = 1;
            }
            else if( str1 == FormulaCommentString.All)
            {
                index = 1;
                msg = MultiCell(cellname, msg, str0, firstmap, mapnew, index);
                index = 0;
            }
            else
            {
                // With no "all", both segments must parse as integers, e.g. "T_03_12" finds the
                // item at row 3, column 12. Here index stays -1.
                msg = SingleCell(cellname, msg, str0, str1, firstmap, mapnew);
            }
            // Any failing step returns a message, and the whole lookup then returns null rather
            // than a partial mapping.
            if (msg != null)
            {
                return null;
            }
            return mapnew;
        }

        /// <summary>
        /// Adds every item whose two-element OrgPosition holds the parsed value in the given slot,
        /// keeping source order. It returns an error if the segment is not an integer or nothing
        /// matches; otherwise it returns the incoming msg, which is null from CellNameToMapping.
        /// </summary>
        private static string MultiCell(string cellname, string msg, string cellColumnOrRow, ModelJTableMapping map, ModelJTableMapping mapnew, int index)
        {
            int cellColumnValue = 0;
            if (!int.TryParse(cellColumnOrRow, out cellColumnValue))
            {
                msg = string.Format("{0}参数中找不到单元格", cellname);
                return msg;
            }
            // Items with a null OrgPosition or one of the wrong length are skipped instead of
            // being indexed.
            var cells = map.Items.Where(c => c.OrgPosition != null && c.OrgPosition.Length == 2 && c.OrgPosition[index] == cellColumnValue);
            if (cells.Count() == 0)
            {
                msg = string.Format("{0}参数中找不到单元格", cellname);
                return msg;
            }
            foreach (var cel in cells)//行全，列确定
            {
                mapnew.Items.Add(cel);
            }
            return msg;
        }

        /// <summary>
        /// cellColumn is the last segment and cellRow the one before it. Leading zeros parse fine,
        /// and only the first item matching both positions is added.
        /// </summary>
        private static string SingleCell(string cellname, string msg, string cellColumn, string cellRow, ModelJTableMapping map, ModelJTableMapping mapnew)
        {
            int cellColumnValue = 0;
            int cellRowValue = 0;
            if (!int.TryParse(cellColumn, out cellColumnValue) || !int.TryParse(cellRow, out cellRowValue))
            {
                msg = string.Format("{0}参数中找不到单元格{1}，{2}", cellname, cellColumn, cellRow);
                return msg;
            }
            var cells = map.Items.Where(c => c.OrgPosition != null && c.OrgPosition.Length == 2 && c.OrgPosition[FormulaCommenInt.RowIndex] == cellRowValue && c.OrgPosition[FormulaCommenInt.ColumIndex] == cellColumnValue);
            if (cells.Count() == 0)
            {
                msg = string.Format("{0}参数中找不到单元格{1}，{2}", cellname, cellColumn, cellRow);
                return msg;
            }
            var cel = cells.First();
            //单个赋值
            mapnew.Items.Add(cel);
            return msg;
        }

        /// <summary>
        /// Matches DataColumnName against the keyword itself, not the full cell name, and adds only
        /// the first match.
        /// </summary>
        private static string SingleCell(string cellname, string msg, ModelJTableMapping map, ModelJTableMapping mapnew)
        {
            var cells = map.Items.Where(c => c.DataColumnName == cellname);
            if (cells.Count() == 0)
            {
                msg = string.Format("参数中找不到单元格{0}", cellname);
                return msg;
            }
            var cel = cells.First();
            //单个赋值
            mapnew.Items.Add(cel);
            return msg;
        }
        /// <summary>
        /// 获得单元格组
        /// 字段转映射
        /// </summary>
        /// <param name="mapping"></param>
        /// <param name="cellnames"></param>
        /// <returns></returns>
        public static Dictionary<string, ModelJTableMapping> CellNameToMapping(IEnumerable<ModelJTableMapping> mappings, List<string> cellNameList, out string msg)
        {
            // Unlike the single-name overload, msg ends as an empty string rather than null when
            // every name resolves.
            msg = null;
            StringBuilder sb = new StringBuilder();

            Dictionary<string, ModelJTableMapping> mpDic = new Dictionary<string, ModelJTableMapping>();
            string msg1 = null;
            foreach (var cel in cellNameList)
            {
                var cellname = cel.Trim();
                // A trimmed name that has already resolved is skipped. Failed names never get an
                // entry, so a failing name that repeats adds its error line again.
                if (!mpDic.Keys.Contains(cellname))
                {
                    int index = 0;
                    var map = CellNameToMapping(mappings, cellname, out msg1, out index);
                    if (map != null)
                    {
                        mpDic.Add(cellname, map);
                    }
                    else
                    {
                        // Each failure adds its message followed by a line break.
                        sb.Append(msg1);
                        sb.AppendLine();
                    }
                }
            }
            msg = sb.ToString();
            return mpDic;
        } 
    }
}
