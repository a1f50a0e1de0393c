using System;
using System.Collections.Generic;
using System.Net.Http;
using CATI.Core.Models;
using CATI.Tests.Support;
using Xunit;
using CatiFont = CATI.Core.Resources.Fonts.CATI.Font;

namespace CATI.Tests.Billing
{
    /// <summary>
    /// Earnings: the Billing tab shows the interviewer's balance and transactions; a bank transfer
    /// is confirmed with the user's password, an amount above the balance can't be chosen, and the
    /// cash-out lowers the balance on the server and on the earnings page, after which the balance
    /// is below the method's minimum; new bank details, or a saved account number edited, are saved on
    /// the server with the cash-out.
    /// Each test has its own server: a cash-out changes the balance.
    /// </summary>
    [Collection(DeviceCollection.Name)]
    public class EarningsTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(60);

        /// <summary>
        /// Logs in as the seeded interviewer, opens the bank transfer's details form (the saved
        /// account number masked), optionally edits the account number, and taps Transfer.
        /// </summary>
        private static void OpenBankTransfer(DeviceHost host, string newAccountNumber = null)
        {
            AppSession.LogIn(host, "amina@example.org", "amina-pass-1");
            host.Tap(CatiFont.MenuItemBilling);
            host.WaitFor("790.00 KES", Wait);
            host.Tap("Transfer Funds");
            host.WaitFor("Bank transfer", Wait);
            host.Tap("Bank transfer");
            host.WaitFor("Please note that a bank transfer", Wait);
            host.Tap("Transfer Funds");
            host.WaitFor("{Account Number} ********", Wait);
            if (newAccountNumber != null)
            {
                host.Tap("Edit");
                host.Type("Account Number", newAccountNumber);
                host.Tap("Confirm");
                host.WaitFor("[ Transfer ]", Wait);
            }

            host.Tap("Transfer");
            host.WaitFor("Verify User Details", Wait);
        }

        /// <summary>
        /// Verifies the user, accepts the entered account that the confirmation names, saves the
        /// details and cashes out the amount offered first.
        /// </summary>
        private static void CashOutToTheEnteredAccount(DeviceHost host, string email, string password, string accountNumber)
        {
            host.Type("Username (e.g. user@mail.com)", email);
            host.Type("Password", password);
            host.Tap("Continue");
            host.WaitFor($"proceed with the entered account '{accountNumber}'", Wait);
            host.Tap("Accept");
            host.WaitFor("Would you like to save your Bank Details", Wait);
            host.Tap("Accept");
            host.WaitFor("Select Amount", Wait);
            host.Tap("Continue");
            host.WaitFor("Transaction Breakdown", Wait);
            host.Tap("Accept");
            host.WaitFor("Your tranfer is being processed", Wait);
        }

        /// <summary>
        /// A transaction read again replaces its own row in the earnings lists, found by equality:
        /// two transactions of the same time and state with neighbouring ids are different rows.
        /// </summary>
        [Fact]
        public void TransactionsOfTheSameTimeAndStateAreTwoRows()
        {
            var time = new DateTime(2026, 11, 2, 10, 0, 0, DateTimeKind.Utc);
            var second = new BillingTransaction { Id = 2, ModifiedDate = time, State = BillingState.Complete };
            var third = new BillingTransaction { Id = 3, ModifiedDate = time, State = BillingState.Complete };

            Assert.False(second == third);
            Assert.Equal(1, new List<BillingTransaction> { second, third }.IndexOf(new BillingTransaction { Id = 3, ModifiedDate = time, State = BillingState.Complete }));
        }

