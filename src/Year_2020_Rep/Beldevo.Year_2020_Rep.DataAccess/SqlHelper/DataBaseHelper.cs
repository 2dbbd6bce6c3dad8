/*
 * Handles all database access for the shared, host-set Manager. Each call opens a connection for
 * the chosen provider and closes it again, unless the caller passes a transaction. Arguments bind
 * by position to @p0, @p1 and so on. ToModel and Insert map between rows and objects by property
 * name. QuoteLiteral writes a value as an SQL literal for the current provider.
 * WriteDataBySqlBulkCopy loads a delimited file into a table with MySqlBulkLoader, SqlBulkCopy, or
 * row-by-row INSERTs in one transaction.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using Beldevo.Year_2020_Rep.DataAccess.DataHelper;
using Beldevo.Year_2020_Rep.Model.Enums;
using Mono.Data.Sqlite;
using MySqlConnector;

namespace Beldevo.Year_2020_Rep.DataAccess.SqlHelper
{
    /// <summary>
    /// 数据库的种类和连接串，由宿主程序设置
    /// </summary>
    public class DataBaseManager
    {
        public DataBaseOptions DataBaseOption { get; set; }

        /// <summary>
        /// mysql 的连接串要有 AllowLoadLocalInfile=true（批量导入）
        /// </summary>
        public string ConnectionString { get; set; }
    }

    /// <summary>
    /// 数据库访问，按 DataBaseOption 连接 mysql、sqlserver 或 sqlite；参数在语句中写作 @p0、@p1…
    /// </summary>
    public static class DataBaseHelper
    {
        /// <summary>
        /// Until the host sets Manager, DataBaseOption holds its default of mysql and
        /// ConnectionString is null.
        /// </summary>
        private static DataBaseManager _manager = new DataBaseManager();

        public static DataBaseManager Manager
        {
            get { return _manager; }
            set { _manager = value; }
        }

        /// <summary>
        /// Returns a connection that is already open, and the caller must dispose it. Any option
        /// other than mysql and sqlserver, sqlite included, selects SQLite.
        /// </summary>
        private static DbConnection CreateConnection()
        {
            DbConnection connection;
            switch (Manager.DataBaseOption)
            {
                case DataBaseOptions.mysql:
                    connection = new MySqlConnection(Manager.ConnectionString);
                    break;
                case DataBaseOptions.sqlserver:
                    connection = new SqlConnection(Manager.ConnectionString);
                    break;
                default:
                    connection = new SqliteConnection(Manager.ConnectionString);
                    break;
            }
            connection.Open();
            return connection;
        }

        public static DataTable ExecuteDataTable(string sql, params object[] values)
        {
            // Tables[0] always exists, because Fill adds a table before it checks for further
            // result sets.
            return GetDataSet(sql, values).Tables[0];
        }

        /// <summary>
        /// 执行多条查询语句，按顺序返回每个结果集
        /// </summary>
        public static DataSet GetDataSet(string sql, params object[] values)
        {
            // The connection closes on return. The DataSet is already fully loaded, so it stays
            // usable afterwards.
            using (DbConnection connection = CreateConnection())
            {
                return Fill(connection, sql, values);
            }
        }

        /// <summary>
        /// 执行语句，有事务时在事务中执行
        /// </summary>
        public static int ExecuteNonQuery(DbTransaction trans, string sql, params object[] values)
        {
            // With a transaction, the command runs on that transaction's connection and leaves it
            // open, because the caller owns it.
            if (trans != null)
            {
                using (DbCommand command = CreateCommand(trans.Connection, trans, sql, values))
                {
                    return command.ExecuteNonQuery();
                }
            }
            using (DbConnection connection = CreateConnection())
            using (DbCommand command = CreateCommand(connection, null, sql, values))
            {
                return command.ExecuteNonQuery();
            }
        }

        /// <summary>
        /// 在一个事务中执行，出错时回滚
        /// </summary>
        public static void RunInTransaction(Action<DbTransaction> action)
        {
            // Commit runs only if action returns normally; if action throws, the exception
            // propagates and the transaction is disposed without being committed. Any statement
            // inside action must be given trans, because a null transaction would open a separate
            // connection outside it.
            using (DbConnection connection = CreateConnection())
            using (DbTransaction trans = connection.BeginTransaction())
            {
                action(trans);
                trans.Commit();
            }
        }

        /// <summary>
        /// 由数据行生成实体，按字段名赋值属性
        /// </summary>
        public static T ToModel<T>(DataRow row) where T : new()
        {
            T model = new T();
            foreach (DataColumn column in row.Table.Columns)
            {
                // Column names match property names without regard to case. Columns with no
                // matching property are skipped, and DBNull leaves the property at its default.
                // Each value is converted to the property type with invariant culture, so a SQLite
                // integer stored in ZXXLB becomes an int.
                PropertyInfo property = typeof(T).GetProperty(column.ColumnName, BindingFlags.Public | BindingFlags.Instance | BindingFlags.IgnoreCase);
                if (property != null && row[column] != DBNull.Value)
                {
                    property.SetValue(model, Convert.ChangeType(row[column], property.PropertyType, CultureInfo.InvariantCulture), null);
                }
            }
            return model;
        }

        /// <summary>
        /// 插入一行，值取自实体中与字段同名的属性
        /// </summary>
        public static void Insert(DbTransaction trans, string tableName, string[] columns, object model)
        {
            // Each column name must be a public property with exactly the same case, because
            // GetProperty is called here without IgnoreCase. The value for column i binds to @pi,
            // so the twelve columns of DALjblrdbvalidtip use @p0 to @p11.
            ExecuteNonQuery(trans, InsertSql(tableName, columns), columns.Select(c => model.GetType().GetProperty(c).GetValue(model, null)).ToArray());
        }

        private static string InsertSql(string tableName, IList<string> columns)
        {
            // For the table t and the columns a and b this produces "INSERT INTO t (a,b) VALUES
            // (@p0,@p1)". Table and column names go into the text as they are.
            return string.Format("INSERT INTO {0} ({1}) VALUES ({2})", tableName, string.Join(",", columns), string.Join(",", columns.Select((c, i) => "@p" + i)));
        }

        /// <summary>
        /// 把值写成SQL常量
        /// </summary>
        public static string QuoteLiteral(object value)
        {
            // Null and DBNull become NULL and bool becomes 1 or 0. Any other non-string is
            // formatted with invariant culture, so 1.5 becomes 1.5 and never 1,5.
            if (value == null || value == DBNull.Value)
            {
                return "NULL";
            }
            if (value is bool)
            {
                return (bool)value ? "1" : "0";
            }
            if (!(value is string))
            {
                return Convert.ToString(value, CultureInfo.InvariantCulture);
            }
            // Single quotes are doubled, so it's becomes 'it''s'. MySQL also needs backslashes
            // doubled, and SQL Server gets the N prefix for a Unicode literal.
            string text = ((string)value).Replace("'", "''");
            if (Manager.DataBaseOption == DataBaseOptions.mysql)
            {
                text = text.Replace("\\", "\\\\");
            }
            return (Manager.DataBaseOption == DataBaseOptions.sqlserver ? "N'" : "'") + text + "'";
        }

        /// <summary>
        /// 把 FileDataWriter 写的文件导入到文件头所写的表中
        /// </summary>
        public static void WriteDataBySqlBulkCopy(string filePath, string separator)
        {
            List<string> header;
            // The reader is closed before loading starts, so each loader below can open the file
            // again.
            using (StreamReader reader = new StreamReader(filePath))
            {
                string line = reader.ReadLine();
                // An empty file has no header, so nothing is loaded.
                if (line == null)
                {
                    return;
                }
                header = FileDataWriter.SplitLine(line, separator);
            }
            // The first header field names the target table, and the remaining fields name its
            // columns in file order.
            string tableName = header[0];
            List<string> columns = header.Skip(1).ToList();
            switch (Manager.DataBaseOption)
            {
                case DataBaseOptions.mysql:
                    using (MySqlConnection connection = (MySqlConnection)CreateConnection())
                    {
                        // Skipping one line drops the header. The field separator, the \n line
                        // ending and backslash escaping are expected to match how the file was
                        // written.
                        MySqlBulkLoader loader = new MySqlBulkLoader(connection)
                        {
                            FileName = filePath,
                            Local = true,
                            TableName = tableName,
                            CharacterSet = "utf8mb4",
                            FieldTerminator = separator,
                            LineTerminator = "\n",
                            EscapeCharacter = '\\',
                            NumberOfLinesToSkip = 1
                        };
                        loader.Columns.AddRange(columns);
                        loader.Load();
                    }
                    break;
                case DataBaseOptions.sqlserver:
                    using (SqlConnection connection = (SqlConnection)CreateConnection())
                    using (SqlBulkCopy bulkCopy = new SqlBulkCopy(connection))
                    {
                        // Every column is added as a string. Null values become DBNull, and
                        // SqlBulkCopy converts the values to the destination column types.
                        DataTable table = new DataTable(tableName);
                        foreach (string column in columns)
                        {
                            table.Columns.Add(column);
                            bulkCopy.ColumnMappings.Add(column, column);
                        }
                        foreach (List<string> row in ReadRows(filePath, separator))
                        {
                            table.Rows.Add(row.Select(v => (object)v ?? DBNull.Value).ToArray());
                        }
                        bulkCopy.DestinationTableName = tableName;
                        bulkCopy.WriteToServer(table);
                    }
                    break;
                default:
                    // SQLite inserts one row at a time with the same column list. All the inserts
                    // share one transaction, so the whole file is committed only if every row
                    // succeeds.
                    string insert = InsertSql(tableName, columns);
                    RunInTransaction(trans =>
                    {
                        foreach (List<string> row in ReadRows(filePath, separator))
                        {
                            ExecuteNonQuery(trans, insert, row.ToArray());
                        }
                    });
                    break;
            }
        }

        private static IEnumerable<List<string>> ReadRows(string filePath, string separator)
        {
            // Reads the whole file, splits it on \n, drops the header and drops empty lines, such
            // as the one left after a trailing newline.
            return File.ReadAllText(filePath).Split('\n').Skip(1).Where(line => line.Length > 0)
                .Select(line => FileDataWriter.SplitLine(line, separator));
        }

        /// <summary>
        /// Copies each result set into a new DataTable, using the reader's column names and types.
        /// The do-while adds a table for every result set, including a first one that has no rows
        /// or columns. It is internal so that SQLiteHelper can reuse it on its own connection.
        /// </summary>
        internal static DataSet Fill(DbConnection connection, string sql, params object[] values)
        {
            DataSet dataSet = new DataSet();
            using (DbCommand command = CreateCommand(connection, null, sql, values))
            using (DbDataReader reader = command.ExecuteReader())
            {
                do
                {
                    DataTable table = new DataTable();
                    for (int i = 0; i < reader.FieldCount; i++)
                    {
                        table.Columns.Add(reader.GetName(i), reader.GetFieldType(i));
                    }
                    while (reader.Read())
                    {
                        object[] row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        table.Rows.Add(row);
                    }
                    dataSet.Tables.Add(table);
                }
                while (reader.NextResult());
            }
            return dataSet;
        }

        private static DbCommand CreateCommand(DbConnection connection, DbTransaction trans, string sql, object[] values)
        {
            DbCommand command = connection.CreateCommand();
            command.CommandText = sql;
            command.Transaction = trans;
            // Value i binds to @pi and null binds as DBNull.Value. Passing a null array adds no
            // parameters.
            for (int i = 0; values != null && i < values.Length; i++)
            {
                DbParameter parameter = command.CreateParameter();
                parameter.ParameterName = "@p" + i;
                parameter.Value = values[i] ?? DBNull.Value;
                command.Parameters.Add(parameter);
            }
            return command;
        }
    }
}
