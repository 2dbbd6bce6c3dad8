/*
 * Declares ExampleClass, an internal class with no members.
 */
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using Beldevo.Year_2020_Rep.Model;
using Beldevo.Year_2020_Rep.JTableLibUnity;

namespace Beldevo.Year_2020_Rep.Formula.View
{
    class ExampleClass
    {
    }
}
