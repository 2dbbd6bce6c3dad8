/*
 * Runs one formula item once, in two forms: a pass/fail check that marks the validation tip and
 * names the cells involved, and an intermediate value returned as text. Each form has a DataSet
 * version and a dictionary version for live checks. All four build their arguments the same way
 * into the shared CsParams list: maps that AddRuleParserParams does not handle each add one value
 * read from the first row of their table. The formula is then run by method name through
 * FormulaCSRunManager.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.JTableLibUnity;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Beldevo.Year_2020_Rep.Formula.FormulaService
{
    /// <summary>
    ///  普通公式计算 （每个公式都是只算一次）
    /// </summary>
    public class FormulaCommenAction : FormulaAction
    {

        /// <summary>
        ///  普通公式计算 （每个公式都是只算一次）
        /// </summary>
        protected override void ModelFormulaItemExecute()
        {
            try
            {
                // CsParams is shared by every call on this instance, so it is cleared first;
                // otherwise arguments left from an earlier run would be passed ahead of this run's
                // own.
                CsParams.Clear();
                StringBuilder CELLFields = new StringBuilder();
                foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                {
                    // When AddRuleParserParams returns false, the value is read here from row 0 of
                    // the table named by the map, and the column is also recorded for highlighting
                    // if the check fails.
                    if (AddRuleParserParams(paramMap) == false)
                    {
                        double values = this.GetTableColumnDate(_DataSet.Tables[paramMap.DbTableName], paramMap.DbTableName, 0, paramMap.DbColumnName);
                        CsParams.Add(values);
                        // Each entry is written as table.column followed by the separator, so two
                        // maps give "T.A", separator, "T.B", separator; the last separator is
                        // trimmed off below.
                        CELLFields.AppendFormat("{2}.{0}{1}", paramMap.DbColumnName, FormulaCommentString.CELLFieldJionStr, paramMap.DbTableName);
                    }
                }

                {
                    object result = "False";
                    try
                    {
                        // The method name is built with null as its second argument, while the
                        // intermediate-result path passes ModelFormulaItemStrID. A thrown error is
                        // rethrown to the outer catch, which logs it and marks the check failed.
                        result = Beldevo.Year_2020_Rep.Formula.Service.FormulaCSRunManager.Instance.RunFormula(FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString(), null), CsParams.ToArray());
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    // The result is compared as text, so both a boolean false and the string
                    // "False" fail the check; any other value leaves Check and CELLField as they
                    // were.
                    if (result.ToString() == "False")
                    {
                        _ModelValidtip.Check = false;
                        _ModelValidtip.CELLField = CELLFields.ToString();
                        // Trimming drops the separator left after the last entry, leaving a clean
                        // table.column list.
                        _ModelValidtip.CELLField = _ModelValidtip.CELLField.Trim(FormulaCommentString.CELLFieldJionStr);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any error while reading values or running the formula is treated as a failed
                // check, but CELLField is not filled in this case.
                Loger.Debug(ex);

                _ModelValidtip.Check = false;
            }
        }
        #region 调用公式实际返回结果值
        /// <summary>
        /// Returns the formula's computed value as text instead of a pass/fail flag, and collects
        /// no cell list.
        /// </summary>
        public override string IntermediateResultsExecute()
        {
            string result = string.Empty;
            CsParams.Clear();
            foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
            {
                if (AddRuleParserParams(paramMap) == false)
                {
                    double values = this.GetTableColumnDate(_DataSet.Tables[paramMap.DbTableName], paramMap.DbTableName, 0, paramMap.DbColumnName);
                    CsParams.Add(values);
                }
            }

            {
                object advice = string.Empty;
                try
                {
                    advice = Beldevo.Year_2020_Rep.Formula.Service.FormulaCSRunManager.Instance.RunFormula(FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString(), _ModelFormulaItem.ModelFormulaItemStrID), CsParams.ToArray());
                }
                catch (Exception ex)
                {
                    Loger.Debug(ex);
                    // A failing formula is logged and yields "0" rather than an exception, so the
                    // caller still gets a string.
                    advice = "0";
                }
                result = advice.ToString();
                // The value is cut, not rounded, to two decimals: "12.34567" has '.' at 2, so
                // SubId is 5 and Remove(5) gives "12.34"; "3.1" gives SubId 4, which is not less
                // than its length 3, so it stays as is.
                if (result != null && result.Contains('.'))
                {
                    int SubId = result.IndexOf('.') + 3;
                    if (result.Length > SubId)
                    {
                        result = result.Remove(SubId);
                    }
                }
                return result;
            }
        }
        #endregion
        #region 基于字典对象的公式计算【为实时校验】
        /// <summary>
        ///  普通公式计算 （每个公式都是只算一次）
        /// </summary>
        protected override void ModelFormulaItemExecuteByDictionary()
        {
            // Same flow as ModelFormulaItemExecute, but each value comes from the _Data dictionary
            // instead of the DataSet.
            try
            {
                CsParams.Clear();
                StringBuilder CELLFields = new StringBuilder();
                foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                {
                    if (AddRuleParserParams(paramMap) == false)
                    {
                        // _Data[table][0] takes the first entry stored under that table name,
                        // matching row 0 in the DataSet version.
                        double values = this.GetTableColumnDate(_Data[paramMap.DbTableName][0], paramMap.DbTableName, paramMap.DbColumnName);
                        CsParams.Add(values);
                        CELLFields.AppendFormat("{2}.{0}{1}", paramMap.DbColumnName, FormulaCommentString.CELLFieldJionStr, paramMap.DbTableName);
                    }
                }

                {
                    object result = "False";
                    try
                    {
                        result = Beldevo.Year_2020_Rep.Formula.Service.FormulaCSRunManager.Instance.RunFormula(FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString(), null), CsParams.ToArray());
                    }
                    catch (Exception)
                    {
                        throw;
                    }
                    if (result.ToString() == "False")
                    {
                        _ModelValidtip.Check = false;
                        _ModelValidtip.CELLField = CELLFields.ToString();
                        _ModelValidtip.CELLField = _ModelValidtip.CELLField.Trim(FormulaCommentString.CELLFieldJionStr);
                    }
                    return;
                }
            }
            catch (Exception ex)
            {
                Loger.Debug(ex);

                _ModelValidtip.Check = false;
            }
        }
        #endregion
        /// <summary>
        /// Dictionary counterpart of IntermediateResultsExecute, with the same method name, "0" on
        /// error and two-decimal cut.
        /// </summary>
        public override string IntermediateResultsExecuteByDictionary()
        {
            string result = string.Empty;
            CsParams.Clear();
            foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
            {
                if (AddRuleParserParams(paramMap) == false)
                {
                    double values = this.GetTableColumnDate(_Data[paramMap.DbTableName][0], paramMap.DbTableName, paramMap.DbColumnName);
                    CsParams.Add(values);
                }
            }

            {
                object advice = string.Empty;
                try
                {
                    advice = Beldevo.Year_2020_Rep.Formula.Service.FormulaCSRunManager.Instance.RunFormula(FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString(), _ModelFormulaItem.ModelFormulaItemStrID), CsParams.ToArray());
                }
                catch (Exception ex)
                {
                    Loger.Debug(ex);
                    // As in the DataSet version, errors become "0" so a value is always returned.
                    advice = "0";
                }
                result = advice.ToString();
                if (result != null && result.Contains('.'))
                {
                    // Keeps at most two digits after the first '.'.
                    int SubId = result.IndexOf('.') + 3;
                    if (result.Length > SubId)
                    {
                        result = result.Remove(SubId);
                    }
                }
                return result;
            }
        }
    }
}
