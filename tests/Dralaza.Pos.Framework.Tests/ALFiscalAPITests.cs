using Dralaza.Pos.Framework.Helpers;
using Newtonsoft.Json.Linq;

namespace Dralaza.Pos.Framework.Tests;

public class ALFiscalAPITests : IClassFixture<StandInServers>
{
    private readonly string baseUrl;

    public ALFiscalAPITests(StandInServers servers)
    {
        baseUrl = servers.Url + "/al";
    }

    private JObject CreateUser(string key)
    {
        return JObject.FromObject(ALFiscalAPI.Instance("4.0", false).CreateUser("Ana", $"sdc-1;1234;x;{key}", baseUrl));
    }

    [Fact]
    public void CreateUser_onboards_a_device_and_a_user()
    {
        var user = CreateUser("company-key");
        Assert.True((bool)user["status"]);
        Assert.False(string.IsNullOrEmpty((string)user["token"]));
        Assert.False(string.IsNullOrEmpty((string)user["fiscal_tcr_code"]));

        // An empty last field in the semicolon string gives status false and the "Connection
        // error!" message, not an exception.
        var keyless = CreateUser("");
        Assert.False((bool)keyless["status"]);
        Assert.Equal("Connection error!", (string)keyless["message"]);

        // A fresh Guid as the name lets the log search match only this call, because
        // Logs.Containing reads every log in the shared folder.
        var name = Guid.NewGuid().ToString();
        ALFiscalAPI.Instance("4.0", true).CreateUser(name, "sdc-1;1234;x;company-key", baseUrl);
        Assert.Contains(Logs.Containing(name), log => log.Contains("/on-boarding/fiscal-device") && log.Contains("pin = 1234 }"));
    }

    [Fact]
    public void OpenBalance_and_CloseBalance_answer_false_when_already_done()
    {
        var api = ALFiscalAPI.Instance("4.0", false);
        var key = (string)CreateUser("company-key")["token"];

        Assert.True(api.OpenBalance(baseUrl, key, 100));
        Assert.False(api.OpenBalance(baseUrl, key, 100));
        Assert.True(api.CloseBalance(baseUrl, key));
        Assert.False(api.CloseBalance(baseUrl, key));
        Assert.Null(api.OpenBalance(baseUrl, "unknown-key", 100));
    }

    [Fact]
    public void Invoices_are_created_copied_and_cancelled_and_logged()
    {
        var api = ALFiscalAPI.Instance("4.0", true);
        var key = (string)CreateUser("company-key")["token"];
        var internalId = Guid.NewGuid();
        api.OpenBalance(baseUrl, key, 100);

        JObject created = api.CreateInvoice(baseUrl, key, new { internalId, total = 12.5 });
        JObject copy = api.CreateCopyOfInvoice(baseUrl, key, internalId);
        JObject cancelled = api.CancelInvoice(baseUrl, key, internalId);

        Assert.Equal(internalId.ToString(), (string)created["data"]["invoice"]["internalId"]);
        // The copy reads back the invoice stored under the same internalId, so it carries the
        // fiscalNumber given when the invoice was created.
        Assert.Equal((string)created["data"]["invoice"]["fiscalNumber"], (string)copy["data"]["invoice"]["fiscalNumber"]);
        Assert.Equal(internalId.ToString(), (string)cancelled["data"]["invoice"]["internalId"]);
        Assert.True((bool)cancelled["data"]["invoice"]["cancelled"]);
        Assert.Null(api.CancelInvoice(baseUrl, key, internalId));
        Assert.Contains(Logs.Containing(internalId.ToString()), log => log.Contains($"API URL: {baseUrl}/invoice/cash") && log.Contains("fiscalNumber"));

        api.CloseBalance(baseUrl, key);
        Assert.Null(api.CreateInvoice(baseUrl, key, new { internalId = Guid.NewGuid(), total = 1.0 }));
    }
}
