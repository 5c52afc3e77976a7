// The library's example: a point-of-sale run against the stand-ins of stubs/Servers.
using Dralaza.Pos.Framework.Helpers;
using Dralaza.Pos.Framework.Utils;
using Newtonsoft.Json.Linq;

var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";

var al = ALFiscalAPI.Instance("4.0", false);
var alUrl = baseUrl + "/al";
var user = JObject.FromObject(al.CreateUser("Ana", "sdc-1;1234;x;company-key", alUrl));
Console.WriteLine($"AL user: {user}");
// The token from onboarding authorises every later AL call.
var alKey = (string)user["token"];
var invoiceId = Guid.NewGuid();
Console.WriteLine($"AL register opened: {al.OpenBalance(alUrl, alKey, 100)}");
// The same invoiceId is sent as internalId here and then passed to the copy and cancel calls, so
// both refer to the invoice just created.
Console.WriteLine($"AL invoice: {al.CreateInvoice(alUrl, alKey, new { internalId = invoiceId, total = 12.5 })}");
Console.WriteLine($"AL copy: {al.CreateCopyOfInvoice(alUrl, alKey, invoiceId)}");
Console.WriteLine($"AL cancelled: {al.CancelInvoice(alUrl, alKey, invoiceId)}");
Console.WriteLine($"AL register closed: {al.CloseBalance(alUrl, alKey)}");

var me = MEFiscalAPI.Instance(false);
var meUrl = baseUrl + "/me";
var meKey = me.CardLogin(meUrl, "card-1");
Console.WriteLine($"ME api token: {meKey}");
// Cash goes in before the sale, because without a deposit Sell throws, as the ME tests show.
Console.WriteLine($"ME cash deposited: {me.DepositCASH(meUrl, "card-1", meKey, 50)}");
var sale = (JObject)me.Sell(meUrl, "card-1", meKey, new { total = 12.5 });
Console.WriteLine($"ME sale: {sale}");
Console.WriteLine($"ME check: {await me.Check(meUrl, "card-1", meKey, (string)sale["invoice_number"])}");

// Instance takes the client secret in the form made by encrypt on the parameterless instance, as
// the Swinto tests do too.
var secret = SwintoAPI.Instance().encrypt("swinto-stand-in-secret");
var swinto = SwintoAPI.Instance("dralaza-pos", secret, baseUrl + "/swinto", baseUrl + "/swinto-auth");
var payment = swinto.createPaymenRequest("A-1", Guid.NewGuid(), 12.5, null);
Console.WriteLine($"Swinto payment: {payment.Item2}");
// Item2 is JSON text, and the transaction is looked up by the transactionKey it carries.
Console.WriteLine($"Swinto transaction: {swinto.getTransactionDetails((string)JObject.Parse(payment.Item2)["transactionKey"]).Item2}");

// The arguments are the recipient, the HTML body and the subject, in that order.
Email.Send("customer@shop.example", "<h1>Receipt</h1><p>Total: 12.50 EUR</p>", "Your receipt");
Console.WriteLine("E-mail sent to customer@shop.example");
