/*
 * Reads and writes the validation failure tips in the validtip table through DataBaseHelper. Every
 * save path first calls ApplyTipContent, which copies an already stored TipContent onto each
 * failing tip with the same school, formula and cell keys. ApplyTipContent also reports whether
 * every failing tip has a note of at least four characters. Only tips whose Check is false are
 * written or collected. Save deletes each affected school's old tips and inserts the new ones in
 * one transaction. validtiptemp is a staging copy of validtip: it is created and emptied first,
 * filled elsewhere, then moved across by CopyDataFromTemp.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Linq;
using System.Text;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.Model.Enums;

namespace Beldevo.Year_2020_Rep.DataAccess.ValidTip
{
    public class DALValidTip : IDALValidTip
    {
        /// <summary>
        /// Each name serves as a SQL column name and, in GetInsertValidtipsSql, as a ModelValidtip
        /// property name read by reflection, so every entry must match both.
        /// </summary>
        private static readonly string[] Columns = { "DWDM", "ZXXCFXXLB", "GJCF", "Reserved", "FormulaID", "DWOption", "DQDM", "Formula", "FType", "JBDM", "TipContent", "Fresult", "DYOption", "ERRORINFO", "CELLField" };

        public bool UpdateModelValidtipList(List<ModelValidtip> tips, List<string> formulaIds)
        {
            // Union merges the requested ids with the tips' own FormulaIDs without duplicates.
            // QuoteList then turns them into the comma-joined literal list that Filters places
            // inside FormulaID IN (...).
            return Save(tips, QuoteList(formulaIds.Union(tips.Select(t => t.FormulaID))));
        }

        public bool InsertModelValidtipListFromDbTipContent(List<ModelValidtip> tips)
        {
            // A null formulaIds adds no FormulaID filter, so all earlier tips of each school in
            // tips are replaced.
            return Save(tips, null);
        }

        public bool InsertModelValidtipListFromDbTipContentTempCheck(List<ModelValidtip> tips, List<ModelValidtip> target, object lockObject)
        {
            bool result = ApplyTipContent(tips);
            // Only adding to the shared target list is locked; ApplyTipContent has already run
            // outside the lock.
            lock (lockObject)
            {
                target.AddRange(tips.Where(t => !t.Check));
            }
            return result;
        }

        public bool GetInsertValidtipsSql(string tableName, List<ModelValidtip> tips, List<string> formulaIds, ref string sql)
        {
            bool result = ApplyTipContent(tips);
            StringBuilder sb = new StringBuilder(sql);
            foreach (ModelValidtip tip in tips.Where(t => !t.Check))
            {
                // One INSERT statement is added per failing tip, with each value embedded as a
                // literal by QuoteLiteral rather than passed as a parameter.
                sb.AppendFormat("INSERT INTO {0} ({1}) VALUES ({2});\r\n", tableName, string.Join(",", Columns),
                    string.Join(",", Columns.Select(c => DataBaseHelper.QuoteLiteral(typeof(ModelValidtip).GetProperty(c).GetValue(tip, null)))));
            }
            sql = sb.ToString();
            return result;
        }

        public void DeleteByDWDM(string dwdm, string formulaIds)
        {
            Delete(null, dwdm, formulaIds, null, null);
        }

        public void Delete(DbTransaction trans, string dwdm, string formulaIds, List<string> vaildateRange, string jbdm)
        {
            List<object> values = new List<object> { dwdm };
            // Parameters are positional: dwdm is @p0, and Filters appends any further values, so
            // each name matches its index in values.
            string sql = "DELETE FROM validtip WHERE DWDM=@p0" + Filters(values, formulaIds, vaildateRange, jbdm);
            DataBaseHelper.ExecuteNonQuery(trans, sql, values.ToArray());
        }

        public void DeleteByDQDM(DbTransaction trans, string dqdm, List<string> vaildateRange, string formulaIds)
        {
            // The trailing % makes a prefix match; for example, "1101" matches the region code
            // "110102".
            List<object> values = new List<object> { dqdm + "%" };
            string sql = "DELETE FROM validtip WHERE DQDM LIKE @p0" + Filters(values, formulaIds, vaildateRange, null);
            DataBaseHelper.ExecuteNonQuery(trans, sql, values.ToArray());
        }

        public DataTable GetDateHaseTipContentByDWDM(string dwdm)
        {
            return DataBaseHelper.ExecuteDataTable("SELECT * FROM validtip WHERE DWDM=@p0 AND TipContent IS NOT NULL AND TipContent<>''", dwdm);
        }

        public void CreateVaildTipTemp()
        {
            string create;
            switch (DataBaseHelper.Manager.DataBaseOption)
            {
                case DataBaseOptions.mysql:
                    create = "CREATE TABLE IF NOT EXISTS validtiptemp LIKE validtip;";
                    break;
                case DataBaseOptions.sqlserver:
                    // SQL Server has no CREATE TABLE IF NOT EXISTS. SELECT INTO with WHERE 1=0
                    // copies the columns of validtip without any rows.
                    create = "IF OBJECT_ID('validtiptemp') IS NULL SELECT * INTO validtiptemp FROM validtip WHERE 1=0;";
                    break;
                default:
                    create = "CREATE TABLE IF NOT EXISTS validtiptemp AS SELECT * FROM validtip WHERE 0;";
                    break;
            }
            // The create and the DELETE are sent as one command, so the table is empty after every
            // call, whether it was just created or already existed.
            DataBaseHelper.ExecuteNonQuery(null, create + " DELETE FROM validtiptemp;");
        }

        public DataTable GetDatTable()
        {
            // WHERE 1=0 returns no rows but all of validtiptemp's columns.
            return DataBaseHelper.ExecuteDataTable("SELECT * FROM validtiptemp WHERE 1=0");
        }

        public void CopyDataFromTemp()
        {
            string columns = string.Join(",", Columns);
            // The copy and the clearing of validtiptemp run on the same transaction.
            DataBaseHelper.RunInTransaction(trans =>
            {
                DataBaseHelper.ExecuteNonQuery(trans, string.Format("INSERT INTO validtip ({0}) SELECT {0} FROM validtiptemp", columns));
                DataBaseHelper.ExecuteNonQuery(trans, "DELETE FROM validtiptemp");
            });
        }

        public void RemoveFTableData(string dwdm)
        {
            // The GJCF<>0 condition also removes tips with a nonzero GJCF from any table.
            DataBaseHelper.ExecuteNonQuery(null, "DELETE FROM validtip WHERE DWDM=@p0 AND (JBDM IN ('j1_2f','j1_3f','j2_2f','j2_3f') OR GJCF<>0)", dwdm);
        }

        /// <summary>
        /// 删除学校这些公式（formulaIds为空时所有公式）的提示，再插入不通过的提示
        /// </summary>
        private bool Save(List<ModelValidtip> tips, string formulaIds)
        {
            // Stored notes must be read before the transaction, because the delete below removes
            // the rows they come from.
            bool result = ApplyTipContent(tips);
            DataBaseHelper.RunInTransaction(trans =>
            {
                // Distinct deletes each school's old tips only once.
                foreach (string dwdm in tips.Select(t => t.DWDM).Distinct())
                {
                    Delete(trans, dwdm, formulaIds, null, null);
                }
                foreach (ModelValidtip tip in tips.Where(t => !t.Check))
                {
                    DataBaseHelper.Insert(trans, "validtip", Columns, tip);
                }
            });
            return result;
        }

        /// <summary>
        /// 不通过的提示取得已保存的说明；每条都有4个字以上的说明时返回true
        /// </summary>
        private bool ApplyTipContent(List<ModelValidtip> tips)
        {
            Dictionary<string, string> stored = new Dictionary<string, string>();
            foreach (string dwdm in tips.Select(t => t.DWDM).Distinct())
            {
                foreach (DataRow row in GetDateHaseTipContentByDWDM(dwdm).Rows)
                {
                    // A later row with the same key overwrites an earlier one.
                    stored[Key(row["DWDM"], row["FormulaID"], row["ZXXCFXXLB"], row["Reserved"], row["GJCF"])] = row["TipContent"].ToString();
                }
            }
            bool result = true;
            foreach (ModelValidtip tip in tips.Where(t => !t.Check))
            {
                string content;
                // The key's fields must be in the same order as the stored key built above.
                if (stored.TryGetValue(Key(tip.DWDM, tip.FormulaID, tip.ZXXCFXXLB, tip.Reserved, tip.GJCF), out content))
                {
                    tip.TipContent = content;
                }
                // When no note is stored, content stays null and the result becomes false. A
                // stored note of three characters, such as "abc", also makes the result false.
                // With no failing tips, the result stays true.
                result = result && content != null && content.Length >= 4;
            }
            return result;
        }

        private static string Key(params object[] values)
        {
            return string.Join("\u0001", values);
        }

        private static string QuoteList(IEnumerable<string> values)
        {
            return string.Join(",", values.Select(DataBaseHelper.QuoteLiteral));
        }

        private static string Filters(List<object> values, string formulaIds, List<string> vaildateRange, string jbdm)
        {
            StringBuilder sql = new StringBuilder();
            // formulaIds is inserted as raw SQL text, so it must already be a quoted list.
            if (!string.IsNullOrEmpty(formulaIds))
            {
                sql.AppendFormat(" AND FormulaID IN ({0})", formulaIds);
            }
            if (vaildateRange != null && vaildateRange.Count > 0)
            {
                // int.Parse throws on any FType that is not a whole number, before the DELETE
                // runs.
                sql.AppendFormat(" AND FType IN ({0})", string.Join(",", vaildateRange.Select(f => Parameter(values, int.Parse(f)))));
            }
            if (!string.IsNullOrEmpty(jbdm))
            {
                sql.AppendFormat(" AND JBDM={0}", Parameter(values, jbdm));
            }
            return sql.ToString();
        }

        private static string Parameter(List<object> values, object value)
        {
            values.Add(value);
            // The index equals the value's position in the list; for example, after dwdm at @p0,
            // the first FType becomes @p1.
            return "@p" + (values.Count - 1);
        }
    }
}
