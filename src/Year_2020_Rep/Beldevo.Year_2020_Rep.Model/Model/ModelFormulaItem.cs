/*
 * Represents one formula with change notification and an outside veto: the stored-value setters
 * ask the PropertyValidate event whether to accept a new value and then raise PropertyChanged
 * either way, while the UI flags skip validation. Besides twelve scalar fields, an item holds
 * nested intermediate-result items, parameter mappings and the table names the formula needs.
 * Items can be filled from a DbDataReader, a DataRow or the string indexer, and compared with
 * IsSameValue. They can be copied with scalar fields only (DeepClone) or together with their
 * collections (DeepCloneWithCollection, CopyDataFromObject). InitialData derives the HasJTableGjcf
 * flag from the table names and drops parameters of type ParamType3.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Xml.Serialization;

namespace Beldevo.Model
{
    /// <summary>
    /// 公式属性
    /// </summary>
    [Serializable]
    public class ModelFormulaItem : ICloneable, INotifyPropertyChanged
    {
        /// <summary>
        /// 删除，用于在UI界面点击删除按钮时记录一个删除人为的标记。
        /// </summary>
        [XmlIgnore]
        public bool Check
        {
            // Check and NotPassCount are marked XmlIgnore, so XML serialization leaves them out.
            // Their setters, like CanRun's, skip Validate and always raise PropertyChanged.
            get { return _Check; }
            set
            {
                _Check = value;
                Notify("Check");
            }
        }
        [XmlIgnore]
        public int NotPassCount
        {
            get { return _NotPassCount; }
            set
            {
                _NotPassCount = value;
                Notify("NotPassCount");
            }
        }
        public bool CanRun
        {
            get
            {
                return _CanRun;
            }

            set
            {
                _CanRun = value;
                Notify("CanRun");
            }
        }

        /// <summary>
        /// HasJTableGjcf neither validates nor raises PropertyChanged. InitialData sets it together
        /// with JTableGjcfName.
        /// </summary>
        public bool HasJTableGjcf
        {
            get { return _HasJTableGjcf; }
            set { _HasJTableGjcf = value; }
        }

        public string JTableGjcfName
        {
            get;
            set;
        }


        /// <summary>
        /// In a newly constructed item, ModelFormulaItemStrID and FormulaID start as null, while
        /// the other string fields start as empty strings and each collection starts empty.
        /// </summary>
        private string _ModelFormulaItemStrID;
        private bool _HasJTableGjcf;
        private bool _Check;
        private int _NotPassCount;
        private bool _CanRun;
        private string _FormulaID;
        private int _FType;
        private int _SFZDY;
        private int _SplitState;
        private DateTime _CreatTime;
        private int _RunType;
        private ObservableCollection<ModelParamMapColumn> _ModelParamMapColumnList = new ObservableCollection<ModelParamMapColumn>();
        private ObservableCollection<ModelFormulaItem> _IntermediateResultsList = new ObservableCollection<ModelFormulaItem>();
        private ObservableCollection<string> _DbTableNames = new ObservableCollection<string>();
        private string _JBDM = string.Empty;
        private string _Formula = string.Empty;
        private string _FormulaRun = string.Empty;
        private string _ErrorInfo = string.Empty;
        private string _Extend = string.Empty;
        private string _DbTableName = string.Empty;

        /// <summary>
        /// Sets FType, SFZDY and SplitState and stamps CreatTime with the local time. The
        /// parameterless constructor leaves CreatTime at DateTime.MinValue instead.
        /// </summary>
        public ModelFormulaItem(int __FType, int __SFZDY, int __SplitState)
        {
            FType = __FType;
            SFZDY = __SFZDY;
            SplitState = __SplitState;
            CreatTime = DateTime.Now;
        }

        public string ModelFormulaItemStrID
        {
            get { return _ModelFormulaItemStrID; }
            // The PropertyValidate handler receives the item, the property name, the old value and
            // the new value, and may reject the change. PropertyChanged is raised even on
            // rejection, so listeners are told and read back the unchanged value. The other
            // validated setters below follow the same pattern.
            set
            {
                if (Validate("ModelFormulaItemStrID", _ModelFormulaItemStrID, value))
                {
                    _ModelFormulaItemStrID = value;
                }
                Notify("ModelFormulaItemStrID");
            }
        }

        public ObservableCollection<string> DbTableNames
        {
            get { return _DbTableNames; }
            // The setter replaces the collection object itself, whereas CopyDataFromObject clears
            // and refills the existing one.
            set
            {
                if (Validate("DbTableNames", _DbTableNames, value))
                {
                    _DbTableNames = value;
                }
                Notify("DbTableNames");
            }
        }

        public ObservableCollection<ModelParamMapColumn> ModelParamMapColumnList
        {
            get { return _ModelParamMapColumnList; }
            set
            {
                if (Validate("ModelParamMapColumnList", _ModelParamMapColumnList, value))
                {
                    _ModelParamMapColumnList = value;
                }
                Notify("ModelParamMapColumnList");
            }
        }

        /// <summary>
        /// Holds child items inside this one. IsSameValue compares them in order, the deep copies
        /// clone them recursively, InitialData strips their ParamType3 parameters, and SaveCs
        /// writes their FormulaRun before this item's.
        /// </summary>
        public ObservableCollection<ModelFormulaItem> IntermediateResultsList
        {
            get { return _IntermediateResultsList; }
            set
            {
                if (Validate("IntermediateResultsList", _IntermediateResultsList, value))
                {
                    _IntermediateResultsList = value;
                }
                Notify("IntermediateResultsList");
            }
        }

        #region
        /// <summary>
        /// 深拷贝（复杂类，包含关系）
        /// </summary>
        /// <returns></returns>
        public ModelFormulaItem DeepCloneWithCollection()
        {
            // DeepClone returns a new item carrying only the twelve scalar fields. Its collections
            // are then filled with copies, recursing into intermediate results, and the three
            // members DeepClone skips are copied by hand. Check, NotPassCount, CanRun and any
            // event handlers are not carried over.
            ModelFormulaItem me = this.DeepClone();
            
            me.ModelParamMapColumnList = new ObservableCollection<ModelParamMapColumn>();
            me.IntermediateResultsList = new ObservableCollection<ModelFormulaItem>();
            me.ModelFormulaItemStrID = ModelFormulaItemStrID;
            me.HasJTableGjcf = HasJTableGjcf;
            me.JTableGjcfName = JTableGjcfName;
            foreach (var item in this.ModelParamMapColumnList)
            {
                me.ModelParamMapColumnList.Add(item.DeepCloneWithCollection());
            }
            foreach (var item in this.IntermediateResultsList)
            {
                me.IntermediateResultsList.Add(item.DeepCloneWithCollection());
            }
            foreach (var item in this.DbTableNames)
            {
                me.DbTableNames.Add(item);
            }

            return me;
        }

        /// <summary>
        /// Overwrites this item from param through its own setters, so each value passes Validate
        /// and raises PropertyChanged. The three collections are cleared and refilled rather than
        /// replaced, which keeps this item's collection objects. Intermediate results and
        /// parameters are deep-copied. Check, NotPassCount and CanRun keep their current values.
        /// Passing the item itself empties its collections, because each one is cleared before it
        /// is read.
        /// </summary>
        public void CopyDataFromObject(ModelFormulaItem param)
        {
            FormulaID = param._FormulaID;
            JBDM = param._JBDM;
            Formula = param._Formula;
            FormulaRun = param._FormulaRun;
            ErrorInfo = param._ErrorInfo;
            FType = param._FType;
            SFZDY = param._SFZDY;
            Extend = param._Extend;
            DbTableName = param._DbTableName;
            CreatTime = param._CreatTime;
            RunType = param._RunType;
            SplitState = param.SplitState;
            ModelFormulaItemStrID = param.ModelFormulaItemStrID;
            HasJTableGjcf = param.HasJTableGjcf;
            JTableGjcfName = param.JTableGjcfName;
            IntermediateResultsList.Clear();
            foreach (var item in param.IntermediateResultsList)
            {
                IntermediateResultsList.Add(item.DeepCloneWithCollection());
            }
            ModelParamMapColumnList.Clear();
            foreach (var item in param.ModelParamMapColumnList)
            {
                ModelParamMapColumnList.Add(item.DeepCloneWithCollection());
            }
            DbTableNames.Clear();
            foreach (var item in param.DbTableNames)
            {
                DbTableNames.Add(item);
            }
        }

        /// <summary>
        /// Returns true only if two conditions hold. First, the intermediate lists must have the
        /// same length and match pair by pair in order, checked recursively and stopping at the
        /// first mismatch. Second, every scalar field except CreatTime must be equal. CreatTime,
        /// ModelFormulaItemStrID, the table-name and parameter lists and the flags are not
        /// compared. Example: items with equal fields but one and two intermediate results give
        /// false.
        /// </summary>
        public bool IsSameValue(ModelFormulaItem param)
        {
            bool result = false;
            if (param.IntermediateResultsList.Count == IntermediateResultsList.Count)
            {
                result = true;
                for (int i = 0; i < IntermediateResultsList.Count && result != false; i++)
                {
                    result = IntermediateResultsList[i].IsSameValue(param.IntermediateResultsList[i]);
                }
            }
            bool flag = result
            && param.FormulaID == this._FormulaID
            && param.JBDM == this._JBDM
            && param.Formula == this._Formula
            && param.FormulaRun == this._FormulaRun
            && param.ErrorInfo == this._ErrorInfo
            && param.FType == this._FType
            && param.SFZDY == this._SFZDY
            && param.Extend == this._Extend
            && param.DbTableName == this._DbTableName
            && param.SplitState == this._SplitState
            && param.RunType == this._RunType
            && param.FormulaID == this._FormulaID;

            return flag;
        }

        /// <summary>
        /// 判断公式需要的表名是否都在数据库存在
        /// </summary>
        /// <param name="tableNames"></param>
        /// <returns></returns>
        internal bool InTableNames(List<string> tableNames)
        {
            // Returns false whenever DbTableName is null or empty, whatever DbTableNames holds.
            // Otherwise it returns true only if every name in DbTableNames is in tableNames,
            // matched exactly by List.Contains. With DbTableName "t", DbTableNames { "a", "b" }
            // and tableNames { "a" }, the result is false. With DbTableNames empty, the result is
            // true.
            bool b = false;
            if (string.IsNullOrEmpty(DbTableName))
            {
                return b;
            }
            b = true;
            foreach (var item in DbTableNames)
            {
                if (!tableNames.Contains(item))
                {
                    b = false;
                }
            }
            return b;
        }

        /// <summary>
        /// Table names that InitialData looks for, in this order. The first one present in
        /// DbTableNames wins.
        /// </summary>
        static string[] jf = new string[] { "j1_2f", "j1_3f", "j2_2f", "j2_3f" };

        /// <summary>
        /// 初始化数据
        /// </summary>
        public void InitialData()
        {
            // Both values are reset first, so an item without any listed name ends with false and
            // null. The search follows the order of jf, not the order of DbTableNames. For
            // example, DbTableNames { "x", "j2_2f", "j1_3f" } gives "j1_3f".
            HasJTableGjcf = false;
            JTableGjcfName = null;
            foreach (var item in jf)
            {
                if (DbTableNames.Contains(item))
                {
                    HasJTableGjcf = true;
                    JTableGjcfName = item;
                    break;
                }
            }
            // Only this item's parameters and those of its direct intermediate results are
            // cleaned. Parameter lists nested deeper are left unchanged.
            RemoveNumStrParam(this.ModelParamMapColumnList);
            foreach (var item in this.IntermediateResultsList)
            {
                RemoveNumStrParam(item.ModelParamMapColumnList);
            }
        }

        /// <summary>
        /// 清除临时参数
        /// </summary>
        /// <param name="temp"></param>
        private static void RemoveNumStrParam(ObservableCollection<ModelParamMapColumn> temp)
        {
            // Matches are gathered first and removed afterwards, because removing from an
            // ObservableCollection while enumerating it throws InvalidOperationException.
            List<ModelParamMapColumn> remove = new List<ModelParamMapColumn>();
            foreach (var item in temp)
            {
                if (item.ParamType == FormulaCommenInt.ParamType3)
                {
                    remove.Add(item);
                }
            }
            foreach (var item in remove)
            {
                temp.Remove(item);
            }
        }
        #endregion
        #region  INotifyPropertyChanged

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// Veto hook for the validated setters, called as (item, property name, old value, new
        /// value) and returning whether to accept. With no handler every value is accepted. With
        /// several handlers on this multicast delegate, only the return value of the last one
        /// counts.
        /// </summary>
        public event Func<object, string, object, object, bool> PropertyValidate;

        #endregion INotifyPropertyChanged

        #region Constructors

        /// <summary>
        /// The twelve scalar property names, the same set that the indexer, DeepClone, LoadReader
        /// and LoadDataRow handle. ModelFormulaItemStrID, the collections and the flags are not
        /// among them.
        /// </summary>
        private static string[] _Properties = new string[] { "FormulaID", "JBDM", "Formula", "FormulaRun", "ErrorInfo", "FType", "SFZDY", "SplitState", "Extend", "DbTableName", "CreatTime", "RunType" };

        public static String[] Properties
        {
            get { return _Properties; }
        }

        /// <summary>
        /// Leaves every value at its field default, so CreatTime is DateTime.MinValue. DeepClone
        /// and the DbDataReader and DataRow constructors start from this constructor.
        /// </summary>
        public ModelFormulaItem()
        {
        }

        /// <summary>
        /// Values go through the property setters. No PropertyValidate handler can be attached yet,
        /// so every value is accepted.
        /// </summary>
        public ModelFormulaItem(System.String __FormulaID, System.String __JBDM, System.String __Formula, System.String __FormulaRun, System.String __ErrorInfo, System.Int32 __FType, System.Int32 __SFZDY, System.Int32 __SplitState, System.String __Extend, System.String __DbTableName, System.DateTime __CreatTime, System.Int32 __RunType)
        {
            this.FormulaID = __FormulaID;
            this.JBDM = __JBDM;
            this.Formula = __Formula;
            this.FormulaRun = __FormulaRun;
            this.ErrorInfo = __ErrorInfo;
            this.FType = __FType;
            this.SFZDY = __SFZDY;
            this.SplitState = __SplitState;
            this.Extend = __Extend;
            this.DbTableName = __DbTableName;
            this.CreatTime = __CreatTime;
            this.RunType = __RunType;
        }
        /// <summary>
        /// Same as the full constructor but without FormulaID, which stays null.
        /// </summary>
        public ModelFormulaItem(System.String __JBDM, System.String __Formula, System.String __FormulaRun, System.String __ErrorInfo, System.Int32 __FType, System.Int32 __SFZDY, System.Int32 __SplitState, System.String __Extend, System.String __DbTableName, System.DateTime __CreatTime, System.Int32 __RunType)
        {
            this.JBDM = __JBDM;
            this.Formula = __Formula;
            this.FormulaRun = __FormulaRun;
            this.ErrorInfo = __ErrorInfo;
            this.FType = __FType;
            this.SFZDY = __SFZDY;
            this.SplitState = __SplitState;
            this.Extend = __Extend;
            this.DbTableName = __DbTableName;
            this.CreatTime = __CreatTime;
            this.RunType = __RunType;
        }


        /// <summary>
        /// Reads only the reader's current row, so the caller must already have called Read. A null
        /// or closed reader leaves all fields at their defaults.
        /// </summary>
        public ModelFormulaItem(DbDataReader reader)
            : this()
        {
            LoadReader(reader);
        }
        public ModelFormulaItem(DataRow row)
            : this()
        {
            LoadDataRow(row);
        }

        public Int32 FType
        {
            get { return _FType; }
            set
            {
                if (Validate("FType", _FType, value))
                {
                    _FType = value;
                }
                Notify("FType");
            }
        }

        public Int32 SFZDY
        {
            get { return _SFZDY; }
            set
            {
                if (Validate("SFZDY", _SFZDY, value))
                {
                    _SFZDY = value;
                }
                Notify("SFZDY");
            }
        }

        public Int32 SplitState
        {
            get { return _SplitState; }
            set
            {
                if (Validate("SplitState", _SplitState, value))
                {
                    _SplitState = value;
                }
                Notify("SplitState");
            }
        }

        /// <summary>
        /// Maps the twelve scalar property names, in any letter case, to their backing fields. An
        /// unknown, null or empty name reads as null. Value-type fields come back boxed; for
        /// example, FType is returned as a boxed Int32.
        /// </summary>
        public object this[string PropertyName]
        {
            get
            {
                object valResult = null;
                if (!string.IsNullOrEmpty(PropertyName))
                {
                    PropertyName = PropertyName.ToLower();
                }
                switch (PropertyName)
                {
                    case "formulaid":
                        valResult = _FormulaID;
                        break;
                    case "jbdm":
                        valResult = _JBDM;
                        break;
                    case "formula":
                        valResult = _Formula;
                        break;
                    case "formularun":
                        valResult = _FormulaRun;
                        break;
                    case "errorinfo":
                        valResult = _ErrorInfo;
                        break;
                    case "ftype":
                        valResult = _FType;
                        break;
                    case "sfzdy":
                        valResult = _SFZDY;
                        break;
                    case "splitstate":
                        valResult = _SplitState;
                        break;
                    case "extend":
                        valResult = _Extend;
                        break;
                    case "dbtablename":
                        valResult = _DbTableName;
                        break;
                    case "creattime":
                        valResult = _CreatTime;
                        break;
                    case "runtype":
                        valResult = _RunType;
                        break;
                }
                return valResult;
            }
            set
            {
                // Null and DBNull are ignored, so a database null keeps the current value rather
                // than clearing it; unknown names are ignored too. Otherwise the value is
                // converted to the property's type. For example, "12" for "ftype" becomes 12 and
                // then passes through the FType setter and its Validate call. A non-numeric string
                // there makes Convert.ToInt32 throw FormatException.
                if (value != null && value != DBNull.Value)
                {
                    if (!string.IsNullOrEmpty(PropertyName))
                    {
                        PropertyName = PropertyName.ToLower();
                    }
                    switch (PropertyName)
                    {
                        case "formulaid":
                            this.FormulaID = Convert.ToString(value);
                            break;
                        case "jbdm":
                            this.JBDM = Convert.ToString(value);
                            break;
                        case "formula":
                            this.Formula = Convert.ToString(value);
                            break;
                        case "formularun":
                            this.FormulaRun = Convert.ToString(value);
                            break;
                        case "errorinfo":
                            this.ErrorInfo = Convert.ToString(value);
                            break;
                        case "ftype":
                            this.FType = Convert.ToInt32(value);
                            break;
                        case "sfzdy":
                            this.SFZDY = Convert.ToInt32(value);
                            break;
                        case "splitstate":
                            this.SplitState = Convert.ToInt32(value);
                            break;
                        case "extend":
                            this.Extend = Convert.ToString(value);
                            break;
                        case "dbtablename":
                            this.DbTableName = Convert.ToString(value);
                            break;
                        case "creattime":
                            this.CreatTime = Convert.ToDateTime(value);
                            break;
                        case "runtype":
                            this.RunType = Convert.ToInt32(value);
                            break;
                    }
                }
            }
        }

        #endregion Constructors

        #region modelFormulaItem

        #region Public Properties
        public string FormulaID
        {
            get { return _FormulaID; }
            set
            {
                if (Validate("FormulaID", _FormulaID, value))
                {
                    _FormulaID = value;
                }
                Notify("FormulaID");
            }
        }

        public string JBDM
        {
            get { return _JBDM; }
            set
            {
                if (Validate("JBDM", _JBDM, value))
                {
                    _JBDM = value;
                }
                Notify("JBDM");
            }
        }

        public string Formula
        {
            get { return _Formula; }
            set
            {
                if (Validate("Formula", _Formula, value))
                {
                    _Formula = value;
                }
                Notify("Formula");
            }
        }

        public string FormulaRun
        {
            get { return _FormulaRun; }
            set
            {
                if (Validate("FormulaRun", _FormulaRun, value))
                {
                    _FormulaRun = value;
                }
                Notify("FormulaRun");
            }
        }

        public string ErrorInfo
        {
            get { return _ErrorInfo; }
            set
            {
                if (Validate("ErrorInfo", _ErrorInfo, value))
                {
                    _ErrorInfo = value;
                }
                Notify("ErrorInfo");
            }
        }

        public string Extend
        {
            get { return _Extend; }
            set
            {
                if (Validate("Extend", _Extend, value))
                {
                    _Extend = value;
                }
                Notify("Extend");
            }
        }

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

        public DateTime CreatTime
        {
            get { return _CreatTime; }
            set
            {
                if (Validate("CreatTime", _CreatTime, value))
                {
                    _CreatTime = value;
                }
                Notify("CreatTime");
            }
        }

        public Int32 RunType
        {
            get { return _RunType; }
            set
            {
                if (Validate("RunType", _RunType, value))
                {
                    _RunType = value;
                }
                Notify("RunType");
            }
        }


        #endregion Public Properties

        #region Methods

        /// <summary>
        /// The ICloneable copy comes from DeepClone, so it has empty collections and lacks
        /// ModelFormulaItemStrID and the flags.
        /// </summary>
        public object Clone()
        {
            return DeepClone();
        }

        /// <summary>
        /// 深拷贝（简单类，无依赖关系）
        /// 只拷贝值，及主键
        /// </summary>
        /// <returns></returns>
        public ModelFormulaItem DeepClone()
        {
            // Copies the twelve scalar fields into a new item through its setters. The new item
            // has no handlers yet, so no value is vetoed. Its collections are the fresh empty ones
            // from the field initializers.
            return new ModelFormulaItem
                {
                    FormulaID = this._FormulaID,
                    JBDM = this._JBDM,
                    Formula = this._Formula,
                    FormulaRun = this._FormulaRun,
                    ErrorInfo = this._ErrorInfo,
                    FType = this._FType,
                    SFZDY = this._SFZDY,
                    SplitState = this._SplitState,
                    Extend = this._Extend,
                    DbTableName = this._DbTableName,
                    CreatTime = this._CreatTime,
                    RunType = this._RunType,
                };
        }

        /// <summary>
        /// Each non-null column whose lowercased name matches a scalar property is read with the
        /// typed getter for that property. The column must therefore already have that type:
        /// string, Int32 or DateTime. Other columns are skipped. Unlike LoadDataRow, a missing
        /// column simply leaves its property unset.
        /// </summary>
        private void LoadReader(DbDataReader reader)
        {
            if (reader != null && !reader.IsClosed)
            {
                for (int i = 0; i < reader.FieldCount; i++)
                {
                    if (reader.IsDBNull(i))
                    {
                        continue;
                    }
                    string column = reader.GetName(i).ToLower();
                    switch (column)
                    {
                        case "formulaid":
                            this.FormulaID = reader.GetString(i);
                            break;
                        case "jbdm":
                            this.JBDM = reader.GetString(i);
                            break;
                        case "formula":
                            this.Formula = reader.GetString(i);
                            break;
                        case "formularun":
                            this.FormulaRun = reader.GetString(i);
                            break;
                        case "errorinfo":
                            this.ErrorInfo = reader.GetString(i);
                            break;
                        case "ftype":
                            this.FType = reader.GetInt32(i);
                            break;
                        case "sfzdy":
                            this.SFZDY = reader.GetInt32(i);
                            break;
                        case "splitstate":
                            this.SplitState = reader.GetInt32(i);
                            break;
                        case "extend":
                            this.Extend = reader.GetString(i);
                            break;
                        case "dbtablename":
                            this.DbTableName = reader.GetString(i);
                            break;
                        case "creattime":
                            this.CreatTime = reader.GetDateTime(i);
                            break;
                        case "runtype":
                            this.RunType = reader.GetInt32(i);
                            break;
                    }
                }
            }
        }

        /// <summary>
        /// Creates one item per row through the DataRow constructor. An empty table gives an empty
        /// list.
        /// </summary>
        public static System.Collections.Generic.List<ModelFormulaItem> DataTableToList(System.Data.DataTable table)
        {
            System.Collections.Generic.List<ModelFormulaItem> lstItems = new System.Collections.Generic.List<ModelFormulaItem>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                lstItems.Add(new ModelFormulaItem(table.Rows[i]));
            }
            return lstItems;
        }

        public static System.Collections.ObjectModel.ObservableCollection<ModelFormulaItem> DataTableToObservableCollection(System.Data.DataTable table)
        {
            System.Collections.ObjectModel.ObservableCollection<ModelFormulaItem> lstItems = new System.Collections.ObjectModel.ObservableCollection<ModelFormulaItem>();
            for (int i = 0; i < table.Rows.Count; i++)
            {
                lstItems.Add(new ModelFormulaItem(table.Rows[i]));
            }
            return lstItems;
        }

        /// <summary>
        /// Reads all twelve columns by name, so the table must contain every one of them; otherwise
        /// the DataRow indexer throws ArgumentException. Values go through the string indexer,
        /// which skips DBNull and converts types.
        /// </summary>
        private void LoadDataRow(System.Data.DataRow row)
        {
            if (row != null)
            {
                this["FormulaID"] = row["FormulaID"];
                this["JBDM"] = row["JBDM"];
                this["Formula"] = row["Formula"];
                this["FormulaRun"] = row["FormulaRun"];
                this["ErrorInfo"] = row["ErrorInfo"];
                this["FType"] = row["FType"];
                this["SFZDY"] = row["SFZDY"];
                this["SplitState"] = row["SplitState"];
                this["Extend"] = row["Extend"];
                this["DbTableName"] = row["DbTableName"];
                this["CreatTime"] = row["CreatTime"];
                this["RunType"] = row["RunType"];
            }
        }

        #endregion Methods
        #endregion //modelFormulaItem
        #region INotifyPropertyChanged helpers

        private void Notify(string propertyName)
        {
            if (this.PropertyChanged != null)
            {
                this.PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        private bool Validate(string propertyName, object oldValue, object newValue)
        {
            if (this.PropertyValidate != null)
            {
                return this.PropertyValidate(this, propertyName, oldValue, newValue);
            }
            else
            {
                return true;
            }
        }

        #endregion INotifyPropertyChanged helpers
    }
}
