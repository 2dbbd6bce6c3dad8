/*
 * Turns formula strings into C# source and compiled code, and keeps the shared formula list held
 * by JTableFormulaQueue. CheckFormula parses a formula with RuleParser into an Expression whose
 * tree holds postfix token lists. GetCSFromExpression renders those lists through
 * GetDoubleCompareExpression and wraps them in a method that returns a string. CompileFormula and
 * RunCSFormula compile one such method in memory and call it by reflection. CompileAllFormulaToDll
 * instead writes every formula's method into the queue's source file and builds a DLL from it.
 * Edits that save or import set NeedCompile, and a full compile that reaches its end clears it.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Configuration;
using GemBox.Spreadsheet;
using log4net;
using Microsoft.CSharp;
using RulesEngine;
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    /// <summary>
    /// 计算公式管理类
    /// </summary>
    public class JTableFormulaManager:JTableFormulaManagerBase
    {
        /// <summary>
        /// Used only in CompileAllFormulaToDll, to record the exception and the formula ID when
        /// code generation for a formula fails.
        /// </summary>
        private ILog log = LogManager.GetLogger("JTableFormulaManager");
        /// <summary>
        /// 构造函数
        /// </summary>
        public JTableFormulaManager()
        {
            // The parser has to exist before CheckFormula or RunFormula is called, since both use
            // it without a null check.
            InitialData();
        }

        /// <summary>
        /// 表达式分析计算器
        /// </summary>
        private RuleParser RuleParser
        {
            // One parser per manager; CheckFormula and RunFormula set its parameters again on
            // every call before using it.
            get;
            set;
        }

        /// <summary>
        /// 计算公式元素集合
        /// </summary>
        public System.Collections.ObjectModel.ObservableCollection<ModelFormulaItem> ModelFormulaItemCollection
        {
            get
            {
                // Reads through to the JTableFormulaQueue singleton rather than holding a list of
                // its own.
                return JTableFormulaQueue.Instance.ModelFormulaItemCollection;
            }
        }

        /// <summary>
        /// 加载初始数据
        /// </summary>
        private void InitialData()
        {
            RuleParser = new RuleParser();
        }

        /// <summary>
        /// Reports the queue's flag, which SaveLoacalFile and Import set and which
        /// CompileAllFormulaToDll clears when it reaches its end.
        /// </summary>
        public bool NeedCompile()
        {
            return JTableFormulaQueue.Instance.NeedCompile;
        }

        /// <summary>
        /// Emits the text of one method named by GetMethodName that returns the formula result as a
        /// string. Parameters come from ModelParamMapColumnList in list order: ParamType2 becomes a
        /// string parameter and ParamType1 a double. Any other type is left out of the signature
        /// but is still recorded in paraTypeDic for comparison typing. With a LeftTree, TreeExpress
        /// is the if condition, LeftTree gives the then value and RightTree the else value. A null
        /// exp or tree gives a body that just returns an empty string.
        /// </summary>
        public string GetCSFromExpression(Expression exp, ModelFormulaItem _Formula)
        {
            string dataTypeStr = "double";

            string result = string.Empty;
            //这里是为了方便添加默认任何类型
            Dictionary<string, int> paraTypeDic = new Dictionary<string, int>();
            StringBuilder sb = new StringBuilder();
            sb.AppendLine();
            // The method is emitted as public so that RunCSFormula can find it with GetMethod's
            // default public lookup.
            sb.AppendFormat("       public string {0}(", GetMethodName(_Formula));
            bool isParamaters = false;
            foreach (ModelParamMapColumn mParamap in _Formula.ModelParamMapColumnList)
            {
                // Add throws ArgumentException if two mappings share a ParamName, so names must be
                // unique within one formula.
                paraTypeDic.Add(mParamap.ParamName, mParamap.ParamType);
                if(mParamap.ParamType == FormulaCommenInt.ParamType2)
                {
                    sb.AppendFormat("string {0}, ", mParamap.ParamName);
                    isParamaters = true;
                }

                if (mParamap.ParamType == FormulaCommenInt.ParamType1)
                {
                    sb.AppendFormat("{1} {0}, ", mParamap.ParamName, dataTypeStr);
                    isParamaters = true;
                }
            }

            if (isParamaters)
            {
                // Drops the comma of the final ", " so the list closes cleanly: "string a, double
                // b, " becomes "string a, double b " before ")" is appended. The step is skipped
                // when no parameter was written, which leaves "()".
                sb = sb.Remove(sb.Length - 2, 1);
            }
            // The generated body starts with result empty, so when the condition is false and
            // there is no else branch the method returns an empty string.
            sb.Append(")\r\n        {\r\n            string result = string.Empty;");
            sb.AppendLine();
            if (exp != null && exp.tree != null)
            {
                string expresultstr = GetDoubleCompareExpression(exp.tree.TreeExpress, paraTypeDic);
                //将分支算法嵌入
                if(exp.tree.LeftTree!=null)
                {
                    // The condition text is a boolean C# expression built from the comparison and
                    // logical operators handled in GetDoubleCompareExpression.
                    sb.AppendFormat("           if({0})",expresultstr);
                    sb.AppendLine("           {");
                    // Branch values are rendered with the same paraTypeDic, so text parameters are
                    // also detected inside the branches.
                    string leftexp = GetDoubleCompareExpression(exp.tree.LeftTree.TreeExpress, paraTypeDic);
                    // The whole value is put in parentheses before ToString, so an operator
                    // expression such as (a) + (b) is converted as a single value.
                    sb.AppendFormat("           result = ({0}).ToString();", leftexp);
                    sb.AppendLine("           }");
                    if(exp.tree.RightTree != null)
                    {
                        sb.AppendLine("           else {");
                        string rightexp = GetDoubleCompareExpression(exp.tree.RightTree.TreeExpress, paraTypeDic);
                        sb.AppendFormat("           result = ({0}).ToString();", rightexp);
                        sb.AppendLine("           }");
                    }
                }
                else
                {
                    // A tree with no branches is a plain calculation, and its value becomes the
                    // result directly.
                    sb.AppendFormat("           result = ({0}).ToString();", expresultstr);
                }
            }

            sb.AppendLine();
            sb.Append("            return result;\r\n        }");
            result = sb.ToString();
            return result;
        }

        /// <summary>
        /// 将公式解析后的结果转换成能够编译的C#代码
        /// </summary>
        /// <param name="exps"></param>
        /// <returns></returns>
        public string GetDoubleCompareExpression(List<SingleExpress> exps, Dictionary<string, int> paraTypeDic)
        {
            //比较误差
            double errorvalue = 0.00001;

            // Evaluates the postfix token list symbolically. Param and Value tokens are pushed,
            // and each operator pops the right and then the left operand and pushes the combined
            // C# text back as a Value. Brackets tokens are skipped, since the token order alone
            // decides grouping. Example: the tokens a, b, c, *, + give "(a) + ((b) * (c))". Too
            // few operands make Stack.Pop throw InvalidOperationException.
            Stack<SingleExpress> st = new Stack<SingleExpress>();
            foreach (SingleExpress singleexp in exps)
            {
                if (singleexp.Expresssign == ExpressSign.Brackets)
                {
                }
                else
                    if (singleexp.Expresssign == ExpressSign.Param || singleexp.Expresssign == ExpressSign.Value)
                    {
                        st.Push(singleexp);
                    }
                    else if (singleexp.Expresssign == ExpressSign.Operator) //符号
                    {
                        switch (singleexp.Op)
                        {
                            case Operate.Plus:
                                {
                                    //加法有可能是字符串，也可能是数字
                                    SingleExpress singleexppop = st.Pop();
                                    SingleExpress singleexppop2 = st.Pop();
                                    // The first pop is the right operand, so operand order in the
                                    // output matches the formula. The emitted + adds or
                                    // concatenates depending on the C# types of its operands in
                                    // the generated code.
                                    string tmp = string.Format("({0}) + ({1})", singleexppop2.Express, singleexppop.Express);
                                    st.Push(new SingleExpress(tmp, ExpressSign.Value));
                                }
                                break;
                            case Operate.Subtract:
                                {
                                    SingleExpress singleexppop = st.Pop();
                                    SingleExpress singleexppop2 = st.Pop();
                                    string tmp = string.Format("({0}) - ({1})", singleexppop2.Express, singleexppop.Express);
                                    st.Push(new SingleExpress(tmp, ExpressSign.Value));
                                }
                                break;
                            case Operate.multiplication:
                                {
                                    SingleExpress singleexppop = st.Pop();
                                    SingleExpress singleexppop2 = st.Pop();
                                    string tmp = string.Format("({0}) * ({1})", singleexppop2.Express, singleexppop.Express);
                                    st.Push(new SingleExpress(tmp, ExpressSign.Value));
                                }
                                break;
                            case Operate.division:
                                SingleExpress singleexppop3 = st.Pop();
                                SingleExpress singleexppop4 = st.Pop();
                                // Division is emitted as written; with double operands, a zero
                                // divisor gives infinity or NaN in the compiled code instead of an
                                // exception.
                                string tmp2 = string.Format("({0}) / ({1})", singleexppop4.Express, singleexppop3.Express);
                                st.Push(new SingleExpress(tmp2, ExpressSign.Value));
                                break;
                            case Operate.Equal:
                                SingleExpress singleexppopequal = st.Pop();
                                SingleExpress singleexppopequal2 = st.Pop();
                                // An operand counts as text when its token text is exactly a
                                // ParamType2 parameter name, or when it is a Param token whose
                                // text contains such a name; only then is plain == used. Otherwise
                                // equality is tested with the tolerance: for a = 0.300001 and b =
                                // 0.3, |a - b| = 0.000001 < 0.00001, so the two compare equal.
                                string tmpequal = string.Empty;
                                //判断参数类型
                                if ((paraTypeDic.ContainsKey(singleexppopequal2.Express) && paraTypeDic[singleexppopequal2.Express] == FormulaCommenInt.ParamType2) ||
                                    (paraTypeDic.ContainsKey(singleexppopequal.Express) && paraTypeDic[singleexppopequal.Express] == FormulaCommenInt.ParamType2) ||
                                    (singleexppopequal2.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k=>paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopequal2.Express.Contains(k))) ||
                                    (singleexppopequal.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopequal.Express.Contains(k)))
                                    )
                                {
                                    tmpequal = string.Format("({0}) == ({1})", singleexppopequal2.Express, singleexppopequal.Express);
                                }
                                else
                                {
                                    tmpequal = string.Format("System.Math.Abs(({0}) - ({1})) < {2}", singleexppopequal2.Express, singleexppopequal.Express, errorvalue);
                                }
                                st.Push(new SingleExpress(tmpequal, ExpressSign.Value));
                                break;
                            case Operate.LeftEqual:
                                SingleExpress singleexppopequalLeftEqual = st.Pop();
                                SingleExpress singleexppopequalLeftEqual2 = st.Pop();
                                // LeftEqual becomes <= with the same text check. Numbers pass when
                                // a - b <= 0.00001, so a = 1.000005 against b = 1 still counts as
                                // less than or equal.
                                string tmpequalLeftEqual = string.Empty;
                                //判断参数类型
                                if ((paraTypeDic.ContainsKey(singleexppopequalLeftEqual2.Express) && paraTypeDic[singleexppopequalLeftEqual2.Express] == FormulaCommenInt.ParamType2) ||
                                    (paraTypeDic.ContainsKey(singleexppopequalLeftEqual.Express) && paraTypeDic[singleexppopequalLeftEqual.Express] == FormulaCommenInt.ParamType2) ||
                                    (singleexppopequalLeftEqual2.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopequalLeftEqual2.Express.Contains(k))) ||
                                    (singleexppopequalLeftEqual.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopequalLeftEqual.Express.Contains(k)))
                                    )
                                {
                                    tmpequalLeftEqual = string.Format("({0}) <= ({1})", singleexppopequalLeftEqual2.Express, singleexppopequalLeftEqual.Express);
                                }
                                else
                                {
                                    tmpequalLeftEqual = string.Format("({0}) - ({1}) <= {2}", singleexppopequalLeftEqual2.Express, singleexppopequalLeftEqual.Express, errorvalue);
                                }
                                st.Push(new SingleExpress(tmpequalLeftEqual, ExpressSign.Value));
                                break;
                            case Operate.RightEqual:
                                SingleExpress singleexppopequalRightEqual = st.Pop();
                                SingleExpress singleexppopequalRightEqual2 = st.Pop();
                                // RightEqual becomes >=. Numbers pass when a - b >= -0.00001, so a
                                // = 0.999995 against b = 1 still counts as greater than or equal.
                                string tmpequalRightEqual = string.Empty;
                                //判断参数类型
                                if ((paraTypeDic.ContainsKey(singleexppopequalRightEqual2.Express) && paraTypeDic[singleexppopequalRightEqual2.Express] == FormulaCommenInt.ParamType2) ||
                                    (paraTypeDic.ContainsKey(singleexppopequalRightEqual.Express) && paraTypeDic[singleexppopequalRightEqual.Express] == FormulaCommenInt.ParamType2) ||
                                    (singleexppopequalRightEqual2.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopequalRightEqual2.Express.Contains(k))) ||
                                    (singleexppopequalRightEqual.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopequalRightEqual.Express.Contains(k)))
                                    )
                                {
                                    tmpequalRightEqual = string.Format("({0}) >= ({1})", singleexppopequalRightEqual2.Express, singleexppopequalRightEqual.Express);
                                }
                                else
                                {
                                    tmpequalRightEqual = string.Format("({0}) - ({1}) >= -{2}", singleexppopequalRightEqual2.Express, singleexppopequalRightEqual.Express, errorvalue);
                                }
                                st.Push(new SingleExpress(tmpequalRightEqual, ExpressSign.Value));
                                break;
                            case Operate.Less:
                                SingleExpress singleexppopLess = st.Pop();
                                SingleExpress singleexppopLess2 = st.Pop();
                                // Numeric Less needs a margin beyond the tolerance, a - b <
                                // -0.00001. So a = 0.999995 against b = 1 (difference -0.000005)
                                // is not less, while a = 0.9 is.
                                string tmpLess = string.Empty;
                                //判断参数类型
                                if ((paraTypeDic.ContainsKey(singleexppopLess2.Express) && paraTypeDic[singleexppopLess2.Express] == FormulaCommenInt.ParamType2) ||
                                    (paraTypeDic.ContainsKey(singleexppopLess.Express) && paraTypeDic[singleexppopLess.Express] == FormulaCommenInt.ParamType2) ||
                                    (singleexppopLess2.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopLess2.Express.Contains(k))) ||
                                    (singleexppopLess.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopLess.Express.Contains(k)))
                                    )
                                {
                                    tmpLess = string.Format("({0}) < ({1})", singleexppopLess2.Express, singleexppopLess.Express);
                                }
                                else
                                {
                                    tmpLess = string.Format("({0}) - ({1}) < -{2}", singleexppopLess2.Express, singleexppopLess.Express, errorvalue);
                                }
                                st.Push(new SingleExpress(tmpLess, ExpressSign.Value));
                                break;
                            case Operate.More:
                                SingleExpress singleexppopMore = st.Pop();
                                SingleExpress singleexppopMore2 = st.Pop();
                                // Numeric More needs a - b > 0.00001, so a = 1.000005 against b =
                                // 1 is not more, while a = 1.1 is.
                                string tmpMore = string.Empty;
                                //判断参数类型
                                if ((paraTypeDic.ContainsKey(singleexppopMore2.Express) && paraTypeDic[singleexppopMore2.Express] == FormulaCommenInt.ParamType2) ||
                                    (paraTypeDic.ContainsKey(singleexppopMore.Express) && paraTypeDic[singleexppopMore.Express] == FormulaCommenInt.ParamType2) ||
                                    (singleexppopMore2.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopMore2.Express.Contains(k))) ||
                                    (singleexppopMore.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopMore.Express.Contains(k)))
                                    )
                                {
                                    tmpMore = string.Format("({0}) > ({1})", singleexppopMore2.Express, singleexppopMore.Express);
                                }
                                else
                                {
                                    tmpMore = string.Format("({0}) - ({1}) > {2}", singleexppopMore2.Express, singleexppopMore.Express, errorvalue);
                                }
                                st.Push(new SingleExpress(tmpMore, ExpressSign.Value));
                                break;
                            case Operate.NotEqual:
                                SingleExpress singleexppopNotEqual = st.Pop();
                                SingleExpress singleexppopNotEqual2 = st.Pop();
                                // Numeric NotEqual mirrors the Equal test with |a - b| > 0.00001,
                                // so values within the tolerance are not reported as unequal.
                                string tmpNotEqual = string.Empty;
                                //判断参数类型
                                if ((paraTypeDic.ContainsKey(singleexppopNotEqual2.Express) && paraTypeDic[singleexppopNotEqual2.Express] == FormulaCommenInt.ParamType2) ||
                                    (paraTypeDic.ContainsKey(singleexppopNotEqual.Express) && paraTypeDic[singleexppopNotEqual.Express] == FormulaCommenInt.ParamType2) ||
                                    (singleexppopNotEqual2.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopNotEqual2.Express.Contains(k))) ||
                                    (singleexppopNotEqual.Expresssign == ExpressSign.Param && paraTypeDic.Keys.Any(k => paraTypeDic[k] == FormulaCommenInt.ParamType2 && singleexppopNotEqual.Express.Contains(k)))
                                    )
                                {
                                    tmpNotEqual = string.Format("({0}) != ({1})", singleexppopNotEqual2.Express, singleexppopNotEqual.Express);
                                    
                                }
                                else
                                {
                                    tmpNotEqual = string.Format("System.Math.Abs(({0}) - ({1})) > {2}", singleexppopNotEqual2.Express, singleexppopNotEqual.Express, errorvalue);
                                }
                                st.Push(new SingleExpress(tmpNotEqual, ExpressSign.Value));
                                break;
                            case Operate.And:
                                SingleExpress singleexppopAnd = st.Pop();
                                SingleExpress singleexppopAnd2 = st.Pop();
                                // And and Or just join their operands, which in the generated C#
                                // must already be boolean texts produced by the comparisons above.
                                string tmpAnd = string.Format("({0}) && ({1})", singleexppopAnd2.Express, singleexppopAnd.Express);
                                st.Push(new SingleExpress(tmpAnd, ExpressSign.Value));
                                break;
                            case Operate.Or:
                                SingleExpress singleexppopOr = st.Pop();
                                SingleExpress singleexppopOr2 = st.Pop();
                                string tmpOr = string.Format("({0}) || ({1})", singleexppopOr2.Express, singleexppopOr.Express);
                                st.Push(new SingleExpress(tmpOr, ExpressSign.Value));
                                break;
                            default:
                                // Any operator not handled above stops code generation with
                                // NotImplementedException, which CompileAllFormulaToDll logs and
                                // throws again.
                                throw new NotImplementedException("公式解析错误");

                        }
                    }
                    else if (singleexp.Expresssign == ExpressSign.ValueWithMath)
                    {
                        // ValueWithMath ends the scan: the text on top of the stack is returned as
                        // the whole expression, and any tokens after it are not read.
                        SingleExpress singleexppop = st.Pop();
                        string tmp = singleexppop.Express;
                        return tmp;
                    }
            }
            // Reached only when the list holds no ValueWithMath token.
            return null;
        }

        /// <summary>
        /// 获取公式对应的方法名
        /// </summary>
        /// <param name="_Formula"></param>
        /// <returns></returns>
        private static string GetMethodName(ModelFormulaItem _Formula)
        {
            // The name is built from both the formula ID and the string ID, which is why
            // CompileAllFormulaToDll fills in an empty ModelFormulaItemStrID before generating
            // code.
            return FormulaCSTemplate.GetMethodName(_Formula.FormulaID.ToString(), _Formula.ModelFormulaItemStrID);
        }
        /// <summary>
        /// 编译运行公式
        /// </summary>
        /// <param name="exp"></param>
        /// <returns></returns>
        public object RunCSFormula(Expression exp, Dictionary<string, string> ParDic, ModelFormulaItem _Formula)
        {
            // Each call generates and compiles a new in-memory assembly for this single formula
            // before running it; CompileFormula throws if the source does not compile.
            CompilerResults r = CompileFormula(exp, _Formula);
            object o;

            Assembly a = r.CompiledAssembly;
            // The type name embeds UserContext.Instance.CurrentYear, so the compiled template must
            // declare FormulaCSRun in that year's namespace for the instance to be created.
            o = a.CreateInstance( string.Format("Beldevo.Year_{0}_Rep.Run.FormulaCSRun",UserContext.Instance.CurrentYear));
            string method = GetMethodName(_Formula);
            // Looks up the same name that GetCSFromExpression used for the generated method.
            System.Reflection.MethodInfo mi = o.GetType().GetMethod(method);
            //处理参数
            List<object> Paramaters = new List<object>(); 
            // Arguments are built in the same order and with the same type filter as the generated
            // signature, so their positions line up with the parameters. A parameter name missing
            // from ParDic throws KeyNotFoundException.
            foreach(ModelParamMapColumn ParamMap in _Formula.ModelParamMapColumnList)
            {
                if(ParamMap.ParamType == FormulaCommenInt.ParamType2)
                {
                    Paramaters.Add(ParDic[ParamMap.ParamName]);
                }
                if (ParamMap.ParamType == FormulaCommenInt.ParamType1)
                {
                    double number = 0d;
                    // A value that does not parse under the current culture leaves number at 0, so
                    // bad input runs as zero instead of failing.
                    double.TryParse(ParDic[ParamMap.ParamName],out number);
                    Paramaters.Add(number);
                }
            }
            object[] param = Paramaters.ToArray<object>();

            // The generated method returns a string, so the returned object is that string.
            return mi.Invoke(o, param);
        }

        /// <summary>
        /// Places the generated method between the template's start and end text, which must supply
        /// the enclosing type, and compiles the single source into memory with the CodeDom C#
        /// provider. If any error is reported, it throws an Exception listing every error text on
        /// its own line. Warnings alone do not stop it.
        /// </summary>
        public CompilerResults CompileFormula(Expression exp, ModelFormulaItem _Formula)
        {
            string csparamString = GetCSFromExpression(exp, _Formula);
            csparamString = FormulaCSTemplate.TemplateStrStart + csparamString + FormulaCSTemplate.TemplateStrEnd;

            CodeDomProvider cs = null;
            //c#编译器 
            cs = CodeDomProvider.CreateProvider("CSharp");

            // 编译解析出来的计算公式
            CompilerParameters compilerParams = new CompilerParameters();
            compilerParams.GenerateExecutable = false;
            // 加载到内存里面去
            compilerParams.GenerateInMemory = true;
            // No referenced assemblies are added to compilerParams before this call.
            CompilerResults results = cs.CompileAssemblyFromSource(compilerParams, new string[] { csparamString }); 
            if (results.Errors.HasErrors)
            {
                // All errors are gathered into one message, so the thrown exception lists every
                // problem, not just the first.
                StringBuilder erroText = new StringBuilder();
                erroText.Append("编译有错误的表达式: ");
                foreach (CompilerError err in results.Errors)
                {
                    erroText.AppendFormat("{0}\n", err.ErrorText);
                }
                throw new System.Exception("编译错误: " + erroText.ToString());
            }

            return results;
        }

        /// <summary>
        /// Regenerates C# for every formula in the queue, intermediate results first, stores it in
        /// FormulaRun, saves the source file and compiles it to the DLL path. It returns false as
        /// soon as one formula fails to parse, with msg holding the parser message; nothing has
        /// been saved at that point and NeedCompile is left unchanged. Compiler errors throw. A
        /// successful build unloads the formula runner and returns true.
        /// </summary>
        public bool CompileAllFormulaToDll(out string msg, Dictionary<string, string> ParDic)
        {
            msg = "";
            // The loop enumerates the queue's ObservableCollection, which throws if the collection
            // is changed while the loop runs.
            foreach (ModelFormulaItem item in JTableFormulaQueue.Instance.ModelFormulaItemCollection)
            {
                try
                {
                    foreach (ModelFormulaItem itemRes in item.IntermediateResultsList)
                    {
                        if (string.IsNullOrEmpty(itemRes.ModelFormulaItemStrID))
                        {
                            // Intermediate results need a string ID for their method name; a GUID
                            // with its dashes removed gives 32 hex characters and no '-'.
                            itemRes.ModelFormulaItemStrID = Guid.NewGuid().ToString().Replace("-", "");
                        }
                        // msg is overwritten by each check, so on failure it describes the formula
                        // that failed.
                        Expression exp = CheckFormula(itemRes.Formula, out msg, ParDic);
                        if (exp == null)
                        {
                            return false;
                        }
                        // Only the source text is stored here; nothing is compiled until the whole
                        // file is built below.
                        itemRes.FormulaRun = GetCSFromExpression(exp, itemRes);
                    }

                    Expression exp1 = CheckFormula(item.Formula, out msg, ParDic);
                    if (exp1 == null)
                    {
                        return false;
                    }
                    item.FormulaRun = GetCSFromExpression(exp1, item);
                }
                catch (Exception ex)
                {
                    // The exception and the formula ID are logged before the exception is thrown
                    // again, so the loop stops at the first failing formula.
                    log.Debug(ex);
                    log.Debug(item.FormulaID);
                    throw ex;
                }
            }

            // SaveCs runs only after every FormulaRun has been set, and before the file at
            // CsFilename is compiled from disk.
            JTableFormulaQueue.Instance.SaveCs();

            string fn = JTableFormulaQueue.Instance.CsFilename;
            FileInfo sourceFile = new FileInfo(fn);
            CodeDomProvider provider = null;
            // compileOk stays false unless a provider is found and the compilation reports no
            // errors.
            bool compileOk = false;

            // Select the code provider based on the input file extension.
            if (sourceFile.Extension.ToUpper(CultureInfo.InvariantCulture) == ".CS")
            {
                provider = CodeDomProvider.CreateProvider("CSharp");
            }
            else
                if (sourceFile.Extension.ToUpper(CultureInfo.InvariantCulture) == ".VB")
                {
                    provider = CodeDomProvider.CreateProvider("VisualBasic");
                }
                else
                {
                    // An unsupported extension only writes to the console; no exception is raised
                    // and the method returns false.
                    System.Console.WriteLine("Source file must have a .cs or .vb extension");
                }

            if (provider != null)
            {

                string executable = JTableFormulaQueue.Instance.DllFilename;

                // Configure parameters
                CompilerParameters cp = new CompilerParameters();
                // Built as a library at the queue's DLL path on disk instead of in memory.
                cp.GenerateExecutable = false;
                cp.OutputAssembly = executable;
                cp.GenerateInMemory = false;
                // Warnings are not promoted to errors, so only real errors reach the check below.
                cp.TreatWarningsAsErrors = false;

                // Invoke compilation of the source file.
                CompilerResults cr = provider.CompileAssemblyFromFile(cp,
                    fn);

                if (cr.Errors.HasErrors)
                {

                    // Errors throw here, before NeedCompile is reset, so the queue still reports
                    // that a compile is needed.
                    StringBuilder erroText = new StringBuilder();
                    erroText.Append("编译有错误的表达式: ");
                    foreach (CompilerError err in cr.Errors)
                    {
                        erroText.AppendFormat("{0}\n", err.ErrorText);
                    }
                    throw new System.Exception("编译错误: " + erroText.ToString());    
                }

                if (cr.Errors.HasErrors)
                {
                    compileOk = false;
                }
                else
                {
                    compileOk = true;
                    // UnLoad is called only after a build without errors.
                    FormulaCSRunManager.Instance.UnLoad();
                }
            }
            // Cleared even when no provider was found, so NeedCompile can be false while the
            // method returns false.
            JTableFormulaQueue.Instance.NeedCompile = false;
            return compileOk;
        }

        /// <summary>
        /// 加上精度保证，要改成decimal类型
        /// 原来是浮点数，需要转成decimal类型
        /// </summary>
        private void ConvertConstantsToDecimal()
        {
            string fn = JTableFormulaQueue.Instance.CsFilename;
            FileInfo sourceFile = new FileInfo(fn);
            if (sourceFile.Exists)
            {
                string content = File.ReadAllText(fn);
                string patternstr = @"-?\d+\.\d+";
                Regex pattern = new Regex(patternstr);
                MatchEvaluator eventp = new MatchEvaluator(ToDecimal);
                string strrela = pattern.Replace(content, eventp);
                File.WriteAllText(fn, strrela);
            }
        }

        private string ToDecimal(Match mc)
        {
            return mc.Value + "m";
        }

        public bool Formula(string dwdm, string dqdm, string lsgxdm, string xxlbdm, string cxfldm)
        {
            bool isZero = false;
            return isZero;
        }

        /// <summary>
        /// 检验公式，公式为字符串
        /// </summary>
        /// <param name="inputFormula"></param>
        /// <returns></returns>
        public Expression CheckFormula(string inputFormula,out string msg, Dictionary<string, string> ParDic)
        {
            // Parameters are set before Compile because the parser is shared across calls and
            // would otherwise keep the previous ParDic.
            RuleParser.SetParameters(ParDic);
            // Callers treat a null result as a parse failure and report the error text read on the
            // next line.
            Expression exp = RuleParser.Compile(inputFormula);
            msg = RuleParser.GetErrorInfor();
            return exp;
        }


        /// <summary>
        /// 检验公式，有传入参数
        /// </summary>
        /// <param name="exp">计算表达式枝干</param>
        /// <returns>返回表达式计算结果</returns>
        public object RunFormula(Expression exp, Dictionary<string, string> ParDic)
        {
            // Runs the parsed expression through the parser directly, without generating or
            // compiling C#; parameters are set first, as in CheckFormula.
            RuleParser.SetParameters(ParDic);
            return RuleParser.Execute(exp);
        }


        #region 公共操作

        /// <summary>
        /// 添加公式或者保存现有的公式
        /// <param name="formula">计算公式</param>
        /// <returns>操作是否成功</returns>
        /// </summary>
        public bool AddorSaveFormula(ModelFormulaItem _Formula)
        {
            // A clone is stored instead of the caller's object, and the clone's InitialData runs
            // before it is added.
            ModelFormulaItem _Formula2 = _Formula.DeepCloneWithCollection();
            _Formula2.InitialData();
            // An existing formula with the same FormulaID is removed and the new one appended, so
            // saving an edit moves it to the end of the collection.
            ModelFormulaItem modelFormulaItem = FingdById(_Formula2.FormulaID);
            if (modelFormulaItem != null)
            {
                JTableFormulaQueue.Instance.ModelFormulaItemCollection.Remove(modelFormulaItem);
            }
            JTableFormulaQueue.Instance.ModelFormulaItemCollection.Add(_Formula2);
            // The queue's validation dictionary is cleared on every add or save, and the list is
            // then written out with NeedCompile set. The method always returns true, so failures
            // surface only as exceptions.
            JTableFormulaQueue.Instance.jTableValidateDicClear();
            SaveLoacalFile();
            return true;
        }

        /// <summary>
        /// 保存当前的公式队列到文件中，方便下次直接读文件
        /// </summary>
        public void SaveLoacalFile()
        {
            // Set before saving, so NeedCompile reports true until CompileAllFormulaToDll next
            // reaches its end.
            JTableFormulaQueue.Instance.NeedCompile = true;
            JTableFormulaQueue.Instance.SaveFormulas();
        }

        /// <summary>
        /// 返回查询到公式集合中id对应的唯一一个公式
        /// </summary>
        /// <param name="id">公式id</param>
        /// <returns>返回计算公式类型的对象，找到返回该对象，没有找到返回null</returns>
        public ModelFormulaItem FingdById(string id)
        {
            ModelFormulaItem modelFormulaItem = null;
            // Matching uses exact string equality on FormulaID. With duplicates, only the first in
            // collection order is returned, and no match gives null.
            IEnumerable<ModelFormulaItem> query = from item in JTableFormulaQueue.Instance.ModelFormulaItemCollection where item.FormulaID == id select item;
            if (query.Count() > 0)
                modelFormulaItem = query.First();
            return modelFormulaItem;
        }

        /// <summary>
        /// 删除集合中的与给定ID匹配的信息
        /// </summary>
        /// <param name="id"></param>
        public void DeletFormulaById(string id)
        {
            // Only the first formula with this ID is removed, and the file is saved only when one
            // was found.
            var item = FingdById(id);
            if (item != null)
            {
                JTableFormulaQueue.Instance.ModelFormulaItemCollection.Remove(item);
                SaveLoacalFile();
            }
        }

        /// <summary>
        /// 批量删除公式，根据id唯一确定公式
        /// </summary>
        /// <param name="idList">ID序列</param>
        public void DeletFormulaByIdList(List<string> idList)
        {
            // Unknown IDs are skipped; the list is saved once after the loop, even when nothing
            // was removed.
            foreach (string id in idList)
            {
                var item = FingdById(id);
                if (item != null)
                {
                    JTableFormulaQueue.Instance.ModelFormulaItemCollection.Remove(item);
                }
            }
            SaveLoacalFile();
        }

        public List<ModelFormulaItem> GetModelFormulaItemsByTableNames(List<string> tableNames)
        {
            return  JTableFormulaQueue.Instance.GetModelFormulaItemsByTableNames(tableNames);
        }
        #endregion

        #region 公式导入导出
#pragma warning disable
        /// <summary>
        /// 将公式导出到本地文件
        /// </summary>
        /// <param name="filename">导出文件名</param>
        public void OutPut(string filename,int SFZDY)
        {
            // Exporting leaves NeedCompile as it is, and SFZDY is passed through to the queue
            // unchanged.
            JTableFormulaQueue.Instance.OutPut(filename,SFZDY);
        }

        /// <summary>
        /// 从本地文件将公式导入到系统 将公式导入到JTableFormulaManager.ModelFormulaItemCollection
        /// </summary>
        /// <param name="filename">文件名</param>
        public void Import(string filename,int SFZDY)
        {
            // NeedCompile is set before importing, so it is already true even if Import throws
            // part way through.
            JTableFormulaQueue.Instance.NeedCompile = true;
            JTableFormulaQueue.Instance.Import(filename, SFZDY);
        }
#pragma warning restore

        public void ClearDate()
        {
            // Clears the list and the validation dictionary, but unlike the delete methods it
            // neither saves the file nor sets NeedCompile.
            JTableFormulaQueue.Instance.ModelFormulaItemCollection.Clear();
            JTableFormulaQueue.Instance.jTableValidateDicClear();
        }

        #endregion

    }
}
