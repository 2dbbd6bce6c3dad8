/*
 * Achieve returns default(T) when the table is null or the row or column does not exist. It also
 * returns default(T) for DBNull, so a missing cell and an empty cell both read as 0 for numeric
 * types. Otherwise the value is converted with the current culture: a double 3.0 read as int gives
 * 3.
 */
using System;
using System.Data;

namespace Beldevo.Year_2020_Rep.JTableLibUnity
{
    public static class DataTableExtensions
    {
        /// <summary>
        /// 取得单元格的值并转换为T，空值、行或列不存在时返回default(T)
        /// </summary>
        public static T Achieve<T>(this DataTable table, int row, string column)
        {
            if (table == null || row < 0 || row >= table.Rows.Count || !table.Columns.Contains(column))
            {
                return default(T);
            }
            object value = table.Rows[row][column];
            if (value == DBNull.Value)
            {
                return default(T);
            }
            return (T)Convert.ChangeType(value, typeof(T));
        }
    }
}
