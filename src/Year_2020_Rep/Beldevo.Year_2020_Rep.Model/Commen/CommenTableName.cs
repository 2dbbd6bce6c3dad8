/*
 * Every read of ValidateJTablDataRows builds a new dictionary with twelve table names, each mapped
 * to an empty list. Callers can therefore fill their copy without affecting anyone else. The names
 * must stay distinct, because Add throws on a duplicate key.
 */
using System.Collections.Generic;
using System.Data;

namespace Beldevo.Year_2020_Rep.Model.Commen
{
    public class CommenTableName
    {
        /// <summary>
        /// 实时校验拆分的表，每次取得新的空集合
        /// </summary>
        public static Dictionary<string, List<DataRow>> ValidateJTablDataRows
        {
            get
            {
                var tables = new[] { "j1_1", "j1_2", "j1_3", "j1_7", "j1_2f", "j1_3f", "j2_1", "j2_2", "j2_3", "j2_6", "j2_2f", "j2_3f" };
                var rows = new Dictionary<string, List<DataRow>>();
                foreach (var table in tables)
                {
                    rows.Add(table, new List<DataRow>());
                }
                return rows;
            }
        }
    }
}
