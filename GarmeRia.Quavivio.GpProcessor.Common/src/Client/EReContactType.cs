namespace GarmeRia.Quavivio.GpProcessor.Common.Client
{
    /// <summary>
    /// The kind of re-contact. Callback and Reconnect are other spellings of CallBack and ReConnect.
    /// </summary>
    public enum EReContactType
    {
        CallBack = 0,
        Callback = CallBack,
        Appointment = 1,
        ReConnect = 2,
        Reconnect = ReConnect,
        NoContact = 3,
        ScheduledCallback = 4,
        CompleteInterview = 5,
        IncompleteInterview = 6,
        CALL_ATTEMPT = 7,
        SCREENER_END = 8
    }
}
