/*
 * Compares a unit's current-year figures with last year's figures item by item and keeps the
 * database's year-over-year change tips in step with the result. ValidateAndSavejblrdbvalidtipList
 * stores the two data sets and the table setting in fields. Validate then uses the unit's JGS, its
 * school record and the last-year data to decide whether to clear the unit's tips or to run the
 * item comparison. The comparison takes its items from setting_jbdbyy's j1 or j2 list and reads
 * one value per item from the first row of each named table. It then adds, replaces or deletes one
 * tip record per item. CheckThrough starts true and can only be set to false, so it reports
 * whether any flagged item still lacks an accepted explanation.
 */
using System;
using System.Collections.Generic;
using System.Data;
using Beldevo.Year_2020_Rep.DataAccess;
using Beldevo.Year_2020_Rep.DataAccess.changedqdm;
using Beldevo.Year_2020_Rep.DataAccess.School;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.IDAL;
using Beldevo.Year_2020_Rep.JTableLibUnity.Model;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;
using log4net;

namespace Beldevo.Year_2020_Rep.FormulaService
{
    public class ValidateAndSavejblrdbvalidtipAction
    {
        /// <summary>
        /// Shared by all instances; exceptions are logged at Debug level before they are rethrown
        /// or swallowed.
        /// </summary>
        private static ILog Loger = log4net.LogManager.GetLogger("ValidateAndSavejblrdbvalidtipAction");

        /// <summary>
        /// Each tip flagged by Validate(list) is appended here as well as written through the DAL;
        /// nothing here clears the list between calls.
        /// </summary>
        private List<jblrdbvalidtip> _jblrdbvalidtip;//在底表库，保存历年校校同比增减异常变更的集合

        public ValidateAndSavejblrdbvalidtipAction()
        {
            _jblrdbvalidtip = new List<jblrdbvalidtip>();
            // Validation starts as passed; only Validate(list) turns it false and nothing here
            // sets it back to true, so a reused instance keeps an earlier failure.
            CheckThrough = true;
        }

        public bool CheckThrough { get; set; }//校验是否通过

        /// <summary>
        /// These three fields are set by ValidateAndSavejblrdbvalidtipList before Validate runs,
        /// and both Validate overloads read them.
        /// </summary>
        protected DataSet _DataSet;
        protected DataSet _lastYearDataSet;
        protected JTableSetting _JTableSetting;
        /// <summary>
        /// 校验并保存校校同比增减异常变更
        /// </summary>
        /// <param name="dataSet">本年数据集</param>
        /// <param name="lastYeardataSet">上一年数据集</param>
        /// <param name="tableSetting">报表设置</param>
        /// <returns></returns>
        public bool ValidateAndSavejblrdbvalidtipList(DataSet dataSet, DataSet lastYeardataSet, JTableSetting tableSetting)
        {
            // Any exception from the lookups, DAL calls or table access is logged and rethrown
            // unchanged.
            try
            {
                _DataSet = dataSet;
                _lastYearDataSet = lastYeardataSet;
                _JTableSetting = tableSetting;

                Validate();
                // True only if no item was flagged or every flagged item already had an accepted
                // record; see Validate(list).
                return CheckThrough;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                throw;
            }
        }

