using System.Net;
using System.Net.Sockets;
using Dralaza.Pos.Framework.Exceptions;
using Dralaza.Pos.Framework.Helpers;

namespace Dralaza.Pos.Framework.Tests;

public class RestAPITests : IClassFixture<StandInServers>
{
    private readonly string meUrl;

    public RestAPITests(StandInServers servers)
    {
        meUrl = servers.Url + "/me";
    }

    [Fact]
    public async Task Result_in_MEFiscalAPI_form_gives_the_response_on_2xx_and_the_error_otherwise()
    {
        var ok = await RestAPI.Instance(false).Result(baseUrl: meUrl, endPoint: "/card-login", method: "POST", body: new { code = "card" });
        var refused = await RestAPI.Instance(false).Result(baseUrl: meUrl, endPoint: "/card-login", method: "POST", body: new { code = "" });

        Assert.Equal(200, ok.StatusCode);
        Assert.Contains("api_token", (string)ok.Response);
        Assert.Null(ok.Error);
        // The empty code is refused with 401, and Result then fills Error and leaves Response
        // null.
        Assert.Equal(401, refused.StatusCode);
        Assert.Null(refused.Response);
        Assert.NotNull(refused.Error);
    }

    [Fact]
    public void FileLogger_writes_a_new_log_file_in_application_data()
    {
        var url = "http://127.0.0.1/logged/" + Guid.NewGuid();

        // A fixed request time lets the exact formatted time be checked, and the Guid in the URL
        // lets Assert.Single find only this log.
        FileLogger.Instance().Log(url, "POST", "{\"a\":1}", "{\"b\":2}", new DateTime(2026, 1, 2, 3, 4, 5), DateTime.Now);

        var log = Assert.Single(Logs.Containing(url));
        Assert.Contains("Request Time: 2026-01-02 03:04:05", log);
        Assert.Contains("Method: POST", log);
        Assert.Contains("Request Body: {\"a\":1}", log);
        Assert.Contains("Response Body: {\"b\":2}", log);
    }

    [Fact]
    public async Task Result_answers_500_with_the_error_when_the_host_is_unreachable()
    {
        // Nothing listens on a freshly freed port, so the connection is refused and Result answers
        // 500 with that error rather than throwing.
        var response = await RestAPI.Instance(false).Result($"http://127.0.0.1:{StandInServers.FreePort()}", "/anything", "GET", null, null);

        Assert.Equal(500, response.StatusCode);
        Assert.Null(response.Response);
        Assert.Contains("refused", response.Error.ToString(), StringComparison.OrdinalIgnoreCase);
    }

    [Fact]
    public async Task Result_throws_when_no_answer_comes_in_30_seconds()
    {
        // The listener is started but never accepts or answers, so the connection opens but no
        // reply comes. This test therefore lasts at least the 30 seconds named in its title.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;

        var ex = await Assert.ThrowsAsync<DralazaGeneralException>(() => RestAPI.Instance(false).Result($"http://127.0.0.1:{port}", "/silent", "GET", null, null));

        Assert.StartsWith("Request timed out!", ex.Message);
        listener.Stop();
    }
}
