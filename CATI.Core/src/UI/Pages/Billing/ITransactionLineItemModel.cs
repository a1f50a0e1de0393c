/*
 * Exposes a read-only Title and Data string pair, with no setters.
 */
namespace CATI.Core.UI.Pages.Billing
{
    public interface ITransactionLineItemModel
    {
        string Title { get; }
        string Data { get; }
    }
}
