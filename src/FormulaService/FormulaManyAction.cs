/*
 * Checks one formula item column by column. Each map parameter holds a list of columns, and the
 * formula runs once per list position. At each position it is called with the value of that
 * position's column from every map. The first position whose result is false marks the validation
 * tip and lists the Validate-type cells of that position, then stops. Both a DataSet version and a
 * dictionary version for live checks follow this path.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Model;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace Beldevo.Year_2020_Rep.Formula.FormulaService
{
    /// <summary>
    ///  多次执行公式（来个指标可能相差）
    /// </summary>
    public class FormulaManyAction : FormulaAction
    {

        /// <summary>
        ///  普通公式计算 （整个算）
        /// </summary>
        protected override void ModelFormulaItemExecute()
        {
            try
            {
                StringBuilder CELLFields = new StringBuilder();
                //获取字符最多的长度
                int maxLength = 0;
                // maxLength is the longest DbColumnNameList among the maps and sets how many runs
                // happen; lists of 3 and 5 columns give 5 runs, i = 0 to 4.
                foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                {
                    if (paramMap.DbColumnNameList.Count > maxLength)
                    {
                        maxLength = paramMap.DbColumnNameList.Count;
                    }
                }

                for (int i = 0; i < maxLength; i++)
                {
                    // Cleared at each position so a run gets only the arguments for column i, one
                    // per map handled here.
                    CsParams.Clear();
                    foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                    {
                        // Maps that AddRuleParserParams handles add their own arguments; every
                        // other map supplies its i-th column, read from row 0 of its table.
                        if (AddRuleParserParams(paramMap) == false)
                        {
                            string codedetail = paramMap.DbColumnNameList[i].DbColumnName;
                            double values = 0.00;
                            // A blank column name at position i contributes 0.0 without reading
                            // the table, so the argument order stays aligned with the maps.
                            if (!string.IsNullOrEmpty(codedetail))
                            {
                                values = this.GetTableColumnDate(_DataSet.Tables[paramMap.DbTableName], paramMap.DbTableName, 0, codedetail);
                            }
                            CsParams.Add(values);
                        }
                    }

                    {
                        object result = "False";
                        try
                        {
                            // Errors are rethrown to the outer catch, which logs the FormulaID and
                            // marks the check failed.
                            result = Beldevo.Year_2020_Rep.Formula.Service.FormulaCSRunManager.Instance.RunFormula(FormulaCSTemplate.GetMethodName(_ModelFormulaItem.FormulaID.ToString(), null), CsParams.ToArray());
                        }
                        catch (Exception)
                        {
                            throw;
                        }
                        // A boolean false or the string "False" both count as a failed check at
                        // this position.
                        if (result.ToString() == "False")
                        {
                            // Only Validate-type maps are listed, and each entry uses the
                            // DbTableName stored on its i-th column, not the map's DbTableName.
                            foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                            {
                                if (paramMap.ParamType == (int)FormulaParamType.Validate)
                                {
                                    CELLFields.AppendFormat("{2}.{0}{1}", paramMap.DbColumnNameList[i].DbColumnName, FormulaCommentString.CELLFieldJionStr, paramMap.DbColumnNameList[i].DbTableName);
                                }
                            }
                            _ModelValidtip.Check = false;
                            _ModelValidtip.CELLField = CELLFields.ToString();
                            _ModelValidtip.CELLField = _ModelValidtip.CELLField.Trim(FormulaCommentString.CELLFieldJionStr);
                            // Stops at the first failing position, so only its cells are reported
                            // and later positions are not evaluated; Check is never set to true
                            // here.
                            break;
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                // Any error, including a rethrown formula error, is logged with the formula number
                // and marks the check failed without a cell list.
                Loger.DebugFormat("编号{0}失败", _ModelFormulaItem.FormulaID);
                Loger.Debug(ex);
                _ModelValidtip.Check = false;
            }
        }
        #region 基于字典对象的公式计算【为实时校验】

        /// <summary>
        ///  普通公式计算 （整个算）
        /// </summary>
        protected override void ModelFormulaItemExecuteByDictionary()
        {
            // Same per-position flow as ModelFormulaItemExecute, but values come from the _Data
            // dictionary.
            try
            {
                StringBuilder CELLFields = new StringBuilder();
                //获取字符最多的长度
                int maxLength = 0;
                foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                {
                    if (paramMap.DbColumnNameList.Count > maxLength)
                    {
                        maxLength = paramMap.DbColumnNameList.Count;
                    }
                }

                for (int i = 0; i < maxLength; i++)
                {
                    CsParams.Clear();
                    foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                    {
                        if (AddRuleParserParams(paramMap) == false)
                        {
                            string codedetail = paramMap.DbColumnNameList[i].DbColumnName;
                            double values = 0.00;
                            if (!string.IsNullOrEmpty(codedetail))
                            {
                                // Reads the i-th column from the first entry stored under the
                                // map's table name in _Data.
                                values = this.GetTableColumnDate(_Data[paramMap.DbTableName][0], paramMap.DbTableName, codedetail);
                            }
                            CsParams.Add(values);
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
                            foreach (ModelParamMapColumn paramMap in _ModelFormulaItem.ModelParamMapColumnList)
                            {
                                if (paramMap.ParamType == (int)FormulaParamType.Validate)
                                {
                                    // As in the DataSet version, each cell uses the table stored
                                    // on column i.
                                    CELLFields.AppendFormat("{2}.{0}{1}", paramMap.DbColumnNameList[i].DbColumnName, FormulaCommentString.CELLFieldJionStr, paramMap.DbColumnNameList[i].DbTableName);
                                }
                            }
                            _ModelValidtip.Check = false;
                            _ModelValidtip.CELLField = CELLFields.ToString();
                            _ModelValidtip.CELLField = _ModelValidtip.CELLField.Trim(FormulaCommentString.CELLFieldJionStr);
                            // Only the first failing position is reported.
                            break;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Loger.DebugFormat("编号{0}失败", _ModelFormulaItem.FormulaID);
                Loger.Debug(ex);
                _ModelValidtip.Check = false;
            }
        }
        #endregion
    }
}
