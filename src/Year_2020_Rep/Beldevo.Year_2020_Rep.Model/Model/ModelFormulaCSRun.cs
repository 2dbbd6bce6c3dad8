/*
 * Pairs a MethodInfo with a FastInvokeHandler delegate.
 */
using Beldevo.Year_2020_Rep.Formula.Service;
using System.Reflection;


namespace Beldevo.Model
{
    public class ModelFormulaCSRun
    {
        public FastInvokeHandler FastInvokeHandler { get; set; }
        public MethodInfo MethodInfo { get; set; }
    }
}
