/*
 * Levels of app update, with explicit values rising from None (0) to Critical (3).
 */
namespace CATI.Core.Models
{
    public enum AppUpdateType
    {
        None = 0,
        Optional = 1,
        Forced = 2,
        Critical = 3
    }
}
