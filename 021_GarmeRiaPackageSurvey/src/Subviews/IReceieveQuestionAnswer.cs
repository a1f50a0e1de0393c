namespace GarmeRia.Package.Survey.Subviews
{
    /// <summary>
    /// Marks the page controller that receives the answers of the survey's question subviews
    /// (the interview page controller).
    /// </summary>
    public interface IReceieveQuestionAnswer
    {
    }
}
