// Stand-in for the outside services that the library's clients call, on 127.0.0.1
// (http://127.0.0.1:5080 unless --urls says otherwise). State is kept in memory and
// every answer is computed from the requests:
//   /al           Albania's fiscalisation service (ALFiscalAPI)
//   /me           Montenegro's fiscal service (MEFiscalAPI)
//   /swinto-auth  Swinto's sign-in server (SwintoAPI), for the one client that Swinto:ClientId and Swinto:ClientSecret name
//   /swinto       Swinto's QR payment server (SwintoAPI)
// and, beside them, an SMTP server (the SmtpServer package) on 127.0.0.1 and Smtp:Port (default 2525)
// for Email, which keeps and prints each message it receives.
using System.Buffers;
using System.Net;
using System.Text;
using System.Text.Json.Nodes;
using SmtpServer;
using SmtpServer.Protocol;
using SmtpServer.Storage;

StandIns.Build(args).Run();

public static class StandIns
{
    private class AlDevice
    {
        public bool Open;
        public readonly Dictionary<string, JsonObject> Invoices = new();
    }

    private class MeCard
    {
        public double Cash;
        public readonly Dictionary<string, JsonObject> Sales = new();
    }

    public static WebApplication Build(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        builder.Services.AddSingleton<ReceivedMail>();
        builder.Services.AddHostedService<SmtpStandIn>();
        var app = builder.Build();
        var state = new object();

        var alDevices = new Dictionary<string, AlDevice>();
        var alUsers = new Dictionary<string, AlDevice>();
        var al = app.MapGroup("/al");
        al.AddEndpointFilter(async (context, next) => Bearer(context.HttpContext) == "" ? Results.Unauthorized() : await next(context));
        al.MapPost("/on-boarding/fiscal-device", (JsonObject device) =>
        {
            if (string.IsNullOrWhiteSpace((string)device["pin"]))
                return Results.Ok(new { status = false, message = "The device's pin is required." });
            var fiscalTcrCode = NewKey()[..10];
            lock (state) alDevices[fiscalTcrCode] = new AlDevice();
            return Results.Ok(new { status = true, data = new { device = new { fiscalTcrCode } } });
        });
        al.MapPost("/on-boarding/user", (JsonObject user) =>
        {
            var token = NewKey();
            lock (state)
            {
                if (!alDevices.TryGetValue((string)user["fiscal_tcr_code"] ?? "", out var device))
                    return Results.Ok(new { status = false, message = "No fiscal device has that code." });
                alUsers[token] = device;
            }
            return Results.Ok(new { status = true, data = new { user = new { token, name = (string)user["name"], username = (string)user["username"] } } });
        });
        al.MapPost("/cash-register/open-balance", (HttpContext http, JsonObject balance) => ForToken(alUsers, http, device =>
        {
            if (device.Open)
                return Results.Conflict();
            device.Open = true;
            return Results.Ok(new { status = true, data = new { balance = (double)balance["initialDeposit"] } });
        }));
        al.MapPost("/cash-register/close-balance", (HttpContext http) => ForToken(alUsers, http, device =>
        {
            if (!device.Open)
                return Results.Conflict();
            device.Open = false;
            return Results.Ok(new { status = true });
        }));
        al.MapPost("/invoice/cash", (HttpContext http, JsonObject invoice) => ForToken(alUsers, http, device =>
        {
            if (!device.Open)
                return Results.Conflict();
            invoice["fiscalNumber"] = $"{device.Invoices.Count + 1}/{DateTime.Now.Year}";
            invoice["cancelled"] = false;
            device.Invoices[(string)invoice["internalId"]] = invoice;
            return AlInvoice(invoice);
        }));
        al.MapPost("/invoice/details/{internalId}", (HttpContext http, string internalId) => ForToken(alUsers, http, device =>
            device.Invoices.TryGetValue(internalId, out var invoice) ? AlInvoice(invoice) : Results.NotFound()));
        al.MapPost("/invoice/cancel-by-internal-id/{internalId}", (HttpContext http, string internalId) => ForToken(alUsers, http, device =>
        {
            if (!device.Invoices.TryGetValue(internalId, out var invoice))
                return Results.NotFound();
            if ((bool)invoice["cancelled"])
                return Results.Conflict();
            invoice["cancelled"] = true;
            return AlInvoice(invoice);
        }));

        var meCards = new Dictionary<string, MeCard>();
        var meTokens = new Dictionary<string, MeCard>();
        var me = app.MapGroup("/me");
        me.MapPost("/card-login", (JsonObject login) =>
        {
            var code = (string)login["code"];
            if (string.IsNullOrWhiteSpace(code))
                return Results.Unauthorized();
            var api_token = NewKey();
            lock (state)
            {
                if (!meCards.TryGetValue(code, out var card))
                    meCards[code] = card = new MeCard();
                meTokens[api_token] = card;
            }
            return Results.Ok(new { api_token });
        });
        me.MapPost("/cash", (HttpContext http, JsonObject cash) => ForToken(meTokens, http, card =>
        {
            var amount = (double)cash["amount"];
            card.Cash += (bool?)cash["reverse"] == true ? -amount : amount;
            return Results.Ok(new { balance = card.Cash });
        }));
        me.MapPost("/sell", (HttpContext http, JsonObject sale) => ForToken(meTokens, http, card =>
        {
            if (card.Cash <= 0)
                return Results.StatusCode(StatusCodes.Status412PreconditionFailed);
            var invoiceNumber = $"{DateTime.Now.Year}-{card.Sales.Count + 1}";
            sale["invoice_number"] = invoiceNumber;
            card.Sales[invoiceNumber] = sale;
            return Results.Ok(sale);
        }));
        me.MapGet("/sell/{invoiceNumber}", (HttpContext http, string invoiceNumber) => ForToken(meTokens, http, card =>
            card.Sales.TryGetValue(invoiceNumber, out var sale) ? Results.Ok(sale) : Results.NotFound()));

        var swintoTokens = new HashSet<string>();
        var swintoTransactions = new Dictionary<string, JsonObject>();
        app.MapPost("/swinto-auth/oauth/token", (JsonObject client) =>
        {
            if ((string)client["client_id"] != app.Configuration["Swinto:ClientId"] || (string)client["client_secret"] != app.Configuration["Swinto:ClientSecret"])
                return Results.Unauthorized();
            var access_token = NewKey();
            lock (state) swintoTokens.Add(access_token);
            return Results.Ok(new { access_token, token_type = "Bearer", expires_in = 3600 });
        });
        var swinto = app.MapGroup("/swinto");
        swinto.AddEndpointFilter(async (context, next) =>
        {
            var authorization = context.HttpContext.Request.Headers.Authorization.ToString();
            var token = authorization.StartsWith("Bearer ") ? authorization[7..] : authorization;
            lock (state)
                if (!swintoTokens.Contains(token))
                    return Results.Unauthorized();
            return await next(context);
        });
        swinto.MapPost("/payment/qr", (JsonObject payment) =>
        {
            var transactionKey = NewKey();
            var transaction = new JsonObject
            {
                ["transactionKey"] = transactionKey,
                ["amount"] = payment["amount"]?.DeepClone(),
                ["currencyCode"] = payment["currencyCode"]?.DeepClone(),
                ["status"] = "PENDING",
                ["qr"] = "swinto://pay/" + transactionKey
            };
            lock (state) swintoTransactions[transactionKey] = transaction;
            return Results.Json(transaction, statusCode: StatusCodes.Status201Created);
        });
        swinto.MapGet("/transaction/{transactionKey}", (string transactionKey) =>
        {
            lock (state)
                return swintoTransactions.TryGetValue(transactionKey, out var transaction) ? Results.Ok(transaction) : Results.NotFound();
        });

        return app;

        IResult ForToken<T>(Dictionary<string, T> holders, HttpContext http, Func<T, IResult> call)
        {
            lock (state)
                return holders.TryGetValue(Bearer(http), out var holder) ? call(holder) : Results.Unauthorized();
        }
    }

