/*
 * Maps each data-access interface to its concrete class, so callers can ask for an interface and
 * get an implementation. Resolve creates a new instance on every call through the class's
 * parameterless constructor. Asking for a type that is not in the table makes the dictionary
 * indexer throw KeyNotFoundException.
 */
using System;
using System.Collections.Generic;
using Beldevo.Year_2020_Rep.DataAccess.changedqdm;
using Beldevo.Year_2020_Rep.DataAccess.School;
using Beldevo.Year_2020_Rep.DataAccess.ValidTip;
using Beldevo.Year_2020_Rep.IDAL;

namespace Beldevo.Year_2020_Rep.DataAccess
{
    /// <summary>
    /// 取得数据访问接口的实现
    /// </summary>
    public class DALResolver
    {
        private static readonly DALResolver _instance = new DALResolver();

        private readonly Dictionary<Type, Type> _implementations = new Dictionary<Type, Type>
        {
            { typeof(IDALValidTip), typeof(DALValidTip) },
            { typeof(Ijblrdbvalidtip), typeof(DALjblrdbvalidtip) },
            { typeof(IDALSchool), typeof(DALSchool) },
            { typeof(IDALtransregionalschool), typeof(DALtransregionalschool) }
        };

        public static DALResolver Instance
        {
            get { return _instance; }
        }

        public T Resolve<T>()
        {
            return (T)Activator.CreateInstance(_implementations[typeof(T)]);
        }
    }
}
