// Stand-in for the app's backend: interviewer billing (balance, transactions, cash-out methods, bank details, tax id, cash-out).
using System.Text.Json.Nodes;

namespace CATI.Server
{
    /// <summary>
    /// Billing routes. The balance is worked out from the user's transactions: credits add, cash-outs (amount plus
    /// fees), completed or pending, take off. A price point's value is what a cash-out takes from the balance, fees
    /// included.
    /// </summary>
    public static class BillingApi
    {
        /// <summary>Maps the REST routes.</summary>
        public static void Map(RouteGroupBuilder api, Store store)
        {
            const string Root = "api/interviewerbilling/";
            api.MapGet(Root + "balance", (HttpContext c) => PollsApi.Locked(store, () => Results.Ok(Balance(store, Program.Me(c)))));
            api.MapGet(Root + "transactions", (HttpContext c, int? page, int? pageSize) =>
                PollsApi.Locked(store, () => Results.Ok(Paged(Mine(store, Program.Me(c)).Where(t => Store.Str(t, "state") != "Pending"), page, pageSize))));
            api.MapGet(Root + "pendingtransactions", (HttpContext c, int? page, int? pageSize) =>
                PollsApi.Locked(store, () => Results.Ok(Paged(Mine(store, Program.Me(c)).Where(t => Store.Str(t, "state") == "Pending"), page, pageSize))));
            api.MapGet(Root + "transaction/{id}", (HttpContext c, long id) => PollsApi.Locked(store, () =>
                Mine(store, Program.Me(c)).FirstOrDefault(t => (long)t["id"] == id) is { } t ? Results.Ok(t) : Results.NotFound()));

            api.MapGet(Root + "cashoutmodes", (HttpContext c) => PollsApi.Locked(store, () =>
            {
                var last = Mine(store, Program.Me(c)).FirstOrDefault(t => Store.Str(t, "transactionType") == "Cashout");
                var modes = (JsonArray)store.CashOutModes.DeepClone();
                foreach (var mode in modes)
                {
                    mode["lastCashoutDateUtc"] = last?["createdDateTime"]?.DeepClone();
                }
                return Results.Ok(modes);
            }));

            api.MapGet(Root + "bankdetails", (HttpContext c) => PollsApi.Locked(store, () =>
                Results.Ok(store.BankDetails.Where(b => Store.Str(b, "interviewerId") == Program.Me(c).Id.ToString()))));
            api.MapPost(Root + "savebankdetails", (HttpContext c, JsonObject body) => PollsApi.Locked(store, () => Results.Ok(SaveBank(store, Program.Me(c), body))));

            api.MapPost(Root + "settaxid", (HttpContext c, JsonObject body) => PollsApi.Locked(store, () =>
            {
                Program.Me(c).Profile["taxId"] = Store.Str(body, "taxId");
                return Results.Ok(new { code = 0, message = "Tax id saved" });
            }));

            api.MapPost(Root + "banktransfercashout", (HttpContext c, JsonObject body) => PollsApi.Locked(store, () =>
            {
                var user = Program.Me(c);
                var pointId = Store.Str(body, "pricePointId");
                var mode = store.CashOutModes.FirstOrDefault(m => ((JsonArray)m["pricePoints"]).Any(p => Store.Str((JsonObject)p, "id") == pointId));
                var point = (JsonObject)((JsonArray)mode?["pricePoints"])?.First(p => Store.Str((JsonObject)p, "id") == pointId);
                var bank = body["interviewerBankDetails"] as JsonObject ?? store.BankDetails.FirstOrDefault(b => Store.Str(b, "interviewerId") == user.Id.ToString());
                var balance = Effective(store, user);
                var last = Mine(store, user).FirstOrDefault(t => Store.Str(t, "transactionType") == "Cashout");
                var refusal = point == null ? "Unknown price point"
                    : bank == null ? "Bank details required"
                    : last != null && DateTime.Parse(Store.Str(last, "createdDateTime")).AddDays((int)mode["cashoutDaysInterval"]) > DateTime.UtcNow ? "Cash-out interval not reached"
                    : null;
                var fees = ((JsonArray)point?["fees"])?.Select(f => new JsonObject { ["description"] = Store.Str((JsonObject)f, "name"), ["amount"] = f["value"].DeepClone(), ["feeType"] = "TransactionFee" }).ToList();
                var amount = point == null ? 0 : ((bool?)point["isTotalEffectiveBalance"] == true ? balance : (double)point["value"]) - fees.Sum(f => (double)f["amount"]);
                if (refusal == null && (amount <= 0 || amount + fees.Sum(f => (double)f["amount"]) > balance))
                {
                    refusal = "Insufficient balance";
                }
                if (refusal != null)
                {
                    return Results.BadRequest(new { code = -1, message = refusal });
                }
                if ((bool?)body["acceptSaveBankDetails"] == true && body["interviewerBankDetails"] is JsonObject given)
                {
                    SaveBank(store, user, (JsonObject)given.DeepClone());
                }
                var t = AddTransaction(store, user, new JsonObject
                {
                    ["description"] = "Bank transfer cash-out", ["amount"] = amount, ["state"] = "Pending", ["transactionType"] = "Cashout",
                    ["paymentType"] = "BankTransfer", ["interviewerTransactionFees"] = new JsonArray(fees.ToArray())
                });
                return Results.Ok(new { code = 0, message = "Cash-out requested", metaData = new[] { new { name = "transactionId", value = t["id"].ToString() } } });
            }));
        }

