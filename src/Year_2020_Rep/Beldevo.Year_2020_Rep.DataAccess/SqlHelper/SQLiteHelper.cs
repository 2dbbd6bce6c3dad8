/*
 * Runs queries against a SQLite file given by its own connection string, independent of
 * DataBaseHelper.Manager. It reuses DataBaseHelper.Fill, so each result set comes back as a table
 * in order, and the connection closes on return.
 */
using System.Data;
using Mono.Data.Sqlite;

namespace Beldevo.Year_2020_Rep.DataAccess.SqlHelper
{
    /// <summary>
    /// 访问另一个SQLite数据库文件（如上一年的数据）
    /// </summary>
    public static class SQLiteHelper
    {
        /// <summary>
        /// 执行多条查询语句，按顺序返回每个结果集
        /// </summary>
        public static DataSet ExecuteDataSet(string connectionString, string sql)
        {
            using (SqliteConnection connection = new SqliteConnection(connectionString))
            {
                connection.Open();
                return DataBaseHelper.Fill(connection, sql);
            }
        }
    }
}
