// Working replacement of the retail API gateway that the BravaTec plugin (036) calls at its Base_Url:
// loyalty customers (retail/customer/v1/customers?mobileNumber=|emailId=), loyalty transactions
// (jalrilix-group/reward/v1/loyalty-transactions, with a token from .../authorizations), Blue Wallets
// (jalrilix-group/payments/v1/wallets: token from POST .../authorizations, balances by phone, PIN-checked
// redemptions and their reversal by DELETE) and prepaid gift cards (.../prepaid-cards/{n}/balances,
// PUT .../redemptions with status "redeem" or "reverseredeem"; a card is known by its PIN or by the
// barcode scanned from it, sent as cardTrackingId). Every request must carry Basic credentials
// till:till-secret; wallet and loyalty calls also the token (X-Access-Token) issued for them.
// A refusal answers {"messages":[{"status":"E","code":..,"message":..}]} with the texts the plugin matches.
// Seeded: guest 971500000001 (Amal Haddad, amal@example.com) with wallet W-1001 (PIN 1234, 200.00),
// guest 971500000002 (Omar Saleh, no e-mail, no wallet); gift card 4000123412341234 (PIN 5555, 100.00,
// barcode 040000012034012034012034).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace RemoteServices
{
    [Service("bravatec")]
    public class BravaTecService : RemoteService
    {
        public const string BasicUser = "till", BasicPassword = "till-secret", WalletUser = "wallet-user", WalletPassword = "wallet-pass";
        private const string Payments = "/jalrilix-group/payments/v1/";

        public class Customer { public string Id, FirstName, LastName, Phone, Email; }
        public class Wallet { public string Id, Phone, Pin, Status = "ACTIVE"; public decimal Balance; }
        public class GiftCard { public string Number, Pin, Barcode; public decimal Balance; }
        public class Redemption { public string Account, ApprovalCode, Key; public int Batch; public decimal Amount; public bool Reversed; }

        public List<Customer> Customers { get; } = new List<Customer>
        {
            new Customer { Id = "C-1", FirstName = "Amal", LastName = "Haddad", Phone = "971500000001", Email = "amal@example.com" },
            new Customer { Id = "C-2", FirstName = "Omar", LastName = "Saleh", Phone = "971500000002" },
        };
        public List<Wallet> Wallets { get; } = new List<Wallet> { new Wallet { Id = "W-1001", Phone = "971500000001", Pin = "1234", Balance = 200m } };
        public List<GiftCard> GiftCards { get; } = new List<GiftCard> { new GiftCard { Number = "4000123412341234", Pin = "5555", Balance = 100m, Barcode = "040000012034012034012034" } };
        public List<Redemption> Redemptions { get; } = new List<Redemption>();
        /// <summary>Loyalty transactions received, as sent ("regular" sales, "return"s).</summary>
        public List<JObject> LoyaltyTransactions { get; } = new List<JObject>();
        private readonly HashSet<string> _walletTokens = new HashSet<string>(), _loyaltyTokens = new HashSet<string>();
        private int _batch = 100;

        private static Response Refuse(string message, int code = 400)
            => Response.Json(new { messages = new[] { new { status = "E", code, message } } }, code);

        public override Response Handle(Request r)
        {
            var basic = "Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes(BasicUser + ":" + BasicPassword));
            if (!r.Headers.TryGetValue("Authorization", out var auth) || auth != basic) return Refuse("Invalid credentials.", 401);
            r.Headers.TryGetValue("X-Access-Token", out var token);
            var path = r.Path;

            if (path == "/retail/customer/v1/customers" && r.Method == "GET")
            {
                var found = Customers.Where(c => r.Query.TryGetValue("mobileNumber", out var phone) ? c.Phone == phone
                    : r.Query.TryGetValue("emailId", out var email) && string.Equals(c.Email, email, StringComparison.OrdinalIgnoreCase)).ToList();
                if (found.Count == 0) return Refuse("Customer not found.", 404);
                return Response.Json(new
                {
                    customerDetails = found.Select(c => new
                    {
                        customerId = c.Id, customerFirstName = c.FirstName, customerLastName = c.LastName, contactNumber = c.Phone, emailId = c.Email,
                        loyaltyDetails = new[] { new { loyaltyPoints = 0, currentSlab = "Base" } }
                    })
                });
            }

            if (path == "/jalrilix-group/reward/v1/loyalty-transactions/authorizations" && r.Method == "GET")
                return Response.Json(new { authToken = Issue(_loyaltyTokens), ttlSeconds = 3600 });

            if (path == "/jalrilix-group/reward/v1/loyalty-transactions" && r.Method == "POST")
            {
                if (token == null || !_loyaltyTokens.Contains(token)) return Refuse("Invalid access token.", 401);
                var body = r.Json;
                if (!(body["loyalty-transactions"] is JArray list) || list.Count == 0) return Refuse("No loyalty transactions.");
                foreach (JObject t in list) LoyaltyTransactions.Add(t);
                return Response.Json(new { messages = new[] { new { status = "S", code = 200, message = "Transactions saved." } } });
            }

            if (path == Payments + "wallets/authorizations" && r.Method == "POST")
            {
                var body = r.Json;
                if ((string)body["userName"] != WalletUser || (string)body["password"] != WalletPassword) return Refuse("Invalid wallet user or password.", 401);
                return Response.Json(new { postAuthorizationResponses = new { authToken = Issue(_walletTokens), ttlSeconds = 3600, batchId = _batch } });
            }

            if (!path.StartsWith(Payments)) return null;
            if (token == null || !_walletTokens.Contains(token)) return Refuse("Invalid access token.", 401);
            var parts = path.Substring(Payments.Length).Split('/');

            if (parts.Length == 1 && parts[0] == "wallets" && r.Method == "GET")
            {
                r.Query.TryGetValue("customerPhoneNumber", out var phone);
                return Response.Json(new
                {
                    wallets = Wallets.Where(w => w.Phone == phone).Select(w => new { id = w.Id, walletStatus = w.Status, walletBalance = w.Balance, walletHolderName = phone })
                });
            }

            if (parts.Length == 3 && parts[0] == "wallets" && parts[2] == "redemptions")
            {
                var wallet = Wallets.FirstOrDefault(w => w.Id == parts[1]);
                var body = r.Json;
                if (r.Method == "POST")
                {
                    if (wallet == null || (string)body["walletPin"] != wallet.Pin) return Refuse("Either Wallet Number or Wallet Pin is Incorrect.");
                    var amount = (decimal)body["redeemAmount"];
                    if (amount <= 0 || amount > wallet.Balance) return Refuse("Insufficient wallet balance.");
                    wallet.Balance -= amount;
                    var redemption = Redeem(wallet.Id, amount, (string)body["transactionKey"]);
                    return Response.Json(new
                    {
                        redemptions = new
                        {
                            walletNumber = wallet.Id, walletBalance = wallet.Balance, invoiceNumber = (string)body["invoiceNumber"], redeemedAmount = amount,
                            currentBatchNumber = redemption.Batch, approvalCode = redemption.ApprovalCode, transactionType = "REDEEM"
                        }
                    });
                }
                if (r.Method == "DELETE")
                {
                    var original = Redemptions.FirstOrDefault(x => x.Account == parts[1] && x.ApprovalCode == (string)body["originalApprovalCode"]
                                                                  && x.Batch == (int?)body["originalBatchNumber"]);
                    if (wallet == null || original == null) return Refuse("Original transaction not found.");
                    if (original.Reversed) return Refuse("Transaction already cancelled.");
                    original.Reversed = true;
                    wallet.Balance += original.Amount;
                    return Response.Json(new
                    {
                        status = "Success",
                        redemptions = new { walletNumber = wallet.Id, walletBalance = wallet.Balance, redeemedAmount = original.Amount, currentBatchNumber = _batch, transactionType = "CANCEL" }
                    });
                }
            }

            if (parts.Length == 3 && parts[0] == "prepaid-cards")
            {
                var body = r.Json;
                var card = GiftCards.FirstOrDefault(c => c.Number == parts[1]);
                var pin = (string)body["cardPin"];
                var tracking = (string)body["cardTrackingId"];
                if (parts[2] == "balances" && r.Method == "POST")
                {
                    if (card == null || !(pin != null ? pin == card.Pin : tracking == card.Barcode)) return Refuse("Either Card Number or Card Pin is Incorrect.");
                    return Response.Json(new { prepaidCardDetails = Details(card) });
                }
                if (parts[2] == "redemptions" && r.Method == "PUT")
                {
                    var amount = (decimal)body["amount"];
                    if ((string)body["status"] == "redeem")
                    {
                        if (card == null || !(pin != null ? pin == card.Pin : tracking == card.Barcode)) return Refuse("Either Card Number or Card Pin is Incorrect.");
                        if (amount <= 0 || amount > card.Balance) return Refuse("Insufficient card balance.");
                        card.Balance -= amount;
                        var redemption = Redeem(card.Number, amount, (string)body["invoiceNumber"]);
                        var details = Details(card);
                        details["approvalCode"] = redemption.ApprovalCode;
                        details["currentBatchNumber"] = redemption.Batch;
                        details["transactionType"] = "redeem";
                        return Response.Json(new { prepaidCardDetails = details });
                    }
                    if ((string)body["status"] == "reverseredeem")
                    {
                        var original = Redemptions.FirstOrDefault(x => x.Account == parts[1] && x.ApprovalCode == (string)body["originalApprovalCode"]
                                                                      && x.Batch.ToString() == (string)body["originalBatchNumber"]);
                        if (card == null || original == null) return Refuse("Original transaction not found.");
                        if (original.Reversed) return Refuse("Transaction already cancelled.");
                        original.Reversed = true;
                        card.Balance += original.Amount;
                        var details = Details(card);
                        details["transactionType"] = "reverseredeem";
                        return Response.Json(new { prepaidCardDetails = details });
                    }
                }
            }
            return null;
        }

        private Redemption Redeem(string account, decimal amount, string key)
        {
            var redemption = new Redemption { Account = account, Amount = amount, Key = key, Batch = _batch, ApprovalCode = (Redemptions.Count + 1).ToString("D6") };
            Redemptions.Add(redemption);
            return redemption;
        }

        private static JObject Details(GiftCard card) => new JObject { ["cardNumber"] = card.Number, ["amount"] = card.Balance, ["cardStatus"] = "Active", ["currencySymbol"] = "AED" };
    }
}
