/*
 * Media kinds are numbered explicitly from one, so zero matches no named member.
 */
namespace DataSql
{
    public enum eMediaType { IMAGE = 1, IMAGE360 = 2, VIDEO = 3, VIDEO360 = 4, AUDIO = 5, AR = 6 }
}