    private static string Bearer(HttpContext http)
    {
        var authorization = http.Request.Headers.Authorization.ToString();
        return authorization.StartsWith("Bearer ") ? authorization[7..].Trim() : "";
    }

    private static string NewKey() => Guid.NewGuid().ToString("N");

    private static IResult AlInvoice(JsonObject invoice) => Results.Ok(new { status = true, data = new { invoice } });
}

public record Mail(string[] Recipients, string Message);

public class ReceivedMail : MessageStore
{
    public List<Mail> Messages { get; } = new();

    public override Task<SmtpResponse> SaveAsync(ISessionContext context, IMessageTransaction transaction, ReadOnlySequence<byte> buffer, CancellationToken cancellationToken)
    {
        var mail = new Mail(transaction.To.Select(to => to.User + "@" + to.Host).ToArray(), Encoding.UTF8.GetString(buffer));
        lock (Messages) Messages.Add(mail);
        Console.WriteLine($"E-mail to {string.Join(", ", mail.Recipients)}:\n{mail.Message}");
        return Task.FromResult(SmtpResponse.Ok);
    }
}

public class SmtpStandIn(ReceivedMail store, IConfiguration configuration) : IHostedService
{
    private readonly CancellationTokenSource stopping = new();
    private Task running;

    public Task StartAsync(CancellationToken cancellationToken)
    {
        var options = new SmtpServerOptionsBuilder()
            .ServerName("127.0.0.1")
            .Endpoint(endpoint => endpoint.Endpoint(new IPEndPoint(IPAddress.Loopback, configuration.GetValue("Smtp:Port", 2525))))
            .Build();
        var services = new SmtpServer.ComponentModel.ServiceProvider();
        services.Add(store);
        running = new SmtpServer.SmtpServer(options, services).StartAsync(stopping.Token);
        return Task.CompletedTask;
    }

    public Task StopAsync(CancellationToken cancellationToken)
    {
        stopping.Cancel();
        return running;
    }
}
