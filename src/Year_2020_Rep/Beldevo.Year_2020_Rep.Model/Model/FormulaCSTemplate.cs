/*
 * Supplies the text pieces and names used to generate a yearly C# class of formula methods.
 * FormulaDal.SaveCs writes TemplateStrStart, then the formulas' FormulaRun code, then
 * TemplateStrEnd, which together produce one FormulaCSRun class. The dll and cs file names and the
 * namespace read UserContext.Instance.CurrentYear when the type is initialized. From then on they
 * stay fixed, and later changes to CurrentYear are not picked up.
 */
using Beldevo.Year_2020_Rep.Configuration;
using System;

namespace Beldevo.Model
{
    public class FormulaCSTemplate
    {
        /// <summary>
        /// With CurrentYear 2020 this gives "Beldevo.Year_2020_Rep.Run.FormulaCSRun.dll".
        /// CsFileName below follows the same pattern with a .cs extension.
        /// </summary>
        public static string DllFileName = string.Format("Beldevo.Year_{0}_Rep.Run.FormulaCSRun.dll", UserContext.Instance.CurrentYear);
        public static string CsFileName = string.Format("Beldevo.Year_{0}_Rep.Run.FormulaCSRun.cs", UserContext.Instance.CurrentYear);

        /// <summary>
        /// Builds the name of a generated method: GetMethodName("12") returns "Formula12" and
        /// GetMethodName("12", "a") returns "Formula12a". A null or empty second argument gives the
        /// short form, while a null FormulaID throws NullReferenceException from ToString.
        /// </summary>
        public static string GetMethodName(string FormulaID, string ModelFormulaItemStrID = null)
        {
            if (string.IsNullOrEmpty(ModelFormulaItemStrID))
            {
                return "Formula" + FormulaID.ToString();
            }
            else
            {
                return "Formula" + FormulaID.ToString() + ModelFormulaItemStrID;
            }

        }
        /// <summary>
        /// Opens the generated source with using directives, a Run namespace that embeds the
        /// current year, and the FormulaCSRun class deriving from MarshalByRefObject. The class
        /// brace is left open, so formula methods appended after this text become members of the
        /// class. TemplateStrEnd must follow to close both the class and the namespace.
        /// </summary>
        public static string TemplateStrStart = 
            @"
using System;
using System.Collections.Generic;
using System.Text;

namespace Beldevo.Year_"+ UserContext.Instance.CurrentYear.ToString() + @"_Rep.Run
{
    public class FormulaCSRun : MarshalByRefObject
    {";

        /// <summary>
        /// Helpers the formula code can call. max and min (double and long) start from the first
        /// element and scan the rest, returning 0 for an empty array. subs uses a 1-based start, so
        /// subs("ABCDEF", 2, 3) gives "BCD", and it returns an empty string when the range does not
        /// fit. dqdm52tonumber parses characters 5–6, so "12345678" gives 56, and otherwise returns
        /// 0. compare and at return, as a string, how many arguments equal source. isletter returns
        /// "1" if the 1-based position holds an ASCII letter, else "0".
        /// </summary>
        public static string TemplateStrEnd = @"
        private double max(params double[] nums)
        {
            double result = 0;
            if (nums != null && nums.Length > 0)
            {
                result = nums[0];
            }
            foreach (var item in nums)
            {
                if (item > result)
                {
                    result = item;
                }
            }
            return result;
        }

        private double abs(double num)
        {
            double result = 0;
            result = Math.Abs(num);
            return result;
        }

        private double min(params double[] nums)
        {
            double result = 0;
            if (nums != null && nums.Length > 0)
            {
                result = nums[0];
            }
            foreach (var item in nums)
            {
                if (item < result)
                {
                    result = item;
                }
            }
            return result;
        }
        private long max(params long[] nums)
        {
            long result = 0;
            if (nums != null && nums.Length > 0)
            {
                result = nums[0];
            }
            foreach (var item in nums)
            {
                if (item > result)
                {
                    result = item;
                }
            }
            return result;
        }

        private long abs(long num)
        {
            long result = 0;
            result = Math.Abs(num);
            return result;
        }

        private long min(params long[] nums)
        {
            long result = 0;
            if (nums != null && nums.Length > 0)
            {
                result = nums[0];
            }
            foreach (var item in nums)
            {
                if (item < result)
                {
                    result = item;
                }
            }
            return result;
        }
        private string subs(string str, int start, int length)
        {
            string result = string.Empty;
            if (str != null && str.Length >= start && str.Length >= start + length - 1)
            {
                result = str.Substring(start - 1, length);
            }
            return result;
        }
        public int dqdm52tonumber(string str)
        {
            int result = 0;
            try
            {
                int start = 5; int length = 2;
                string Substr = string.Empty;
                if (str != null && str.Length >= start && str.Length >= start + length - 1)
                {
                    Substr = str.Substring(start - 1, length);
                }
                int.TryParse(Substr,out result);
            }
            catch (Exception)
            {
            }
            return result;
        }
        private string compare(string source, params string[] strs)
        {
            string result ;
            int count = 0;
            foreach (var item in strs)
            {
                if (item == source)
                {
                    count++;
                }
            }
            result = count.ToString();
            return result;
        }
        private string at(string source, params string[] strs)
        {
            return compare(source, strs);
        }
        private string isletter(string source, int index)
        {
            string result;
            int count = 0;
            index = index - 1;
            if (source.Length > index && index>=0)
            {
                char c = source[index];
                if (c >= 'A' && c <= 'Z')
                {
                    count++;
                }
                if (c >= 'a' && c <= 'z')
                {
                    count++;
                }
            }
            result = count.ToString();
            return result;
        }
    }
}";
    }
}
