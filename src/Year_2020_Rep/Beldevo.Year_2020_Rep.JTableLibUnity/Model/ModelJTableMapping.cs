/*
 * Ties a report Sign to one data table and its list of cell-to-column mappings. Items stays null
 * until it is set.
 */
using System.Collections.Generic;

namespace Beldevo.Year_2020_Rep.JTableLibUnity.Model
{
    /// <summary>
    /// 报表与数据表的映射
    /// </summary>
    public class ModelJTableMapping
    {
        public string Sign { get; set; }
        public string DataTableName { get; set; }
        public List<ModelJTableMappingItem> Items { get; set; }
    }
}
