/*
 * Maps a formula item's RunType to the action subclass that evaluates it; an unrecognised type
 * yields null.
 */
using Beldevo.Model;

namespace Beldevo.Year_2020_Rep.Formula.FormulaService
{
    public class FormulaActionFactory
    {
        /// <summary>
        /// Returns a new instance on every call, so callers never share CsParams or result state.
        /// </summary>
        public static FormulaAction CreateFormulaAction(int type)
        {
            FormulaAction fa = null;
            switch (type)
            {
                case FormulaCommenInt.RunType1: fa = new FormulaCommenAction(); break;
                case FormulaCommenInt.RunType2: fa = new FormulaManyAction(); break;
                case FormulaCommenInt.RunType3: fa = new FormulaSpecialAction(); break;
                default: fa = null; break;
            }
            return fa;
        }

    }
}
