/*
 * Holds one formula parameter's mapping to a database table and column, filled by constructors,
 * from the current row of a DbDataReader, or from a DataRow. Every property setter except Id first
 * asks the optional PropertyValidate handlers through Validate, and then raises PropertyChanged
 * whether or not the value was accepted. A string indexer that ignores case gives access by name,
 * and LoadDataRow goes through it, while LoadReader assigns the properties directly. DeepClone
 * copies only the six scalar values, and DeepCloneWithCollection also rebuilds DbColumnNameList by
 * recursion.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.ComponentModel;
using System.Data;
using System.Collections.ObjectModel;
using System.Data.Common;
using Beldevo.Year_2020_Rep.Model;

namespace Beldevo.Model
{
    /// <summary>
    /// 公式参数字段映射表(Ruleparser_paramcolumn)实体
    /// </summary>
    [Serializable()]
    public class ModelParamMapColumn : ICloneable, INotifyPropertyChanged
    {
        #region 引用对象
        /// <summary>
        /// Nested mappings of this same type; null until assigned, and not copied by DeepClone or
        /// Clone.
        /// </summary>
        private List<ModelParamMapColumn> _DbColumnNameList;
        /// <summary>
        /// 引用对象：单性
        /// </summary>
        public List<ModelParamMapColumn> DbColumnNameList
        {
            get { return _DbColumnNameList; }
            set { _DbColumnNameList = value; }
        }

        /// <summary>
        /// Copies the scalars through DeepClone, then gives the copy its own new list with a
        /// recursive copy of each child, so changing the copy's list or its children leaves this
        /// object's list untouched.
        /// </summary>
        public ModelParamMapColumn DeepCloneWithCollection()
        {
            ModelParamMapColumn model = this.DeepClone();
            // The list is created even when the source list is null, so the copy ends up with an
            // empty list rather than null.
            model.DbColumnNameList = new List<ModelParamMapColumn>();
            if (this.DbColumnNameList != null)
            {
                foreach (var each in this.DbColumnNameList)
                {
                    var add = each.DeepCloneWithCollection();
                    model.DbColumnNameList.Add(add);
                }
            }

            return model;
        }
        #endregion

        #region 构造函数

        public ModelParamMapColumn()
        {
        }

        /// <summary>
        /// No PropertyValidate handler can be attached during construction, so every argument
        /// passes Validate and is stored.
        /// </summary>
        public ModelParamMapColumn(string __Id, string __FormulaID, string __ParamName, string __DbTableName, string __DbColumnName, int __ParamType)
        {
            this.Id = __Id;
            this.FormulaID = __FormulaID;
            this.ParamName = __ParamName;
            this.DbTableName = __DbTableName;
            this.DbColumnName = __DbColumnName;
            this.ParamType = __ParamType;
        }

        /// <summary>
        /// Id keeps its default empty string here.
        /// </summary>
        public ModelParamMapColumn(string __FormulaID, string __ParamName, string __DbTableName, string __DbColumnName, int __ParamType)
        {
            this.FormulaID = __FormulaID;
            this.ParamName = __ParamName;
            this.DbTableName = __DbTableName;
            this.DbColumnName = __DbColumnName;
            this.ParamType = __ParamType;
        }

        /// <summary>
        /// LoadReader reads whatever row the reader is on now; a null or closed reader leaves every
        /// field at its default.
        /// </summary>
        public ModelParamMapColumn(DbDataReader reader)
            : this()
        {
            LoadReader(reader);
        }

        /// <summary>
        /// 数据行生成规则参数字段映射表(Ruleparser_paramcolumn)对象的构造函数
        /// </summary> 
        public ModelParamMapColumn(DataRow row)
            : this()
        {
            // Missing values do not clear anything here, because LoadDataRow goes through the
            // indexer, which skips DBNull and leaves the defaults in place.
            LoadDataRow(row);
        }

        #endregion

        #region 属性

        private string _Id = string.Empty;
        /// <summary>
        /// 获取或设置ID（Id）属性
        /// </summary>
        public string Id
        {
            get { return _Id; }
            // Unlike the other setters, Id skips both Validate and Notify, so handlers never see
            // changes to it.
            set
            {
                {
                    _Id = value;
                }
            }
        }

        private string _FormulaID = string.Empty;
        /// <summary>
        /// 获取或设置公式ID（FormulaID）属性
        /// </summary>
        public string FormulaID
        {
            get { return _FormulaID; }
            // When a handler rejects the value, the old value stays, but PropertyChanged still
            // fires, so bound listeners read the value again and show the unchanged one.
            set
            {
                if (Validate("FormulaID", _FormulaID, value))
                {
                    _FormulaID = value;
                }
                Notify("FormulaID");
            }
        }

        private string _ParamName = string.Empty;
        /// <summary>
        /// 获取或设置字段名（ParamName）属性
        /// </summary>
        public string ParamName
        {
            get { return _ParamName; }
            set
            {
                if (Validate("ParamName", _ParamName, value))
                {
                    _ParamName = value;
                }
                Notify("ParamName");
            }
        }

        private string _DbTableName = string.Empty;
        /// <summary>
        /// 获取或设置数据库对接表名（DbTableName）属性
        /// </summary>
        public string DbTableName
        {
            get { return _DbTableName; }
            set
            {
                if (Validate("DbTableName", _DbTableName, value))
                {
                    _DbTableName = value;
                }
                Notify("DbTableName");
            }
        }

        private string _DbColumnName = string.Empty;
        /// <summary>
        /// 获取或设置数据库字段名（DbColumnName）属性
        /// </summary>
        public string DbColumnName
        {
            get { return _DbColumnName; }
            set
            {
                if (Validate("DbColumnName", _DbColumnName, value))
                {
                    _DbColumnName = value;
                }
                Notify("DbColumnName");
            }
        }

        private int _ParamType;
        /// <summary>
        /// 参数类型
        /// </summary>
        public int ParamType
        {
            get { return _ParamType; }
            set
            {
                // The ints are boxed here, so a validator receives the old and new values as boxed
                // Int32 objects.
                if (Validate("ParamType", _ParamType, value))
                {
                    _ParamType = value;
                }
                Notify("ParamType");
            }
        }

        #endregion

        #region 索引器

        public object this[string PropertyName]
        {
            get
            {
                object myObject = null;
                // Lowering the case lets "FormulaID", "formulaid" and "FORMULAID" all reach the
                // same case; a null, empty or unknown name matches no case, so the getter returns
                // null.
                if (!string.IsNullOrEmpty(PropertyName))
                    PropertyName = PropertyName.ToLower();

                switch (PropertyName)
                {
                    case "id":
                        myObject = this._Id;
                        break;
                    case "formulaid":
                        myObject = this._FormulaID;
                        break;
                    case "paramname":
                        myObject = this._ParamName;
                        break;
                    case "dbtablename":
                        myObject = this._DbTableName;
                        break;
                    case "dbcolumnname":
                        myObject = this._DbColumnName;
                        break;
                    case "paramtype":
                        // Returned as a boxed int, not a string, unlike the other five keys.
                        myObject = this._ParamType;
                        break;
                }
                return myObject;
            }
            set
            {
                // Null and DBNull are ignored, so a database null never overwrites a field: a
                // string keeps its current value and ParamType keeps its current value (0 by
                // default).
                if ((value != null) && (value != DBNull.Value))
                {
                    if (!string.IsNullOrEmpty(PropertyName))
                        PropertyName = PropertyName.ToLower();

                    switch (PropertyName)
                    {
                        case "id":
                            // Convert.ToString accepts any type of column, for example an integer
                            // 7 becomes "7".
                            this.Id = Convert.ToString(value);
                            break;
                        case "formulaid":
                            this.FormulaID = Convert.ToString(value);
                            break;
                        case "paramname":
                            this.ParamName = Convert.ToString(value);
                            break;
                        case "dbtablename":
                            this.DbTableName = Convert.ToString(value);
                            break;
                        case "dbcolumnname":
                            this.DbColumnName = Convert.ToString(value);
                            break;
                        case "paramtype":
                            // Convert.ToInt32 rounds values that are not whole, for example a
                            // decimal 3.6 gives 4, and it throws FormatException for a string that
                            // is not numeric.
                            this.ParamType = System.Convert.ToInt32(value);
                            break;
                    }
                }
            }
        }
        #endregion

        #region ICloneable Members
        public object Clone()
        {
            // Returns an object typed as object; the copy's DbColumnNameList is null.
            return this.DeepClone();
        }

        public ModelParamMapColumn DeepClone()
        {
            // The initializer goes through the setters of a new instance that has no handlers
            // attached, so every value is accepted; event subscribers are not carried over to the
            // copy.
            return new ModelParamMapColumn()
            {
                Id = this._Id,
                FormulaID = this._FormulaID,
                ParamName = this._ParamName,
                DbTableName = this._DbTableName,
                DbColumnName = this._DbColumnName,
                ParamType = this._ParamType
            };
        }
        #endregion

        /// <summary>
        /// 生成规则参数字段映射表(Ruleparser_paramcolumn)对象加载DbDataReader对象信息
        /// </summary>
        private void LoadReader(DbDataReader reader)
        {
            if ((reader != null) && !reader.IsClosed)
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    // Null columns are skipped, so those fields keep their defaults.
                    if (!reader.IsDBNull(i))
                    {
                        // Column names are compared without regard to case, and columns not listed
                        // here are ignored.
                        switch (reader.GetName(i).ToLower())
                        {
                            case "id":
                                // GetString does not convert values, so a column that holds
                                // something other than a string causes the read to fail instead of
                                // being converted, unlike the DataRow path.
                                this.Id = reader.GetString(i);
                                break;
                            case "formulaid":
                                this.FormulaID = reader.GetString(i);
                                break;
                            case "paramname":
                                this.ParamName = reader.GetString(i);
                                break;
                            case "dbtablename":
                                this.DbTableName = reader.GetString(i);
                                break;
                            case "dbcolumnname":
                                this.DbColumnName = reader.GetString(i);
                                break;
                            case "paramtype":
                                // The column must hold a 32-bit integer for GetInt32 to succeed.
                                this.ParamType = reader.GetInt32(i);
                                break;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// DataTable转换为List列表
        /// </summary>
        public static List<ModelParamMapColumn> DataTableToList(DataTable table)
        {
            // An empty table yields an empty list, and a null table throws when Rows is read.
            List<ModelParamMapColumn> list = new List<ModelParamMapColumn>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                // Each row goes through the DataRow constructor and so through LoadDataRow.
                list.Add(new ModelParamMapColumn(table.Rows[i]));
            }
            return list;
        }
        /// <summary>
        /// DataTable转换为ObservableCollection列表
        /// </summary>
        public static ObservableCollection<ModelParamMapColumn> DataTableToObservableCollection(DataTable table)
        {
            // Built the same way as DataTableToList, but returns a collection that reports its own
            // additions and removals to bindings.
            ObservableCollection<ModelParamMapColumn> list = new ObservableCollection<ModelParamMapColumn>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                list.Add(new ModelParamMapColumn(table.Rows[i]));
            }
            return list;
        }

        /// <summary>
        /// 规则参数字段映射表(Ruleparser_paramcolumn)对象信息加载DataRow对象信息
        /// </summary>
        private void LoadDataRow(DataRow row)
        {
            // Unlike LoadReader, this expects all six columns to exist, because DataRow's indexer
            // throws ArgumentException for a column name that is not in the table.
            if (row != null)
            {
                this["Id"] = row["Id"];
                this["FormulaID"] = row["FormulaID"];
                this["ParamName"] = row["ParamName"];
                this["DbTableName"] = row["DbTableName"];
                this["DbColumnName"] = row["DbColumnName"];
                this["ParamType"] = row["ParamType"];
            }
        }

        #region INotifyPropertyChanged 及验证委托定义
        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Handlers receive (sender, property name, old value, new value) and return false to keep
        /// the old value; with several subscribers, only the last one's return value counts.
        /// </summary>
        public event Func<object, string, object, object, bool> PropertyValidate;

        private void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool Validate(string propertyName, object oldValue, object newValue)
        {
            // When no handler is attached, every value is accepted.
            if (this.PropertyValidate == null)
                return true;
            else
                return this.PropertyValidate(this, propertyName, oldValue, newValue);
        }
        #endregion

        /// <summary>
        /// Lists the six property names, which are also the keys the indexer accepts (in any case);
        /// the same static array instance is returned on every call.
        /// </summary>
        public static string[] Properties
        {
            get { return _Properties; }
        }

        private static string[] _Properties = new string[] { "Id", "FormulaID", "ParamName", "DbTableName", "DbColumnName", "ParamType" };
    }
}
