using System;
using CATI.Core.Models;
using Xunit;

namespace CATI.Tests.UI
{
    /// <summary>
    /// The transfer-funds method select refuses a cash-out method inside its waiting interval
    /// after the last cash-out.
    /// </summary>
    public class CashOutTimeWindowTests
    {
        [Fact]
        public void MethodIsBlockedOnlyInsideItsIntervalSinceTheLastCashOut()
        {
            var lastYesterday = new BillingCashOutMethod { LastCashoutDateUtc = DateTime.UtcNow.AddDays(-1), CashoutDaysInterval = 7 };
            var lastLongAgo = new BillingCashOutMethod { LastCashoutDateUtc = DateTime.UtcNow.AddDays(-8), CashoutDaysInterval = 7 };
            var neverCashedOut = new BillingCashOutMethod { CashoutDaysInterval = 7 };

            Assert.True(lastYesterday.CashoutTimeBlocked);
            Assert.False(lastLongAgo.CashoutTimeBlocked);
            Assert.False(neverCashedOut.CashoutTimeBlocked);
        }
    }
}
