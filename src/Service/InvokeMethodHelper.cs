/*
 * Calls a method by name on an object through a delegate compiled from an expression tree rather
 * than through MethodInfo.Invoke. InvokeMethodHelper finds the method on the instance's runtime
 * type, whether static or instance, public or not, wraps it in a DynamicMethodExecutor and runs it
 * with the given arguments. The executor compiles a Func<object, object[], object> once, when it
 * is constructed. That delegate unpacks the argument array, casts the instance and boxes the
 * result. InvokeMethod builds a new executor on every call, so the compile cost is paid each time.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using System.Linq.Expressions;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    public class InvokeMethodHelper
    {
        public object InvokeMethod(object instance,string name,params object[] parameters)
        {
            Type type = instance.GetType();
            // Because the lookup uses the name alone, an overloaded name makes GetMethod throw
            // AmbiguousMatchException. A missing name yields null, which then fails inside the
            // executor constructor when it reads the parameters.
            MethodInfo method = type.GetMethod(name, BindingFlags.Static |
                                                     BindingFlags.Public |
                                                     BindingFlags.NonPublic|
                                                     BindingFlags.Instance);

            DynamicMethodExecutor executor = new DynamicMethodExecutor(method);
            return executor.Execute(instance, parameters);
        }
    }
    public class DynamicMethodExecutor
    {
        private Func<object, object[], object> m_execute;
        public DynamicMethodExecutor(MethodInfo methodInfo)
        {
            m_execute = GetExecuteDelegate(methodInfo);
        }

        public object Execute(object instance, params object[] parameters)
        {
            return m_execute(instance, parameters);
        }

        private Func<object, object[], object> GetExecuteDelegate(MethodInfo methodInfo)
        {
            // parameters to execute
            ParameterExpression instanceParameter = Expression.Parameter(typeof(object), "instance");
            ParameterExpression parametersParameter = Expression.Parameter(typeof(object[]), "parameters");
            
            // build parameter list
            List<Expression> parameterExpressions = new List<Expression>();
            ParameterInfo[] paramInfos = methodInfo.GetParameters();
            for (int i = 0; i < paramInfos.Length; i++)
            {
                // (Ti)parameters[i]
                BinaryExpression valueObj = Expression.ArrayIndex(parametersParameter, Expression.Constant(i));
                // Each argument is cast to its declared type, which unboxes value types. For
                // Foo(string s, int n) with parameters { "a", 5 } the call becomes
                // Foo((string)parameters[0], (int)parameters[1]). A shorter array or an element of
                // the wrong type fails when the delegate runs.
                UnaryExpression valueCast = Expression.Convert(valueObj, paramInfos[i].ParameterType);
                parameterExpressions.Add(valueCast);
            }

            // non-instance for static method, or ((TInstance)instance)
            Expression instanceCast = methodInfo.IsStatic ? null :
                Expression.Convert(instanceParameter, methodInfo.ReflectedType);

            // static invoke or ((TInstance)instance).Method
            MethodCallExpression methodCall = Expression.Call(instanceCast, methodInfo, parameterExpressions);

            // void
            if (methodCall.Type == typeof(void))
            {
                Expression<Action<object, object[]>> lambda = Expression.Lambda<Action<object, object[]>>(methodCall, instanceParameter, parametersParameter);

                Action<object, object[]> execute = lambda.Compile();

                // Void methods are wrapped so that callers get the same delegate shape for every
                // method, with null as the result.
                return (instance, parameters) =>
                {
                    execute(instance, parameters);
                    return null;
                };
            }
            else
            {
                UnaryExpression castMethodCall = Expression.Convert(methodCall, typeof(object));
                Expression<Func<object, object[], object>> lambda =
                   Expression.Lambda<Func<object, object[], object>>(castMethodCall, instanceParameter, parametersParameter);

                return lambda.Compile();
            }
        }
    }
}
