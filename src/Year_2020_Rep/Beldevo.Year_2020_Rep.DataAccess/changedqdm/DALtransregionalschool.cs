/*
 * Returns true when at least one transregionalschool row has the given DWDM.
 */
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;

namespace Beldevo.Year_2020_Rep.DataAccess.changedqdm
{
    public class DALtransregionalschool : IDALtransregionalschool
    {
        public bool ExistsIntransregionalschool(string dwdm)
        {
            return DataBaseHelper.ExecuteDataTable("SELECT DWDM FROM transregionalschool WHERE DWDM=@p0", dwdm).Rows.Count > 0;
        }
    }
}
