using Xamarin.Forms;

namespace CATI.Core.UI.Pages.Billing
{
    /// <summary>
    /// Loads the row of one fee in a cash-out's detail panel: a line item showing the fee's title
    /// and amount (an <see cref="ITransactionLineItemModel"/>) in the panel's line-item style.
    /// </summary>
    internal class TransactionFeeItemTemplate
    {
        /// <summary>The elements the template sits in, innermost first.</summary>
        internal object[] parentValues;

        /// <summary>The panel that holds the style resources.</summary>
        internal EarningsTransactionSubviewCashOut root;

        /// <summary>
        /// Builds one fee row bound to the item's Title and Data.
        /// </summary>
        internal object LoadDataTemplate()
        {
            var item = new TransactionLineItem();
            item.Style = (Style)root.Resources["TransLineItemStyle"];
            item.HorizontalOptions = LayoutOptions.Fill;
            item.VerticalOptions = LayoutOptions.Start;
            item.SetBinding(TransactionLineItem.TitleProperty, new Binding(nameof(ITransactionLineItemModel.Title)));
            item.SetBinding(TransactionLineItem.DataProperty, new Binding(nameof(ITransactionLineItemModel.Data)));
            return item;
        }
    }
}
