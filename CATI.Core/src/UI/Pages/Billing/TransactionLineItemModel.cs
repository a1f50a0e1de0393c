namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// One line of a transaction's details: a fee or tax with its formatted amount.
    /// </summary>
    public class TransactionLineItemModel : ITransactionLineItemModel
    {
        /// <summary>
        /// Takes the line's label and formatted amount.
        /// </summary>
        public TransactionLineItemModel(string title, string data)
        {
            Title = title;
            Data = data;
        }

        /// <summary>The label, e.g. the fee's description.</summary>
        public string Title { get; }

        /// <summary>The formatted amount.</summary>
        public string Data { get; }
    }
}
