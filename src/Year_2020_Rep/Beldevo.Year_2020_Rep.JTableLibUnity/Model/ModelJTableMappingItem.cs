/*
 * Pairs one report cell position with the data column that stores its value.
 */
namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 单元格与数据字段的映射
    /// </summary>
    public class ModelJTableMappingItem
    {
        /// <summary>
        /// 单元格在报表中的位置：行，列
        /// </summary>
        public int[] OrgPosition { get; set; }
        public string DataColumnName { get; set; }
    }
}
