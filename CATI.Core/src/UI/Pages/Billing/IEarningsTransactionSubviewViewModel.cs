using CATI.Core.Models;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// An interface that should be implemented by any transaction sub-view that appears when transactions are expanded.
    /// </summary>
    public interface IEarningsTransactionSubviewViewModel
    {
        /// <summary>
        /// Refresh the data displayed by this subview using the given transaction.
        /// </summary>
        void RefreshData(BillingTransaction transaction);
    }
}
