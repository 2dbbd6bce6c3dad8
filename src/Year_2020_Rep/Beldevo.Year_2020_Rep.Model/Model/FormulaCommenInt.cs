/*
 * Groups named integer constants: split states, parameter types and run types valued 1 to 3, plus
 * row and column indexes 0 and 1.
 */
namespace Beldevo.Model
{
    public class FormulaCommenInt
    {
        public const int SplitState1 = 1;
        public const int SplitState2 = 2;
        public const int SplitState3 = 3;
        public const int ParamType1 = 1;
        public const int ParamType2 = 2;
        public const int ParamType3 = 3;
        public const int RunType1 = 1;
        public const int RunType2 = 2;
        public const int RunType3 = 3;
        public const int RowIndex = 0;
        public const int ColumIndex = 1;  
    }
}
