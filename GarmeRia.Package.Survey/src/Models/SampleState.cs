namespace GarmeRia.Package.Survey.Models
{
    /// <summary>
    /// Whether a poll has respondents left to call.
    /// </summary>
    public enum SampleState
    {
        NotAvailable,
        Available,
        Depleted,
        DepletedRemote,
        ManualInput
    }
}
