using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;

namespace Mirodor.Tests;

/// <summary>
/// Starts the program as Mirodor.Host composes it (silo, domains, both application layers) once for
/// every test that needs it. The WCS polling is slowed down so that tests drive it themselves.
/// </summary>
public sealed class ProgramFixture : IAsyncLifetime
{
    public WebApplication App { get; private set; }

    public async Task InitializeAsync()
    {
        App = Mirodor.Host.Program.CreateApp(new[] { "--urls", "http://127.0.0.1:5081", "--Wcs:PollSeconds", "3600" });
        await App.StartAsync();
    }

    public async Task DisposeAsync()
    {
        await App.StopAsync();
        await App.DisposeAsync();
    }

    /// <summary>Calls a service the way the route does: in a scope of its own.</summary>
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

    public IDefaultDb Database => new DefaultDb(TestDatabase.ConnectionString);
}

[CollectionDefinition("Program")]
public sealed class ProgramCollection : ICollectionFixture<ProgramFixture>
{
}