        /// <summary>Adds a transaction for a user (id, currency, dates and fee rows filled in) and returns it.</summary>
        public static JsonObject AddTransaction(Store store, Store.User user, JsonObject t)
        {
            var now = DateTime.UtcNow;
            t["id"] = store.Transactions.Select(x => (long)x["id"]).DefaultIfEmpty(0).Max() + 1;
            t["enumeratorId"] = user.UserId;
            t["currency"] = user.Currency;
            t["createdDateTime"] = now;
            t["modifiedDate"] = now;
            t["interviewerTransactionFees"] ??= new JsonArray();
            foreach (var fee in (JsonArray)t["interviewerTransactionFees"])
            {
                fee["interviewerTransactionId"] = t["id"].DeepClone();
                fee["currency"] = user.Currency;
                fee["state"] = t["state"].DeepClone();
            }
            store.Transactions.Add(t);
            return t;
        }

        /// <summary>The balance of a user, in the app's ResponseBillingBalance fields.</summary>
        public static object Balance(Store store, Store.User user)
        {
            var (earnings, paid, pending) = Figures(store, user);
            var effective = earnings - paid - pending;
            return new
            {
                totalEarnings = earnings, totalCashouts = paid + pending, totalBalance = effective, totalEffectiveBalance = effective,
                pendingCashoutBalance = pending, totalTaxesDue = 0, totalBalanceNet = effective, currency = user.Currency
            };
        }

        /// <summary>What is left to cash out: credits less completed and pending cash-outs.</summary>
        public static double Effective(Store store, Store.User user)
        {
            var (earnings, paid, pending) = Figures(store, user);
            return earnings - paid - pending;
        }

        private static (double Earnings, double Paid, double Pending) Figures(Store store, Store.User user)
        {
            var mine = Mine(store, user).ToList();
            double Sum(string type, params string[] states) => mine.Where(t => Store.Str(t, "transactionType") == type && states.Contains(Store.Str(t, "state")))
                .Sum(t => (double)t["amount"] + (type == "Cashout" ? ((JsonArray)t["interviewerTransactionFees"]).Sum(f => (double)f["amount"]) : 0));
            return (Sum("Credit", "Credit", "Complete"), Sum("Cashout", "Complete"), Sum("Cashout", "Pending", "Held"));
        }

        private static IEnumerable<JsonObject> Mine(Store store, Store.User user) =>
            store.Transactions.Where(t => Store.Str(t, "enumeratorId") == user.UserId).OrderByDescending(t => (long)t["id"]);

        private static object Paged(IEnumerable<JsonObject> items, int? page, int? pageSize)
        {
            var list = items.ToList();
            return new { totalRecords = list.Count, items = Store.Page(list, page ?? 1, pageSize ?? 20), status = new { code = 0, message = "OK" } };
        }

        private static JsonObject SaveBank(Store store, Store.User user, JsonObject details)
        {
            var old = store.BankDetails.FirstOrDefault(b => Store.Str(b, "interviewerId") == user.Id.ToString());
            store.BankDetails.Remove(old);
            details["id"] = old?["id"]?.DeepClone() ?? store.BankDetails.Count + 1;
            details["version"] = (old == null ? 0 : (int)old["version"]) + 1;
            details["interviewerId"] = user.Id;
            details["createdDate"] = old?["createdDate"]?.DeepClone() ?? DateTime.UtcNow;
            details["modifiedDate"] = DateTime.UtcNow;
            store.BankDetails.Add(details);
            return details;
        }
    }
}
