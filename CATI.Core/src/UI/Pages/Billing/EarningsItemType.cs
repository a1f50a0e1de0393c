/*
 * Kinds of earnings list rows; None is zero, the default value.
 */
namespace CATI.Core.UI.Pages.Billing
{
    public enum EarningsItemType
    {
        None,
        TitleHeader,
        SectionHeader,
        DateHeader,
        CreditItem,
        CashOutItem
    }
}
