/*
 * Enums describing billing: transaction state, cash-out channel, transaction and payment types,
 * and kinds of fee. None of them sets explicit values, so each member's number is its position,
 * starting at 0.
 */
namespace CATI.Core.Models
{
    public enum BillingState
    {
        Pending,
        Complete,
        Failed,
        Held,
        Credit,
        RejectedCredit
    }

    public enum BillingCashOutMode
    {
        BankTransfer,
        Airtime,
        MobileMoney,
        PayPal
    }

    public enum BillingTransactionType
    {
        Cashout,
        Credit
    }

    public enum BillingPaymentType
    {
        CostPerComplete,
        DailyRate,
        BonusRate,
        BankTransfer,
        ManualUpload
    }

    public enum BillingTransactionFeeType
    {
        Tax,
        TransactionFee
    }
}
