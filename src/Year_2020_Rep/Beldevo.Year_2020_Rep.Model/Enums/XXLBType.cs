/*
 * The members carry the numeric codes 411 to 416 directly, so casting a stored code gives a named
 * member only within that range.
 */
namespace Beldevo.Year_2020_Rep.Model.Enums
{
    /// <summary>
    /// 拆分学校的学校类别
    /// </summary>
    public enum XXLBType
    {
        quanrizhipeigeng = 411,
        yijiquanrizhipeigeng = 412,
        yijisushilitebie = 413,
        guangbozhipeigeng = 414,
        kongzhipeigeng = 415,
        yijizhipeigeng = 416
    }
}
