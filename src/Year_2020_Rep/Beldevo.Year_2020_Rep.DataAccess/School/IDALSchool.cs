/*
 * Describes the lookup of basic school information by DWDM.
 */
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.DataAccess.School
{
    public interface IDALSchool
    {
        /// <summary>
        /// 学校信息，没有时返回null，或在throwIfMissing时抛出异常
        /// </summary>
        ModelSchoolInfo SelectDetail(string dwdm, bool throwIfMissing);
    }
}
