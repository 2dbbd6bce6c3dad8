// Stand-in for the product's RulesEngine library (no registry serves it): the parsed form of a formula.
using System.Collections.Generic;

namespace RulesEngine
{
    /// <summary>
    /// A compiled formula: its tree, whose TreeExpress is postfix.
    /// </summary>
    public class Expression
    {
        public ExpressionTree tree { get; set; }
    }

    /// <summary>
    /// One node: the postfix items of an expression (the condition of an if), and the then/else branches.
    /// </summary>
    public class ExpressionTree
    {
        public List<SingleExpress> TreeExpress { get; set; }
        public ExpressionTree LeftTree { get; set; }
        public ExpressionTree RightTree { get; set; }
    }

    public enum ExpressSign
    {
        Brackets,
        Param,
        Value,
        Operator,
        ValueWithMath
    }

    public enum Operate
    {
        Plus,
        Subtract,
        multiplication,
        division,
        Equal,
        LeftEqual,
        RightEqual,
        Less,
        More,
        NotEqual,
        And,
        Or
    }

    /// <summary>
    /// One postfix item: an operand (Param, Value), an operator, or the closing ValueWithMath.
    /// </summary>
    public class SingleExpress
    {
        private static readonly Dictionary<string, Operate> Operators = new Dictionary<string, Operate>
        {
            { "+", Operate.Plus }, { "-", Operate.Subtract }, { "*", Operate.multiplication }, { "/", Operate.division },
            { "==", Operate.Equal }, { "<=", Operate.LeftEqual }, { ">=", Operate.RightEqual }, { "<", Operate.Less },
            { ">", Operate.More }, { "!=", Operate.NotEqual }, { "&&", Operate.And }, { "||", Operate.Or }
        };

        public SingleExpress(string express, ExpressSign sign)
        {
            Express = express;
            Expresssign = sign;
            Operate op;
            if (sign == ExpressSign.Operator && Operators.TryGetValue(express, out op))
            {
                Op = op;
            }
        }

        public string Express { get; set; }
        public ExpressSign Expresssign { get; set; }
        public Operate Op { get; set; }

        internal static bool IsOperator(string text)
        {
            return Operators.ContainsKey(text);
        }
    }
}