        /// <summary>
        /// 总校验
        /// </summary>
        private void Validate()
        {
            // The school record supplies ZXXLB for the second clearing rule; a null record skips
            // that rule.
            IDALSchool idal = DALResolver.Instance.Resolve<IDALSchool>();
            ModelSchoolInfo model = idal.SelectDetail(_JTableSetting.DWDM, false);
            var jblrdbvalidtipDAL = DALResolver.Instance.Resolve<Ijblrdbvalidtip>();
            //单位级数不等于1，没有上一年的数据集，都清空数据库数据
            if (_JTableSetting.JGS != 1)
            {
                // Clears the unit's stored tips by DWDM and stops without comparing, leaving
                // CheckThrough true.
                jblrdbvalidtipDAL.DeleteByDWDM(_JTableSetting.DWDM, null);
                return;
            }
            else if (_JTableSetting.JGS == 1 && model != null && model.ZXXLB == 2)
            {
                jblrdbvalidtipDAL.DeleteByDWDM(_JTableSetting.DWDM, null);
                return;
            }
            else if (_lastYearDataSet == null || (_lastYearDataSet.Tables.Count == 0
                                                 || _lastYearDataSet.Tables[0].Rows.Count == 0))
            {
                // With no last-year rows there is nothing to compare: on SQLite the branch ends
                // without clearing, and on other databases the tips survive only for units found
                // in the transregional school table; in both kept cases no comparison runs.
                if (DataBaseHelper.Manager.DataBaseOption != DataBaseOptions.sqlite)
                {
                    //学校可能发生地域编码变更，需要进行特殊校验
                    IDALtransregionalschool dalTransSchool = DALResolver.Instance.Resolve<IDALtransregionalschool>();
                    if (!dalTransSchool.ExistsIntransregionalschool(_JTableSetting.DWDM))
                    {
                        jblrdbvalidtipDAL.DeleteByDWDM(_JTableSetting.DWDM, null);
                        return;
                    }
                }
            }
            //否则进行校验
            else
            {
                // The first table's name prefix picks the item list; any other prefix runs no
                // comparison.
                if (_DataSet.Tables[0].TableName.StartsWith("j1"))
                {
                    Validate(setting_jbdbyy.Instance.J1jblrdbvalidtipCollection);
                }
                else if (_DataSet.Tables[0].TableName.StartsWith("j2"))//判断表名字如果是基层类
                {
                    Validate(setting_jbdbyy.Instance.J2jblrdbvalidtipCollection);
                }
            }
        }

