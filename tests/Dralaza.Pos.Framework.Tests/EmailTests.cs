using Dralaza.Pos.Framework.Utils;

namespace Dralaza.Pos.Framework.Tests;

public class EmailTests : IClassFixture<StandInServers>
{
    private readonly StandInServers servers;

    public EmailTests(StandInServers servers)
    {
        this.servers = servers;
        // xUnit builds the class for each test, so these variables are set before every Send;
        // SmtpPort was fixed when the fixture was created.
        Environment.SetEnvironmentVariable("SMTP_HOST", "127.0.0.1");
        Environment.SetEnvironmentVariable("SMTP_PORT", servers.SmtpPort.ToString());
    }

    [Fact]
    public void Send_delivers_each_HTML_message_to_the_SMTP_server()
    {
        Email.Send("first@shop.example", "<p>Receipt one</p>", "Receipt 1");
        Email.Send("second@shop.example", "<p>Receipt two</p>", "Receipt 2");

        // Assert.Collection needs exactly these two messages in this order, which holds because
        // the fixture is made once for this class and the class has this single test.
        Assert.Collection(servers.Mail.Messages,
            first =>
            {
                Assert.Equal(new[] { "first@shop.example" }, first.Recipients);
                Assert.Contains("Subject: Receipt 1", first.Message);
                Assert.Contains("Content-Type: text/html", first.Message);
                Assert.Contains("<p>Receipt one</p>", first.Message);
            },
            second =>
            {
                Assert.Equal(new[] { "second@shop.example" }, second.Recipients);
                Assert.Contains("Subject: Receipt 2", second.Message);
                Assert.Contains("<p>Receipt two</p>", second.Message);
            });
    }
}
