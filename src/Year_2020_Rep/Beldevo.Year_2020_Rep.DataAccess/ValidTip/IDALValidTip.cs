using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.DataAccess.ValidTip
{
    /// <summary>
    /// 校验提示（validtip）的数据访问。只保存校验不通过的提示，已保存的说明（TipContent）在再次保存时保留；
    /// 保存的方法在每条不通过的提示都有4个字以上的说明时返回true
    /// </summary>
    public interface IDALValidTip
    {
        /// <summary>
        /// 学校这些公式的提示换成本次不通过的提示
        /// </summary>
        bool UpdateModelValidtipList(List<ModelValidtip> tips, List<string> formulaIds);

        /// <summary>
        /// 学校所有公式的提示换成本次不通过的提示
        /// </summary>
        bool InsertModelValidtipListFromDbTipContent(List<ModelValidtip> tips);

        /// <summary>
        /// 把不通过的提示（带已保存的说明）加入target，不写数据库
        /// </summary>
        bool InsertModelValidtipListFromDbTipContentTempCheck(List<ModelValidtip> tips, List<ModelValidtip> target, object lockObject);

        /// <summary>
        /// 在sql后加上把不通过的提示插入tableName的语句
        /// </summary>
        bool GetInsertValidtipsSql(string tableName, List<ModelValidtip> tips, List<string> formulaIds, ref string sql);

        /// <param name="formulaIds">'id1','id2' 形式，为空时删除学校所有的</param>
        void DeleteByDWDM(string dwdm, string formulaIds);

        /// <summary>
        /// 删除一所学校的提示；formulaIds、vaildateRange（FType）、jbdm 只在给出时限定
        /// </summary>
        void Delete(DbTransaction trans, string dwdm, string formulaIds, List<string> vaildateRange, string jbdm);

        /// <summary>
        /// 删除地区代码以dqdm开头的所有学校的提示
        /// </summary>
        void DeleteByDQDM(DbTransaction trans, string dqdm, List<string> vaildateRange, string formulaIds);

        /// <summary>
        /// 学校已有说明的提示
        /// </summary>
        DataTable GetDateHaseTipContentByDWDM(string dwdm);

        /// <summary>
        /// 建立（没有时）并清空临时表validtiptemp
        /// </summary>
        void CreateVaildTipTemp();

        /// <summary>
        /// validtiptemp 字段的空表
        /// </summary>
        DataTable GetDatTable();

        /// <summary>
        /// 把validtiptemp的数据移到validtip
        /// </summary>
        void CopyDataFromTemp();

        /// <summary>
        /// 删除学校过剩公积金表（j1_2f、j1_3f、j2_2f、j2_3f）的提示
        /// </summary>
        void RemoveFTableData(string dwdm);
    }
}
