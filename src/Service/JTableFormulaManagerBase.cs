/*
 * Defines a formula manager over a collection of ModelFormulaItem. It checks formula text into an
 * Expression against a parameter dictionary and runs that Expression, either directly or after
 * turning it into C# and compiling it with CodeDom. It also adds, finds, deletes, saves, imports
 * and exports items. The Expression that CheckFormula returns is the type taken by RunFormula,
 * GetCSFromExpression, CompileFormula and RunCSFormula, and the last three also take a
 * ModelFormulaItem. The collection is exposed through a getter only, but the ObservableCollection
 * itself can still be changed.
 */
using System.Collections.Generic;
using Beldevo.Model;
using System.Collections.ObjectModel;
using RulesEngine;
using System.CodeDom.Compiler;

namespace Beldevo.Year_2020_Rep.Formula.Service
{
    public  interface JTableFormulaManagerBase
    {
        /// <summary>
        /// Returns the checked Expression and reports its message through the out msg parameter.
        /// </summary>
        Expression CheckFormula(string inputFormula, out  string msg, Dictionary<string, string> ParDic);

        object RunFormula(Expression Formula, Dictionary<string, string> ParDic);

        bool AddorSaveFormula(ModelFormulaItem Formula);

        void SaveLoacalFile();


        ModelFormulaItem FingdById(string id);

        void DeletFormulaById(string id);

        void DeletFormulaByIdList(List<string> idList);
        /// <summary>
        /// 公式集合
        /// </summary>
        ObservableCollection<ModelFormulaItem> ModelFormulaItemCollection { get; }

        /// <summary>
        /// 根据表头获得公式集合
        /// </summary>
        /// <param name="tableNames"></param>
        /// <returns></returns>
        List<ModelFormulaItem> GetModelFormulaItemsByTableNames(List<string> tableNames);

        string GetCSFromExpression(Expression exp, ModelFormulaItem _Formula);

        /// <summary>
        /// 编译CS
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="csFilePath"></param>
        /// <returns></returns>
        CompilerResults CompileFormula(Expression exp, ModelFormulaItem _Formula);

        /// <summary>
        /// 运行一条CSFormula公式 执行
        /// </summary>
        /// <param name="exp"></param>
        /// <param name="csFilepath"></param>
        /// <param name="ParDic"></param>
        /// <returns></returns>
        object RunCSFormula(Expression exp, Dictionary<string, string> ParDic, ModelFormulaItem _Formula);

        /// <summary>
        /// 编译Cs全部到一个文件
        /// </summary>
        /// <param name="msg"></param>
        /// <param name="ParDic"></param>
        /// <returns></returns>
        bool CompileAllFormulaToDll(out string msg, Dictionary<string, string> ParDic);

        void OutPut(string filename,int SFZDY);

        void Import(string filename,int SFZDY);

        void ClearDate();


        bool NeedCompile();
    }
}
