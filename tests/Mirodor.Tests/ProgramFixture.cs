using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;

namespace Mirodor.Tests;

/// <summary>
/// Starts the program as Mirodor.Host composes it (silo, domains, both application layers) once for
/// the tests of the "Program" collection, with the outside systems played by stubs/Mirodor.Stubs on
/// a free port. The WCS polling is slowed down so that tests drive it themselves.
/// </summary>
public sealed class ProgramFixture : IAsyncLifetime
{
    private Process _stub;

    public WebApplication App { get; private set; }

    public string Stub { get; private set; }

    public HttpClient Http { get; } = new();

    public IDefaultDb Database => new DefaultDb(TestDatabase.ConnectionString);

    public async Task InitializeAsync()
    {
        var port = FreePort();
        Stub = $"http://127.0.0.1:{port}";
        _stub = Process.Start(new ProcessStartInfo("dotnet", $"\"{Path.Combine(AppContext.BaseDirectory, "Mirodor.Stubs.dll")}\" --port {port}")
        {
            RedirectStandardOutput = true,
            RedirectStandardError = true,
        });
        for (var i = 0; ; i++)
        {
            try { await Http.GetStringAsync($"{Stub}/received"); break; }
            catch (HttpRequestException) when (i < 100) { await Task.Delay(100); }
        }
        App = Mirodor.Host.Program.CreateApp(new[]
        {
            "--urls", $"http://127.0.0.1:{FreePort()}", "--Wcs:PollSeconds", "3600",
            "--Orleans:SiloPort", FreePort().ToString(), "--Orleans:GatewayPort", FreePort().ToString(),
            "--ConnectionStrings:Default", TestDatabase.ConnectionString,
            "--Outside:HiWms", $"{Stub}/hiwms", "--Outside:Agv", $"{Stub}/agv", "--Outside:Led", $"{Stub}/led",
        });
        await App.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
        _stub.Kill();
        await _stub.WaitForExitAsync();
    }

    /// <summary>Loads db/schema.sql and db/seed.sql again, so that a job starts from the seed.</summary>
    public async Task Reset()
    {
        var root = AppContext.BaseDirectory;
        while (!File.Exists(Path.Combine(root, "db", "schema.sql"))) root = Path.GetDirectoryName(root);
        foreach (var file in new[] { "schema.sql", "seed.sql" })
            await Database.Execute(await File.ReadAllTextAsync(Path.Combine(root, "db", file)));
    }

    /// <summary>Calls an application service the way the route does: in a scope of its own.</summary>
    public async Task<TResult> Call<TService, TResult>(Func<TService, Task<TResult>> call)
    {
        using var scope = App.Services.CreateScope();
        return await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    public async Task Call<TService>(Func<TService, Task> call)
    {
        using var scope = App.Services.CreateScope();
        await call(scope.ServiceProvider.GetRequiredService<TService>());
    }

    private static int FreePort()
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return port;
    }
}

[CollectionDefinition("Program")]
public sealed class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}
