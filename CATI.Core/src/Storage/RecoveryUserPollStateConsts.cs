/*
 * Names the userpollstate_recovery table and its columns; unlike the other constant classes here,
 * the class itself is internal.
 */
namespace CATI.Core.Storage
{
    internal static class RecoveryUserPollStateConsts
    {
        internal const string TABLE_NAME = "userpollstate_recovery";

        internal const string COLUMN_ID = "id";
        internal const string USER_POLL_STATE_ID = "userpollstateid";
        internal const string FILENAME = "filename";
        internal const string FILEPATH = "filepath";
        /// <summary>
        /// The column string ends in _utc, though the constant name does not.
        /// </summary>
        internal const string RECOVERED_ON = "recovered_on_utc";
    }
}
