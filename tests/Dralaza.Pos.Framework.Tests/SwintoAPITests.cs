using Dralaza.Pos.Framework.Helpers;
using Newtonsoft.Json.Linq;

namespace Dralaza.Pos.Framework.Tests;

public class SwintoAPITests : IClassFixture<StandInServers>
{
    private readonly StandInServers servers;

    public SwintoAPITests(StandInServers servers)
    {
        this.servers = servers;
    }

    private SwintoAPI Client(string secret)
    {
        return SwintoAPI.Instance(StandInServers.SwintoClientId, SwintoAPI.Instance().encrypt(secret), servers.Url + "/swinto", servers.Url + "/swinto-auth");
    }

    [Fact]
    public void A_QR_payment_is_requested_and_its_transaction_read()
    {
        var client = Client(StandInServers.SwintoClientSecret);
        var items = new List<Tuple<string, double, double, double, Guid>> { Tuple.Create("3800000000001", 2.0, 5.0, 0.1, Guid.NewGuid()) };

        var payment = client.createPaymenRequest("A-17", Guid.NewGuid(), 9, items);
        var transactionKey = (string)JObject.Parse(payment.Item2)["transactionKey"];
        var transaction = client.getTransactionDetails(transactionKey);

        Assert.False(string.IsNullOrEmpty(payment.Item1));
        Assert.Equal(900, (int)JObject.Parse(payment.Item2)["amount"]);
        Assert.Equal(payment.Item1, transaction.Item1);
        Assert.Equal("PENDING", (string)JObject.Parse(transaction.Item2)["status"]);
        Assert.Null(client.getTransactionDetails("none").Item2);
    }

    [Fact]
    public void A_wrong_secret_gives_no_payment()
    {
        // With the wrong secret the sign-in server answers 401, and both items of the result are
        // null.
        var payment = Client("wrong-secret").createPaymenRequest("A-18", Guid.NewGuid(), 9, null);

        Assert.Null(payment.Item1);
        Assert.Null(payment.Item2);
    }
}
