/*
 * Declares an empty class whose parameterless constructor does nothing.
 */
namespace Beldevo.Year_2020_Rep.FormulaService
{
    public class Class1
    {
        public Class1()
        {
            
        }
    }
}
