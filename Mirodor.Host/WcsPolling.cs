/*
 * Polls the WCS in the background. Before the host starts the service, parameters and blacklist
 * are loaded in one scope, so a failure there fails startup. Each cycle then runs inputs, outputs
 * and station access in turn, each in a fresh scope. A failure in one access is logged and the
 * next still runs.
 */
using Mirodor.Application.Command.Interfaces;

namespace Mirodor.Host;

/// <summary>
/// 启动时加载参数与黑名单，之后每隔 Wcs:PollSeconds 秒轮询一次 WCS：请求、输出指令、站台状态。
/// </summary>
public sealed class WcsPolling : BackgroundService
{
    private readonly IServiceScopeFactory _scopes;
    private readonly ILogger<WcsPolling> _logger;
    private readonly TimeSpan _interval;

    public WcsPolling(IServiceScopeFactory scopes, ILogger<WcsPolling> logger, IConfiguration configuration)
    {
        _scopes = scopes;
        _logger = logger;
        // Defaults to 5 seconds when Wcs:PollSeconds is absent.
        _interval = TimeSpan.FromSeconds(configuration.GetValue("Wcs:PollSeconds", 5));
    }

    public override async Task StartAsync(CancellationToken cancellationToken)
    {
        using (var scope = _scopes.CreateScope())
        {
            var app = scope.ServiceProvider.GetRequiredService<IAppService>();
            await app.InitParam();
            await app.InitBlacklist();
        }
        await base.StartAsync(cancellationToken);
    }

    protected override async Task ExecuteAsync(CancellationToken stoppingToken)
    {
        while (!stoppingToken.IsCancellationRequested)
        {
            // The delay comes first, so the first poll is one interval after start; cancellation
            // throws out of the delay and ends the loop.
            await Task.Delay(_interval, stoppingToken);
            await Poll(s => s.AccessInputs());
            await Poll(s => s.AccessOutputs());
            await Poll(s => s.AccessStation());
        }
    }

    private async Task Poll(Func<IWcsService, Task> access)
    {
        try
        {
            using var scope = _scopes.CreateScope();
            await access(scope.ServiceProvider.GetRequiredService<IWcsService>());
        }
        catch (Exception e)
        {
            _logger.LogError(e, "WCS 轮询失败。");
        }
    }
}
