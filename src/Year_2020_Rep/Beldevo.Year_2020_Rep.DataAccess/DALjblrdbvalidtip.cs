/*
 * Reads and writes jblrdbvalidtip rows through DataBaseHelper, keyed by DWDM, DQDM, JBDM and ZBDM.
 * None of the calls uses a transaction.
 */
using System.Data;
using Beldevo.Year_2020_Rep.DataAccess.SqlHelper;
using Beldevo.Year_2020_Rep.IDAL;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Year_2020_Rep.DataAccess
{
    public class DALjblrdbvalidtip : Ijblrdbvalidtip
    {
        /// <summary>
        /// Fixes both the INSERT column order and which properties get stored. LastJBDM, LastZBDM,
        /// Minvalue and Maxvalue are left out, so they are never written.
        /// </summary>
        private static readonly string[] Columns = { "DWDM", "DQDM", "JBDM", "ZBDM", "ZBMC", "CurrentValue", "LastValue", "ZengJian", "ChangeType", "State", "ChangeReason", "ChangeExplain" };

        private const string KeyFilter = " WHERE DWDM=@p0 AND DQDM=@p1 AND JBDM=@p2 AND ZBDM=@p3";

        public jblrdbvalidtip GetModel(string dwdm, string dqdm, string jbdm, string zbdm)
        {
            DataTable table = DataBaseHelper.ExecuteDataTable("SELECT * FROM jblrdbvalidtip" + KeyFilter, dwdm, dqdm, jbdm, zbdm);
            // Returns the first matching row, or null when there is none.
            return table.Rows.Count == 0 ? null : DataBaseHelper.ToModel<jblrdbvalidtip>(table.Rows[0]);
        }

        public void Add(jblrdbvalidtip model)
        {
            DataBaseHelper.Insert(null, "jblrdbvalidtip", Columns, model);
        }

        public void Delete(string dwdm, string dqdm, string jbdm, string zbdm)
        {
            DataBaseHelper.ExecuteNonQuery(null, "DELETE FROM jblrdbvalidtip" + KeyFilter, dwdm, dqdm, jbdm, zbdm);
        }

        public void DeleteByDWDM(string dwdm, string jbdm)
        {
            // When jbdm is null or empty, every row for the school is deleted, whatever its table.
            if (string.IsNullOrEmpty(jbdm))
            {
                DataBaseHelper.ExecuteNonQuery(null, "DELETE FROM jblrdbvalidtip WHERE DWDM=@p0", dwdm);
            }
            else
            {
                DataBaseHelper.ExecuteNonQuery(null, "DELETE FROM jblrdbvalidtip WHERE DWDM=@p0 AND JBDM=@p1", dwdm, jbdm);
            }
        }
    }
}
