/*
 * Delegate type that calls a method on a target with an argument array.
 */
namespace Beldevo.Year_2020_Rep.Formula.Service
{
    public delegate object FastInvokeHandler(object target, object[] paramters);
}
