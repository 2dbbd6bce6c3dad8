/*
 * Looks up a school by DWDM. Only DWDM and ZXXLB are selected, so ToModel fills just those two
 * properties.
 */
using System.Collections.Generic;
using System.Data;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.DataAccess.School
{
    public class DALSchool : IDALSchool
    {
        public ModelSchoolInfo SelectDetail(string dwdm, bool throwIfMissing)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable("SELECT DWDM, ZXXLB FROM school WHERE DWDM=@p0", dwdm);
            // When no row exists, the method throws KeyNotFoundException if throwIfMissing is set
            // and otherwise returns null.
            if (table.Rows.Count == 0 && throwIfMissing)
            {
                throw new KeyNotFoundException("没有学校 " + dwdm);
            }
            return table.Rows.Count == 0 ? null : DataBaseHelper.ToModel<ModelSchoolInfo>(table.Rows[0]);
        }
    }
}
