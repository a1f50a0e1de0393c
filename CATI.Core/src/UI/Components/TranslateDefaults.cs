/*
 * Keeps English texts for bank transfer, earnings transfer, logout and offline messages as public
 * constants; most embed HTML tags and \n breaks, so if shown as plain text the tags would appear
 * literally.
 */
namespace CATI.Core.UI.Components
{
    /// <summary>
    /// Being const, each value is copied into callers at build time, so edits reach other
    /// assemblies only after they rebuild.
    /// </summary>
    public static class TranslateDefaults
    {
        public const string BANK_TRANSFER_DETAILS_HTML = "You can transfer your earnings and receive the amount in your bank account.<br/>\n" +
            "Please ensure that you provide the correct back details as the transfer will otherwise not process and in certain cases can take a number of days before it can be reversed by the bank.<br/>\n" +
            "Please note that Bank Transfers require a transaction fee to be paid to the bank. Due to the transaction fee being higher than our other Transfer modes; we will only allow higher amounts to be transferred.<br/>\n" +
            "Please note that a bank transfer can take a number of days to process and therefore you will not immediately see the amount in your account.";

        public const string BANK_TRANSFER_SAVE_INFO = "Would you like to save you Bank Details for future transfer transactions?<br/>\n" +
            "<i>*The next time you select Bank Transfer to transfer your balance, you will not need to input all your bank details again.</i><br/>\n" +
            "You can still proceed with your transfer if you precss Decline, but it will mean that you have to fill in all your details again the next time you would like to make a transfer.";

        /// <summary>
        /// Unlike its neighbours this text has no markup, so it can be shown as plain text.
        /// </summary>
        public const string CATI_OFFLINE_DESC = "You need to be online to sync your progress, make sure your Earning History is up to day, and to Transfer Funds.";

        public const string LOGOUT_MSG_HTML = "<strong>Are you sure you want to logout?</strong><br />\n" +
                "Please note that if you have been working offline, some of the <strong>un-synced data</strong> will be erased from this device once you logout.<br />\n" +
                "To sync entries, please press \"Sync Now\"<br />\n" +
                "Do you want to continue with logging out?<br />Press \"Logout\"";

        public const string TRANSFER_EARNINGS_DESC_HTML = "You can transfer your earnings directly from the application in a <b>secure environment</b>.<br/>\n" +
                                "Your transactions are encrypted. Please note that once you have completed a transfer, you WILL NOT be able to reverse/un-do the action.<br/>\n<b>Please follow the instructions and ensure you are providing the correct information.</b>";

        /// <summary>
        /// #METHOD_NAME#, #AMOUNT# and #CURRENCY# are placeholder tokens that show as-is unless the
        /// caller replaces them, for example #AMOUNT# #CURRENCY# becoming 12.50 EUR.
        /// </summary>
        public const string DIALOG_CONFIRM_TRANSFER_TOP_HTML = "You have selected to use #METHOD_NAME# to transfer the below:<br/>"
                                        + "<br/>Amount (Gross): <b>#AMOUNT# #CURRENCY#</b><<br/>"
                                        + "<br/>The below deductions are applicable to your transfer amount.";

        /// <summary>
        /// A literal % follows #TAX_PERCENT#, so the replacement should be a bare number: 5 gives
        /// 5%, while passing 5% would give 5%%.
        /// </summary>
        public const string DIALOG_CONFIRM_TRANSFER_BOTTOM_MESSAGE = "*Contoso isrequired by law to deduct #TAX_PERCENT#% of your earnings due to taxes. The deducted tax amount will be submitted by Contoso to your local tax authorities.";
    }
}