        /// <summary>
        /// 校校同比增减异常变更基本的校验
        /// </summary>
        /// <param name="list">校校同比校验集合</param>
        private void Validate(List<jblrdbvalidtip> list)
        {
            // Each item names a current-year table and column and a last-year table and column;
            // the two values are compared and the item's stored tip is added, replaced or deleted
            // to match the new result.
            for (int i = 0; i < list.Count; i++)
            {
                jblrdbvalidtip jblrdbvalidtip = list[i];
                #region 针对检查正常教职工的特殊处理
                // For the three listed XXLBDM categories these nine ZBDM items are skipped
                // entirely, so their stored tips are neither updated nor deleted.
                if ((_JTableSetting.XXLBDM == (int)XXLBType.yijiquanrizhipeigeng || _JTableSetting.XXLBDM == (int)XXLBType.guangbozhipeigeng || _JTableSetting.XXLBDM == (int)XXLBType.kongzhipeigeng)
                    && (jblrdbvalidtip.ZBDM == "j_sl_ncgz" ||
                        jblrdbvalidtip.ZBDM == "j_sl_nccz" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncxx" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncgzsbjd" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncczsbjd" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncxxsbjd" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncgzjsxs" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncczjsxs" ||
                        jblrdbvalidtip.ZBDM == "j_sl_ncxxjsxs")
                    )
                { continue; }
                #endregion

                // Tables are looked up by name, so the last-year set must carry names such as j1_1
                // or j2_6; a missing table or column yields 0.
                double currentTableValue = this.GetTableColumnDate(_DataSet.Tables[jblrdbvalidtip.JBDM],//本年表名
                                                                    jblrdbvalidtip.ZBDM);//本年字段名
                double lastTableValue = this.GetTableColumnDate(_lastYearDataSet.Tables[jblrdbvalidtip.LastJBDM],//上一年表名
                                                                 jblrdbvalidtip.LastZBDM);//上一年字段名
                //两值差
                double ChaJianShu = currentTableValue - lastTableValue;

                var jblrdbvalidtipDAL = DALResolver.Instance.Resolve<Ijblrdbvalidtip>();
                jblrdbvalidtip newTip = new jblrdbvalidtip();
                newTip.DQDM = _JTableSetting.DQDM;
                newTip.DWDM = _JTableSetting.DWDM;
                newTip.JBDM = jblrdbvalidtip.JBDM;
                newTip.ZBDM = jblrdbvalidtip.ZBDM;
                newTip.ZBMC = jblrdbvalidtip.ZBMC;
                //计算差拒的倍数
                double ratio = (lastTableValue == 0) ? 0 : ChaJianShu / lastTableValue;
                // Flagged when the values differ and either last year was 0 or the ratio reaches
                // Maxvalue or Minvalue; with Maxvalue 0.2 the 0.3 above is flagged, and equal
                // values never are.
                if (ChaJianShu != 0 && (lastTableValue == 0 || ratio >= jblrdbvalidtip.Maxvalue || ratio <= jblrdbvalidtip.Minvalue))
                {
                    newTip.CurrentValue = currentTableValue;
                    newTip.LastValue = lastTableValue;
                    // Stored in ten-thousandths: 0.3 becomes 3000, and a change from 0 stores 0.
                    newTip.ZengJian = (long)Math.Round(ratio * 10000, MidpointRounding.AwayFromZero);
                    if (lastTableValue != 0)
                    {
                        newTip.ChangeType = ratio > 0 ? 1 : 2;
                    }
                    else
                    {
                        // A change from a zero last-year value is always typed 1, whatever its
                        // sign.
                        newTip.ChangeType = 1;
                    }
                    newTip.State = 0;
                    _jblrdbvalidtip.Add(newTip);

                    //当前数据库中是否有数据记录
                    jblrdbvalidtip model = jblrdbvalidtipDAL.GetModel(newTip.DWDM,
                                                                       newTip.DQDM,
                                                                       newTip.JBDM,
                                                                       newTip.ZBDM);
                    // A brand-new flagged item has no ChangeReason yet, so it always fails the
                    // check.
                    if (model == null)
                    {
                        jblrdbvalidtipDAL.Add(newTip);
                        if (CheckThrough)
                        {
                            CheckThrough = false;
                        }
                    }
                    else
                    {
                        // The old record is deleted and the new one added; its earlier values stay
                        // available in model for the copy below.
                        jblrdbvalidtipDAL.Delete(newTip.DWDM, newTip.DQDM, newTip.JBDM, newTip.ZBDM);

                        //如果数据库中的增减变更类型和最新产生的类型相等，保留原先记录的变更原因和异常说明
                        if (model.ChangeType == newTip.ChangeType)
                        {
                            newTip.ChangeReason = model.ChangeReason;
                            newTip.ChangeExplain = model.ChangeExplain;
                            newTip.State = model.State;
                            // A changed current value sets State to 1 even when the old state was
                            // 0, which fails the check below.
                            if (model.CurrentValue != newTip.CurrentValue)
                            {
                                newTip.State = 1;
                            }
                        }

                        jblrdbvalidtipDAL.Add(newTip);
                        if (CheckThrough)
                        {
                            // A replaced item passes only if the stored record had the same
                            // ChangeType, a non-empty ChangeReason, State 0 and the same
                            // CurrentValue; a changed type drops the old reason and fails.
                            if (string.IsNullOrEmpty(newTip.ChangeReason) || newTip.State != 0)
                            {
                                CheckThrough = false;
                            }
                        }
                    }
                }
                else
                {
                    // Unflagged items lose any stored tip, so a value back within limits clears
                    // its earlier record.
                    jblrdbvalidtipDAL.Delete(newTip.DWDM,
                        newTip.DQDM,
                        newTip.JBDM,
                        newTip.ZBDM);
                }
            }

        }

        /// <summary>
        /// 获取数据表中指定字段的值
        /// </summary>
        /// <param name="Table">数据表</param>
        /// <param name="DbColumnName">字段名</param>
        /// <returns>数据表中指定字段的值</returns>
        protected double GetTableColumnDate(DataTable Table, string DbColumnName)
        {
            // Reads the column from the first row only; a missing table, no rows, an unknown
            // column or a DBNull value throws inside the try, and the catch logs it and returns 0.
            try
            {
                //用于取得数据表中指定字段的值
                object objValue = Table.Rows[0][DbColumnName];
                double value = 0;
                if (objValue != null)
                {
                    // A numeric string converts too; text that is not a number throws and ends as
                    // 0 in the catch.
                    value = Convert.ToDouble(objValue);
                }
                return value;
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);
                return 0; //数据表中指定字段的值,错误时默认为0
            }

        }
    }

}
