/*
 * Enum of four user events in declared order, with LOGGED as zero.
 */
namespace DataSql
{
    public enum eUserEventAction { LOGGED, IN_PROJECT, IN_SPACE, LOGOUT}
}
