/*
 * Checks whether a school appears in transregionalschool.
 */
namespace Beldevo.Year_2020_Rep.DataAccess.changedqdm
{
    /// <summary>
    /// 地域编码变更的学校
    /// </summary>
    public interface IDALtransregionalschool
    {
        bool ExistsIntransregionalschool(string dwdm);
    }
}
