/*
 * Runs each formula through the manager's two evaluation paths on one parsed Expression.
 * CheckFormula parses the text and gives null plus a message when it cannot. RunFormula evaluates
 * the Expression against a name-to-text value map. RunCSFormula evaluates it for a formula item
 * whose cells map the parameters. Each theory row feeds both paths and requires the same text
 * result. A missing parameter must be named in the thrown message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Beldevo.Model;
using Beldevo.Year_2020_Rep.Formula.Service;
using RulesEngine;
using Xunit;
using static FormulaService.Tests.TestData;

namespace FormulaService.Tests
{
    public class FormulaCheckAndRunTests
    {
        private readonly JTableFormulaManager _manager = EmptyLibrary();

        private readonly Dictionary<string, string> _noValues = new Dictionary<string, string>();

        /// <summary>
        /// The rows cover operator precedence with logical operators, the built-in numeric and text
        /// functions, and if/then/else with braced branches. A pass means a non-null Expression and
        /// an exactly empty message.
        /// </summary>
        [Theory]
        [InlineData("(a + b) * c - d / e > 1 && a < 2 || a >= 1 && b <= 2 && a == b && a != c")]
        [InlineData("max(a, b) - abs(-2) >= min(c, 1) && subs(dwdm,1,2) == \"11\" && compare(xxlbdm,\"411\",\"412\") == \"1\"")]
        [InlineData("if a > b then {a - b} else {b - a}")]
        public void CheckFormulaAcceptsEveryForm(string formula)
        {
            string msg;

            Assert.NotNull(_manager.CheckFormula(formula, out msg, _noValues));
            Assert.Equal("", msg);
        }

        /// <summary>
        /// Each row is broken in a different way: a trailing operator, an unclosed bracket, an
        /// unknown operator, an if without then, and blank text.
        /// </summary>
        [Theory]
        [InlineData("a + ")]
        [InlineData("(a + b")]
        [InlineData("a # b")]
        [InlineData("if a > b a")]
        [InlineData(" ")]
        public void CheckFormulaReportsABrokenFormula(string formula)
        {
            string msg;

            Assert.Null(_manager.CheckFormula(formula, out msg, _noValues));
            Assert.NotEmpty(msg);
        }

        /// <summary>
        /// The 1.000001 rows require a difference of 0.000001 to count as equal, so a - b == 0 is
        /// True and a - b &gt; 0 is False, while a difference of 0.1 does not count. 2*3 + 1/4 -
        /// 7/2 = 6 + 0.25 - 3.5 = 3.25, so division is not integer division. max(2,5,-1)=5 plus
        /// min(2,5)=2 plus abs(-1-5)=6 gives 13. An if without else whose condition fails yields
        /// "".
        /// </summary>
        [Theory]
        [InlineData("a + b == c", "a=1,b=2,c=3", "True")]
        [InlineData("a + b == c", "a=1,b=2,c=4", "False")]
        [InlineData("a - b == 0", "a=1.000001,b=1,c=0", "True")]
        [InlineData("a - b == 0", "a=1.1,b=1,c=0", "False")]
        [InlineData("a - b > 0 || c - b < 0", "a=1.000001,b=1,c=0.999999", "False")]
        [InlineData("a == b && a <= b", "a=1.000001,b=1,c=0", "True")]
        [InlineData("a * b + c / 4 - 7 / 2", "a=2,b=3,c=1", "3.25")]
        [InlineData("if a > b then a - b else b - a", "a=2,b=5,c=0", "3")]
        [InlineData("if a > b then a - b", "a=2,b=5,c=0", "")]
        [InlineData("max(a, b, c) + min(a, b) + abs(c - b)", "a=2,b=5,c=-1", "13")]
        [InlineData("max(a, b) + max(-2, -5)", "a=-2,b=-5,c=0", "-4")]
        public void RunFormulaAgreesWithTheCompiledFormula(string formula, string values, string expected)
        {
            // Values turns "name=value" strings into the parameter map. Every row supplies a, b
            // and c, matching the item's three cells.
            Dictionary<string, string> parameters = Values(values.Split(','));
            ModelFormulaItem item = NewFormula("t1", formula, Cell("a", "j1_1", "a"), Cell("b", "j1_1", "b"), Cell("c", "j1_1", "c"));
            string msg;
            Expression exp = _manager.CheckFormula(formula, out msg, parameters);

            // The RunFormula result is compared through ToString, so booleans appear as
            // "True"/"False", the same text that RunCSFormula returns.
            Assert.Equal(expected, _manager.RunFormula(exp, parameters).ToString());
            Assert.Equal(expected, _manager.RunCSFormula(exp, parameters, item));
        }

        /// <summary>
        /// Both parameters here are text values with no table cell. In each row the two paths must
        /// agree on the same boolean text.
        /// </summary>
        [Theory]
        [InlineData("subs(dwdm,1,2) == \"12\" || dwdm == \"110101\"", "False")]
        [InlineData("dqdm52tonumber(dwdm) + 1 == 2 && isletter(xxlbdm, 1) == \"1\" && at(\"b\", xxlbdm, \"b\") == \"2\"", "True")]
        public void RunCSFormulaTakesTextParameters(string formula, string expected)
        {
            // dwdm is the text "110101001" and xxlbdm is "b". The first row expects dwdm not to
            // equal "110101", so a prefix is not enough for a match.
            Dictionary<string, string> parameters = Values("dwdm=110101001", "xxlbdm=b");
            ModelFormulaItem item = NewFormula("t2", formula, Code("dwdm"), Code("xxlbdm"));
            string msg;
            Expression exp = _manager.CheckFormula(formula, out msg, parameters);

            Assert.Equal(expected, _manager.RunCSFormula(exp, parameters, item));
            Assert.Equal(expected, _manager.RunFormula(exp, parameters).ToString());
        }

        [Fact]
        public void RunFormulaNamesAMissingParameter()
        {
            string msg;
            // CheckFormula gets no values, so parsing succeeds without zz. The failure only comes
            // when RunFormula is given a map that has a but not zz.
            Expression exp = _manager.CheckFormula("a + zz > 1", out msg, _noValues);

            Exception ex = Assert.ThrowsAny<Exception>(() => _manager.RunFormula(exp, Values("a=1")));
            Assert.Contains("zz", ex.Message);
        }
    }
}
