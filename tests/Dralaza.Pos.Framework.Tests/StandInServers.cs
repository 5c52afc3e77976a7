using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;

namespace Dralaza.Pos.Framework.Tests;

// stubs/Servers started in-process on free ports on 127.0.0.1, once for each test class that uses it.
public sealed class StandInServers : IAsyncLifetime
{
    public const string SwintoClientId = "test-client";
    public const string SwintoClientSecret = "test-secret";

    private WebApplication app;

    public string Url { get; private set; }

    /// <summary>
    /// The port is chosen when the fixture is constructed, before InitializeAsync, because both the
    /// server options and EmailTests read it.
    /// </summary>
    public int SmtpPort { get; } = FreePort();

    public ReceivedMail Mail => app.Services.GetRequiredService<ReceivedMail>();

    /// <summary>
    /// Binding to port 0 lets the system choose a free port, and stopping the listener releases it
    /// for the caller to use.
    /// </summary>
    public static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }

    public async Task InitializeAsync()
    {
        // With --urls on port 0, Kestrel picks the port; the "--Key value" pairs become
        // configuration entries.
        app = StandIns.Build(new[] { "--urls", "http://127.0.0.1:0", "--Smtp:Port", SmtpPort.ToString(), "--Swinto:ClientId", SwintoClientId, "--Swinto:ClientSecret", SwintoClientSecret });
        await app.StartAsync();
        // The real address is only known after StartAsync.
        Url = app.Urls.First();
    }

    public async Task DisposeAsync()
    {
        await app.DisposeAsync();
    }
}

// The application-data folder, where FileLogger writes, points at a temporary one for the whole test run.
public static class Logs
{
    private static readonly string AppData = Path.Combine(Path.GetTempPath(), "dralaza-tests");

    /// <summary>
    /// A module initializer runs before any test in the assembly. On Linux, .NET takes the
    /// ApplicationData folder from XDG_CONFIG_HOME, so FileLogger writes under AppData.
    /// </summary>
    [ModuleInitializer]
    internal static void PointApplicationDataAtATemporaryFolder()
    {
        Directory.CreateDirectory(AppData);
        Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", AppData);
    }

    public static string[] Containing(string text)
    {
        // Directory.GetFiles throws DirectoryNotFoundException if no log has created the logs
        // folder yet.
        return Directory.GetFiles(Path.Combine(AppData, "logs"), "*.log").Select(File.ReadAllText).Where(log => log.Contains(text)).ToArray();
    }
}