        [Fact]
        public void InterviewerCashesOutAndTheBalanceIsLowered()
        {
            using var server = new ServerFixture();
            using (var host = new DeviceHost(server))
            {
                OpenBankTransfer(host);
                host.Type("Username (e.g. user@mail.com)", "amina@example.org");
                host.Type("Password", "amina-pass-1");
                host.Tap("Continue");
                host.WaitFor("Accept Account", Wait);
                host.Tap("Accept");

                host.WaitFor("Select Amount", Wait);
                host.Tap("500 KES Bank Transfer");
                host.WaitFor("1000 KES Bank Transfer", Wait);
                host.Tap("1000 KES Bank Transfer");
                Assert.Contains("- 1000 KES Bank Transfer", host.Screen());
                host.Tap("500 KES Bank Transfer");
                host.Tap("Continue");
                Assert.Contains("450 KES", host.WaitFor("Transaction Breakdown", Wait));
                host.Tap("Accept");
                host.WaitFor("Your tranfer is being processed", Wait);
                host.Tap("My Earnings");

                Assert.Contains("-450.00 KES", host.WaitFor("290.00 KES", Wait));
                host.Tap("Transfer Funds");
                host.WaitFor("Your balance is below the minimum amount of this transfer method.", Wait);
            }

            Assert.Equal(290, AppSession.Ask(server, "amina@example.org", "amina-pass-1", HttpMethod.Get, "api/interviewerbilling/balance").GetProperty("totalEffectiveBalance").GetDouble());
        }

        [Fact]
        public void NewBankDetailsAreSavedWithTheCashOut()
        {
            using var server = new ServerFixture();
            using (var host = new DeviceHost(server))
            {
                AppSession.LogIn(host, "brian@example.org", "brian-pass-2");
                host.Tap(CatiFont.MenuItemBilling);
                host.WaitFor("1,000.00 KES", Wait);
                host.Tap("Transfer Funds");
                host.WaitFor("Bank transfer", Wait);
                host.Tap("Bank transfer");
                host.WaitFor("Please note that a bank transfer", Wait);
                host.Tap("Transfer Funds");
                host.WaitFor("[ Confirm ]", Wait);
                host.Type("Account Name", "Brian Mwangi");
                host.Type("Account Number", "0722000111");
                host.Tap("Currency");
                host.WaitFor("- KES", Wait);
                host.Tap("KES");
                host.Tap("Confirm");
                host.WaitFor("[ Transfer ]", Wait);
                host.Tap("Transfer");
                host.WaitFor("Verify User Details", Wait);
                CashOutToTheEnteredAccount(host, "brian@example.org", "brian-pass-2", "0722000111");
            }

            var saved = AppSession.Ask(server, "brian@example.org", "brian-pass-2", HttpMethod.Get, "api/interviewerbilling/bankdetails");
            Assert.Equal("0722000111", saved[0].GetProperty("EncAccountNumber").GetString());
        }

        [Fact]
        public void AnEditedAccountNumberIsConfirmedAndSavedWithTheCashOut()
        {
            using var server = new ServerFixture();
            using (var host = new DeviceHost(server))
            {
                OpenBankTransfer(host, "0711222333");
                CashOutToTheEnteredAccount(host, "amina@example.org", "amina-pass-1", "0711222333");
            }

            var saved = AppSession.Ask(server, "amina@example.org", "amina-pass-1", HttpMethod.Get, "api/interviewerbilling/bankdetails");
            Assert.Equal("0711222333", saved[0].GetProperty("EncAccountNumber").GetString());
        }

        [Fact]
        public void AnotherUsersEmailAndAWrongPasswordAreRefused()
        {
            using var server = new ServerFixture();
            using (var host = new DeviceHost(server))
            {
                OpenBankTransfer(host);
                host.Type("Username (e.g. user@mail.com)", "brian@example.org");
                host.Type("Password", "brian-pass-2");
                host.Tap("Continue");
                host.WaitFor("The email entered does not match the current user.", Wait);

                host.Type("Username (e.g. user@mail.com)", "amina@example.org");
                host.Type("Password", "not-her-password");
                host.Tap("Continue");
                var screen = host.WaitFor("Network Error", Wait);
                Assert.DoesNotContain("Accept Account", screen);
            }

            Assert.Equal(790, AppSession.Ask(server, "amina@example.org", "amina-pass-1", HttpMethod.Get, "api/interviewerbilling/balance").GetProperty("totalEffectiveBalance").GetDouble());
        }
    }
}
