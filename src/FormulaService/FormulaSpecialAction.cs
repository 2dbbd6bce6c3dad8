/*
 * Evaluates special aggregate formulas whose kind is named by the formula item's Extend text: sum,
 * sum_1 or sum_2. Each numeric parameter is summed over its table's rows, optionally keeping only
 * some rows by sourcelsgxdm. These sums and the built-in parameters are passed in order to a
 * generated method looked up by FormulaID. A result whose text is "False" marks the check as
 * failed and records the table.column names involved in CELLField. DataSet and dictionary runs
 * share this logic and differ only in how rows are read.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using System.Linq;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Unity;
using Beldevo.Year_2020_Rep.JTableLibUnity;

namespace Beldevo.Year_2020_Rep.Formula.FormulaService
{
    /// <summary>
    /// 执公式类
    /// </summary>
    public class FormulaSpecialAction : FormulaAction
    {
        protected override void ModelFormulaItemExecute()
        {
            try
            {
                CsParams.Clear();
                var sb = new StringBuilder();
                //本方法专门用做 特殊规则辅助用，禁止在前处理内部用此方法。前初理必须等为本方法执行之后所以实时性不能满足。
                object valid = "False";
                // Enum.Parse throws on Extend text that is not a member name, and the catch turns
                // that into a failed check. A parsed value outside the three cases leaves valid at
                // "False", which also fails.
                CommentSpecialFormula query = (CommentSpecialFormula)Enum.Parse(typeof(CommentSpecialFormula), _ModelFormulaItem.Extend);
                switch (query)
                {
                    case CommentSpecialFormula.sum: valid = formula_Sum(sb); break;
                    case CommentSpecialFormula.sum_1: valid = formula_Sum(sb, "1"); break;
                    case CommentSpecialFormula.sum_2: valid = formula_Sum(sb, "2"); break;
                }
                // The result is compared as text, so a boolean false from the formula ("False")
                // fails and any other result passes.
                if (valid.ToString() == "False")
                {
                    _ModelValidtip.Check = false;
                    _ModelValidtip.CELLField = sb.ToString();
                    // Drops the separator left after the last table.column name.
                    _ModelValidtip.CELLField = _ModelValidtip.CELLField.Trim(FormulaCommentString.CELLFieldJionStr);
                }
            }
            catch (Exception ex)
            {
                // Parse errors and exceptions rethrown from formula_Sum end here, so any error
                // gives a failed check without CELLField being set.
                Loger.Error( ex.Message);
                _ModelValidtip.Check = false;
                return;
            }
            return;
        }

        /// <summary>
        /// 不良上抛数求和
        /// </summary>
        private object formula_Sum(StringBuilder sb, string sourcelsgxdmFilter = "")
        {
            // Cleared here as well as in the caller, so only this pass's values reach the formula.
            CsParams.Clear();
            foreach (ModelParamMapColumn mmc in _ModelFormulaItem.ModelParamMapColumnList)
            {
                // Built-in parameters are appended by the base class. Every other parameter
                // becomes the sum of its column, so arguments keep the list's order.
                if (!AddRuleParserParams(mmc))
                {
                    double item = 0;
                    DataTable dt = _DataSet.Tables[mmc.DbTableName];
                    for (int i = 0; i < dt.Rows.Count; i++)
                    {
                        var values = dt.Achieve<string>(i, "sourcelsgxdm");
                        // An empty filter keeps every row. Otherwise a row is kept if its
                        // sourcelsgxdm is "0" or starts with the filter. For example, with filter
                        // "1" and rows ("0", 5), ("12", 3) and ("21", 4), the sum is 8.
                        if (sourcelsgxdmFilter == "" || values == "0" || values.StartsWith(sourcelsgxdmFilter))
                        {
                            item = item + base.GetTableColumnDate(dt, mmc.DbTableName, i, mmc.DbColumnName);
                        }
                    }
                    CsParams.Add(item);
                    // Records each summed column as table.column followed by the separator; this
                    // text goes into CELLField if the check fails.
                    sb.AppendFormat("{2}.{0}{1}", mmc.DbColumnName, FormulaCommentString.CELLFieldJionStr, mmc.DbTableName);
                }

            }
            {
                //获取需要函数的名字
                object item = "False";
                // The generated method is chosen by FormulaID and receives CsParams positionally.
                string mn = FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString());
                try
                {
                    item = FormulaCSRunManager.Instance.RunFormula(mn, CsParams.ToArray());
                }
                catch (Exception ex)
                {
                    Loger.Debug(ex);
                    // Rethrown after logging, so the caller's catch marks the check as failed.
                    throw;
                }
                return item;
            }
        }

        /// <summary>
        /// Dictionary counterpart of ModelFormulaItemExecute, with the same parsing, failure and
        /// CELLField rules.
        /// </summary>
        protected override void ModelFormulaItemExecuteByDictionary()
        {
            try
            {
                CsParams.Clear();
                var sb = new StringBuilder();
                //本方法专门用做 特殊规则辅助用，禁止在前处理内部用此方法。前初理必须等为本方法执行之后所以实时性不能满足。
                object valid = "False";
                CommentSpecialFormula query = (CommentSpecialFormula)Enum.Parse(typeof(CommentSpecialFormula), _ModelFormulaItem.Extend);
                switch (query)
                {
                    case CommentSpecialFormula.sum: valid = formula_SumByDictionary(sb); break;
                    case CommentSpecialFormula.sum_1: valid = formula_SumByDictionary(sb, "1"); break;
                    case CommentSpecialFormula.sum_2: valid = formula_SumByDictionary(sb, "2"); break;
                }
                if (valid.ToString() == "False")
                {
                    _ModelValidtip.Check = false;
                    _ModelValidtip.CELLField = sb.ToString();
                    _ModelValidtip.CELLField = _ModelValidtip.CELLField.Trim(FormulaCommentString.CELLFieldJionStr);
                }
            }
            catch (Exception ex)
            {
                Loger.Error(ex.Message);
                _ModelValidtip.Check = false;
                return;
            }
            return;
        }

        /// <summary>
        /// 不良上抛数求和
        /// </summary>
        private object formula_SumByDictionary(StringBuilder sb, string sourcelsgxdmFilter = "")
        {
            CsParams.Clear();
            foreach (ModelParamMapColumn mmc in _ModelFormulaItem.ModelParamMapColumnList)
            {
                if (!AddRuleParserParams(mmc))
                {
                    double item = 0;
                    // A table name missing from _Data throws KeyNotFoundException, which the
                    // caller's catch turns into a failed check.
                    List<DataRow> dt = _Data[mmc.DbTableName];
                    for (int i = 0; i < dt.Count; i++)
                    {
                        // Rows come straight from the list, so sourcelsgxdm is read with ToString,
                        // and the row overload of GetTableColumnDate does the conversion and
                        // scaling.
                        var values = dt[i]["sourcelsgxdm"].ToString();
                        if (sourcelsgxdmFilter == "" || values == "0" || values.StartsWith(sourcelsgxdmFilter))
                        {
                            item = item + base.GetTableColumnDate(dt[i], mmc.DbTableName, mmc.DbColumnName);
                        }
                    }
                    CsParams.Add(item);
                    sb.AppendFormat("{2}.{0}{1}", mmc.DbColumnName, FormulaCommentString.CELLFieldJionStr, mmc.DbTableName);
                }

            }
            {
                //获取需要函数的名字
                object item = "False";
                string mn = FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString());
                try
                {
                    item = FormulaCSRunManager.Instance.RunFormula(mn, CsParams.ToArray());
                }
                catch (Exception ex)
                {
                    Loger.Debug(ex);
                    throw;
                }
                return item;
            }
        }
    }
}
