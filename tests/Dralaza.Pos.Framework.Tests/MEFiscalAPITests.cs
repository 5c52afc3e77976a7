using Dralaza.Pos.Framework.Helpers;
using Newtonsoft.Json.Linq;

namespace Dralaza.Pos.Framework.Tests;

public class MEFiscalAPITests : IClassFixture<StandInServers>
{
    private readonly string baseUrl;
    private readonly MEFiscalAPI api = MEFiscalAPI.Instance(false);
    private readonly string card = Guid.NewGuid().ToString();

    public MEFiscalAPITests(StandInServers servers)
    {
        baseUrl = servers.Url + "/me";
    }

    [Fact]
    public void CardLogin_and_DepositCASH_log_in_without_a_key_and_again_on_401()
    {
        Assert.False(string.IsNullOrEmpty(api.CardLogin(baseUrl, card)));
        Assert.Null(api.CardLogin(baseUrl, ""));

        Assert.True(api.DepositCASH(baseUrl, card, null, 50));
        // A null key or a stale key still succeeds, because the client logs in with the card
        // again.
        Assert.True(api.DepositCASH(baseUrl, card, "stale-key", 50));
    }

    [Fact]
    public void Sell_before_any_deposit_throws()
    {
        var ex = Assert.Throws<Exception>(() => api.Sell(baseUrl, card, null, new { total = 10 }));
        Assert.Equal("Desposit CASH First!", ex.Message);
    }

    [Fact]
    public async Task Sell_then_Check_find_the_same_invoice()
    {
        var key = api.CardLogin(baseUrl, card);
        api.DepositCASH(baseUrl, card, key, 100);

        var sale = (JObject)api.Sell(baseUrl, card, "stale-key", new { total = 10 });
        var check = await api.Check(baseUrl, card, key, (string)sale["invoice_number"]);

        Assert.Equal(10, (int)sale["total"]);
        Assert.Equal((string)sale["invoice_number"], (string)check["invoice_number"]);
        Assert.Null(await api.Check(baseUrl, card, key, "none"));
    }
}
