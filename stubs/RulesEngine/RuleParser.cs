// Stand-in for the product's RulesEngine library (no registry serves it): reads formula text into
// postfix form, reports what it can't read, and evaluates a formula as the C# generated from it would.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace RulesEngine
{
    public class RuleParser
    {
        /// <summary>
        /// The tolerance of the generated code's comparisons.
        /// </summary>
        private const double Tolerance = 0.00001;

        private static readonly string[] Keywords = { "if", "then", "else" };

        private static readonly string[] Functions = { "max", "min", "abs", "subs", "compare", "at", "isletter", "dqdm52tonumber" };

        private static readonly Dictionary<Operate, int> Precedence = new Dictionary<Operate, int>
        {
            { Operate.Or, 1 }, { Operate.And, 2 },
            { Operate.Equal, 3 }, { Operate.NotEqual, 3 }, { Operate.Less, 3 }, { Operate.More, 3 }, { Operate.LeftEqual, 3 }, { Operate.RightEqual, 3 },
            { Operate.Plus, 4 }, { Operate.Subtract, 4 }, { Operate.multiplication, 5 }, { Operate.division, 5 }
        };

        private Dictionary<string, string> _parameters = new Dictionary<string, string>();

        private string _errorInfo = string.Empty;

        public void SetParameters(Dictionary<string, string> parameters)
        {
            _parameters = parameters ?? new Dictionary<string, string>();
        }

        /// <summary>
        /// What was wrong with the last Compile; empty after a good one.
        /// </summary>
        public string GetErrorInfor()
        {
            return _errorInfo;
        }

        /// <summary>
        /// Reads a formula; null when the text is wrong (see GetErrorInfor).
        /// </summary>
        public Expression Compile(string text)
        {
            _errorInfo = string.Empty;
            try
            {
                if (string.IsNullOrWhiteSpace(text))
                {
                    throw new FormatException("公式为空");
                }
                List<SingleExpress> tokens = Tokenize(text);
                ExpressionTree tree = new ExpressionTree();
                if (IsKeyword(tokens[0], "if"))
                {
                    int then = FindKeyword(tokens, "then", 1);
                    if (then < 0)
                    {
                        throw new FormatException("if 缺少 then");
                    }
                    int otherwise = FindKeyword(tokens, "else", then + 1);
                    int thenEnd = otherwise < 0 ? tokens.Count : otherwise;
                    tree.TreeExpress = ToPostfix(tokens.GetRange(1, then - 1));
                    tree.LeftTree = Branch(tokens.GetRange(then + 1, thenEnd - then - 1));
                    if (otherwise >= 0)
                    {
                        tree.RightTree = Branch(tokens.GetRange(otherwise + 1, tokens.Count - otherwise - 1));
                    }
                }
                else
                {
                    tree.TreeExpress = ToPostfix(tokens);
                }
                return new Expression { tree = tree };
            }
            catch (FormatException ex)
            {
                _errorInfo = ex.Message;
                return null;
            }
        }

        /// <summary>
        /// Evaluates a compiled formula with the parameters last set.
        /// </summary>
        public object Execute(Expression exp)
        {
            ExpressionTree tree = exp.tree;
            if (tree.LeftTree == null)
            {
                return Evaluate(tree.TreeExpress).Value;
            }
            if (ToBool(Evaluate(tree.TreeExpress)))
            {
                return Evaluate(tree.LeftTree.TreeExpress).Value;
            }
            return tree.RightTree == null ? string.Empty : Evaluate(tree.RightTree.TreeExpress).Value;
        }

        #region reading

        private static bool IsKeyword(SingleExpress token, string keyword)
        {
            return token.Expresssign == ExpressSign.Param && token.Express == keyword;
        }

        private static int FindKeyword(List<SingleExpress> tokens, string keyword, int start)
        {
            int depth = 0;
            for (int i = start; i < tokens.Count; i++)
            {
                string text = tokens[i].Expresssign == ExpressSign.Brackets ? tokens[i].Express : null;
                depth += text == "(" || text == "{" ? 1 : text == ")" || text == "}" ? -1 : 0;
                if (depth == 0 && IsKeyword(tokens[i], keyword))
                {
                    return i;
                }
            }
            return -1;
        }

        private static ExpressionTree Branch(List<SingleExpress> tokens)
        {
            if (tokens.Count >= 2 && tokens[0].Express == "{" && tokens[tokens.Count - 1].Express == "}")
            {
                tokens = tokens.GetRange(1, tokens.Count - 2);
            }
            return new ExpressionTree { TreeExpress = ToPostfix(tokens) };
        }

        private static List<SingleExpress> Tokenize(string text)
        {
            List<SingleExpress> tokens = new List<SingleExpress>();
            int i = 0;
            while (i < text.Length)
            {
                char c = text[i];
                if (char.IsWhiteSpace(c))
                {
                    i++;
                }
                else if (char.IsLetter(c) || c == '_')
                {
                    int start = i;
                    while (i < text.Length && (char.IsLetterOrDigit(text[i]) || text[i] == '_'))
                    {
                        i++;
                    }
                    string name = text.Substring(start, i - start);
                    int open = i;
                    while (open < text.Length && char.IsWhiteSpace(text[open]))
                    {
                        open++;
                    }
                    if (Functions.Contains(name) && open < text.Length && text[open] == '(')
                    {
                        int close = FindClose(text, open);
                        foreach (string argument in SplitArguments(text.Substring(open + 1, close - open - 1)))
                        {
                            ToPostfix(Tokenize(argument));
                        }
                        name = text.Substring(start, close + 1 - start);
                        i = close + 1;
                    }
                    tokens.Add(new SingleExpress(name, ExpressSign.Param));
                }
                else if (char.IsDigit(c) || (c == '-' && i + 1 < text.Length && char.IsDigit(text[i + 1]) && ExpectsOperand(tokens)))
                {
                    int start = i++;
                    while (i < text.Length && (char.IsDigit(text[i]) || text[i] == '.'))
                    {
                        i++;
                    }
                    string number = text.Substring(start, i - start);
                    double check;
                    if (!double.TryParse(number, NumberStyles.Float, CultureInfo.InvariantCulture, out check))
                    {
                        throw new FormatException("数字格式错误：" + number);
                    }
                    tokens.Add(new SingleExpress(number, ExpressSign.Value));
                }
                else if (c == '"')
                {
                    int close = text.IndexOf('"', i + 1);
                    if (close < 0)
                    {
                        throw new FormatException("字符串缺少结束的引号");
                    }
                    tokens.Add(new SingleExpress(text.Substring(i, close + 1 - i), ExpressSign.Value));
                    i = close + 1;
                }
                else if (i + 1 < text.Length && SingleExpress.IsOperator(text.Substring(i, 2)))
                {
                    tokens.Add(new SingleExpress(text.Substring(i, 2), ExpressSign.Operator));
                    i += 2;
                }
                else if (SingleExpress.IsOperator(c.ToString()))
                {
                    tokens.Add(new SingleExpress(c.ToString(), ExpressSign.Operator));
                    i++;
                }
                else if ("(){}".IndexOf(c) >= 0)
                {
                    tokens.Add(new SingleExpress(c.ToString(), ExpressSign.Brackets));
                    i++;
                }
                else
                {
                    throw new FormatException(string.Format("无法识别的字符 '{0}'", c));
                }
            }
            return tokens;
        }

        private static bool ExpectsOperand(List<SingleExpress> tokens)
        {
            if (tokens.Count == 0)
            {
                return true;
            }
            SingleExpress last = tokens[tokens.Count - 1];
            return last.Expresssign == ExpressSign.Operator || (last.Expresssign == ExpressSign.Brackets && (last.Express == "(" || last.Express == "{"))
                || Keywords.Any(k => IsKeyword(last, k));
        }

        /// <summary>
        /// The index of the bracket that closes the one at open, outside quoted texts.
        /// </summary>
        private static int FindClose(string text, int open)
        {
            int depth = 0;
            bool quoted = false;
            for (int i = open; i < text.Length; i++)
            {
                if (text[i] == '"')
                {
                    quoted = !quoted;
                }
                else if (!quoted && text[i] == '(')
                {
                    depth++;
                }
                else if (!quoted && text[i] == ')' && --depth == 0)
                {
                    return i;
                }
            }
            throw new FormatException("括号不匹配：" + text.Substring(open));
        }

        private static List<string> SplitArguments(string text)
        {
            List<string> arguments = new List<string>();
            int depth = 0;
            bool quoted = false;
            int start = 0;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                quoted ^= c == '"';
                depth += quoted ? 0 : c == '(' ? 1 : c == ')' ? -1 : 0;
                if (!quoted && depth == 0 && c == ',')
                {
                    arguments.Add(text.Substring(start, i - start));
                    start = i + 1;
                }
            }
            arguments.Add(text.Substring(start));
            return arguments;
        }

        /// <summary>
        /// Operands are pushed, an operator follows its two operands; ends with ValueWithMath.
        /// </summary>
        private static List<SingleExpress> ToPostfix(List<SingleExpress> tokens)
        {
            List<SingleExpress> output = new List<SingleExpress>();
            Stack<SingleExpress> stack = new Stack<SingleExpress>();
            bool expectOperand = true;
            foreach (SingleExpress token in tokens)
            {
                if (Keywords.Any(k => IsKeyword(token, k)))
                {
                    throw new FormatException("if、then、else 的位置错误");
                }
                if (token.Expresssign == ExpressSign.Param || token.Expresssign == ExpressSign.Value)
                {
                    if (!expectOperand)
                    {
                        throw new FormatException("缺少运算符：" + token.Express);
                    }
                    output.Add(token);
                    expectOperand = false;
                }
                else if (token.Expresssign == ExpressSign.Operator)
                {
                    if (expectOperand)
                    {
                        throw new FormatException("运算符缺少操作数：" + token.Express);
                    }
                    while (stack.Count > 0 && stack.Peek().Expresssign == ExpressSign.Operator && Precedence[stack.Peek().Op] >= Precedence[token.Op])
                    {
                        output.Add(stack.Pop());
                    }
                    stack.Push(token);
                    expectOperand = true;
                }
                else if (token.Express == "(" && expectOperand)
                {
                    stack.Push(token);
                }
                else if (token.Express == ")" && !expectOperand)
                {
                    while (stack.Count > 0 && stack.Peek().Express != "(")
                    {
                        output.Add(stack.Pop());
                    }
                    if (stack.Count == 0)
                    {
                        throw new FormatException("括号不匹配");
                    }
                    stack.Pop();
                }
                else
                {
                    throw new FormatException("括号的位置错误：" + token.Express);
                }
            }
            if (expectOperand)
            {
                throw new FormatException(tokens.Count == 0 ? "表达式为空" : "运算符缺少操作数");
            }
            while (stack.Count > 0)
            {
                SingleExpress token = stack.Pop();
                if (token.Expresssign == ExpressSign.Brackets)
                {
                    throw new FormatException("括号不匹配");
                }
                output.Add(token);
            }
            output.Add(new SingleExpress(string.Empty, ExpressSign.ValueWithMath));
            return output;
        }

        #endregion

        #region evaluation

        /// <summary>
        /// A value on the evaluation stack. Exact: compared without tolerance, as the generated code
        /// compares a Param operand that holds a text parameter (one whose value is no number).
        /// FromParameter: a parameter's text, a number where it reads as one.
        /// </summary>
        private class Operand
        {
            public object Value;
            public bool Exact;
            public bool FromParameter;
        }

        private Operand Evaluate(List<SingleExpress> items)
        {
            Stack<Operand> stack = new Stack<Operand>();
            foreach (SingleExpress item in items)
            {
                switch (item.Expresssign)
                {
                    case ExpressSign.Param:
                        bool call = item.Express.Contains("(");
                        stack.Push(new Operand
                        {
                            Value = call ? Call(item.Express) : Parameter(item.Express),
                            Exact = _parameters.Any(p => item.Express.Contains(p.Key) && !double.TryParse(p.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out _)),
                            FromParameter = !call
                        });
                        break;
                    case ExpressSign.Value:
                        stack.Push(new Operand { Value = Literal(item.Express) });
                        break;
                    case ExpressSign.Operator:
                        Operand right = stack.Pop();
                        Operand left = stack.Pop();
                        stack.Push(new Operand { Value = Apply(item.Op, left, right) });
                        break;
                    case ExpressSign.ValueWithMath:
                        return stack.Pop();
                }
            }
            return stack.Pop();
        }

        private string Parameter(string name)
        {
            string value;
            if (!_parameters.TryGetValue(name, out value))
            {
                throw new KeyNotFoundException(string.Format("参数{0}没有值", name));
            }
            return value;
        }

        private static object Literal(string text)
        {
            if (text.StartsWith("\""))
            {
                return text.Substring(1, text.Length - 2);
            }
            if (text.Contains("."))
            {
                return double.Parse(text, CultureInfo.InvariantCulture);
            }
            return long.Parse(text, CultureInfo.InvariantCulture);
        }

        private object Apply(Operate op, Operand left, Operand right)
        {
            double a, b;
            bool numbers = TryNumber(left, out a) & TryNumber(right, out b);
            bool exact = left.Exact || right.Exact;
            switch (op)
            {
                case Operate.Plus:
                    return numbers ? Arithmetic(op, left, right, a, b) : Text(left) + Text(right);
                case Operate.Subtract:
                case Operate.multiplication:
                case Operate.division:
                    return Arithmetic(op, left, right, Number(left), Number(right));
                case Operate.Equal:
                    return numbers ? (exact ? a == b : Math.Abs(a - b) < Tolerance) : Text(left) == Text(right);
                case Operate.NotEqual:
                    return numbers ? (exact ? a != b : Math.Abs(a - b) > Tolerance) : Text(left) != Text(right);
                case Operate.Less:
                    return exact ? Number(left) < Number(right) : Number(left) - Number(right) < -Tolerance;
                case Operate.More:
                    return exact ? Number(left) > Number(right) : Number(left) - Number(right) > Tolerance;
                case Operate.LeftEqual:
                    return exact ? Number(left) <= Number(right) : Number(left) - Number(right) <= Tolerance;
                case Operate.RightEqual:
                    return exact ? Number(left) >= Number(right) : Number(left) - Number(right) >= -Tolerance;
                case Operate.And:
                    return ToBool(left) && ToBool(right);
                default:
                    return ToBool(left) || ToBool(right);
            }
        }

        /// <summary>
        /// Whole-number literals keep integer arithmetic, as in C#.
        /// </summary>
        private static object Arithmetic(Operate op, Operand left, Operand right, double a, double b)
        {
            if (left.Value is long && right.Value is long)
            {
                long x = (long)left.Value, y = (long)right.Value;
                switch (op)
                {
                    case Operate.Plus: return x + y;
                    case Operate.Subtract: return x - y;
                    case Operate.multiplication: return x * y;
                    default: return x / y;
                }
            }
            switch (op)
            {
                case Operate.Plus: return a + b;
                case Operate.Subtract: return a - b;
                case Operate.multiplication: return a * b;
                default: return a / b;
            }
        }

        private static bool TryNumber(Operand operand, out double number)
        {
            number = 0;
            if (operand.Value is double || operand.Value is long)
            {
                number = Convert.ToDouble(operand.Value);
                return true;
            }
            return operand.FromParameter && double.TryParse((string)operand.Value, NumberStyles.Float, CultureInfo.InvariantCulture, out number);
        }

        private static double Number(Operand operand)
        {
            double number;
            if (!TryNumber(operand, out number))
            {
                throw new FormatException(string.Format("{0}不是数字", Text(operand)));
            }
            return number;
        }

        private static string Text(Operand operand)
        {
            return Convert.ToString(operand.Value);
        }

        private static bool ToBool(Operand operand)
        {
            if (operand.Value is bool)
            {
                return (bool)operand.Value;
            }
            return bool.Parse(Text(operand));
        }

        /// <summary>
        /// The functions that FormulaCSTemplate gives the generated class, acting as they do there.
        /// </summary>
        private object Call(string express)
        {
            int open = express.IndexOf('(');
            string name = express.Substring(0, open).Trim();
            List<Operand> args = SplitArguments(express.Substring(open + 1, express.Length - open - 2))
                .Select(argument => Evaluate(ToPostfix(Tokenize(argument)))).ToList();
            switch (name)
            {
                case "max":
                    return args.Select(Number).Aggregate(args.Count > 0 ? Number(args[0]) : 0d, Math.Max);
                case "min":
                    return args.Select(Number).Aggregate(args.Count > 0 ? Number(args[0]) : 0d, Math.Min);
                case "abs":
                    return Math.Abs(Number(args[0]));
                case "subs":
                    {
                        string text = Text(args[0]);
                        int start = (int)Number(args[1]);
                        int length = (int)Number(args[2]);
                        return text.Length >= start && text.Length >= start + length - 1 ? text.Substring(start - 1, length) : string.Empty;
                    }
                case "isletter":
                    {
                        string text = Text(args[0]);
                        int index = (int)Number(args[1]) - 1;
                        return text.Length > index && index >= 0 && char.IsLetter(text[index]) && text[index] < 128 ? "1" : "0";
                    }
                case "dqdm52tonumber":
                    {
                        string text = Text(args[0]);
                        int result = 0;
                        if (text.Length >= 6)
                        {
                            int.TryParse(text.Substring(4, 2), out result);
                        }
                        return (double)result;
                    }
                default:
                    return args.Skip(1).Count(a => Text(a) == Text(args[0])).ToString();
            }
        }

        #endregion
    }
}
