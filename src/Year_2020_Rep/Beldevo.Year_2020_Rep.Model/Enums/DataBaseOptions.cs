/*
 * mysql comes first, so it is the default value of the enum.
 */
namespace Beldevo.Year_2020_Rep.Model.Enums
{
    public enum DataBaseOptions
    {
        mysql,
        sqlserver,
        sqlite
    }
}
