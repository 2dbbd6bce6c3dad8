/*
 * Shared strings for formula handling: the cell-name format and keywords that MappingCellHelper
 * parses, separator characters, and two keyword lists. The fields are static but not readonly, so
 * assigning one changes it for all users.
 */
namespace Beldevo.Model
{
    public class FormulaCommentString
    {
        public static string CellNameFormat = "{0}_{1}_{2}";


        public static string All = "all";
        public static string J = "j";
        public static string Sourcelsgxdm = "sourcelsgxdm";
        public static string Sourcedqdm = "sourcedqdm";
        public static char DbTableNameJionStr = '&';
        public static char CELLFieldJionStr = ',';
        /// <summary>
        /// Each getter builds a new array on every call, so a caller may change the returned array
        /// freely.
        /// </summary>
        public static string[] ExpressionDmStr
        {
            get
            {
                var strs = new string[] { "dwdm", "dqdm", "lsgxdm", "xxlbdm", "cxfldm", "phx", "mzxx" };
                return strs;
            }
        }

        public static string[] ExpressionStr
        {
            get
            {
                var strs = new string[] { "if", "then", "else", " +", "-", "*", "/", ">", "<", ">=", "<=", "==", "!=", "(", ")","{","}","&&","||","max()","min()", "subs()", "compare()","isletter()"};
                return strs;
            }
        }
    }
}
