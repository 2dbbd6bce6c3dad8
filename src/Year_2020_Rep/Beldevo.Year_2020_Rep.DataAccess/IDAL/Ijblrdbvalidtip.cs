/*
 * Describes access to the jblrdbvalidtip table. Add, Delete and GetModel identify a row by the
 * same four codes, and DeleteByDWDM removes rows more broadly.
 */
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.IDAL
{
    /// <summary>
    /// 校校同比增减异常变更（jblrdbvalidtip）的数据访问
    /// </summary>
    public interface Ijblrdbvalidtip
    {
        /// <summary>
        /// 取得一条记录，没有时返回null
        /// </summary>
        jblrdbvalidtip GetModel(string dwdm, string dqdm, string jbdm, string zbdm);

        void Add(jblrdbvalidtip model);

        void Delete(string dwdm, string dqdm, string jbdm, string zbdm);

        /// <summary>
        /// 删除学校的记录，jbdm为空时删除所有表的
        /// </summary>
        void DeleteByDWDM(string dwdm, string jbdm);
    }
}
