/*
 * Boots one process: composes domain and application services, hosts an Orleans silo on localhost
 * whose parts come from the command side's grain interface assembly and its references, adds WCS
 * polling and maps a single POST route.
 */
using Mirodor.Application.Command.Interfaces;
using Orleans;
using Orleans.Hosting;

namespace Mirodor.Host;

/// <summary>
/// 程序入口：一个进程内运行 Orleans 筒仓、各领域、命令端与查询端应用服务，
/// 并在 127.0.0.1 上以 POST /api/{command|query}/{Service}/{Method} 提供调用。
/// </summary>
public static class Program
{
    public static void Main(string[] args) => CreateApp(args).Run();

    /// <summary>
    /// 组装程序；测试启动的也是这一组装。
    /// </summary>
    public static WebApplication CreateApp(string[] args)
    {
        var builder = WebApplication.CreateBuilder(args);
        Composition.AddMirodor(builder.Services, builder.Configuration);
        // Ports fall back to 11111 and 30000 when Orleans:SiloPort or Orleans:GatewayPort is
        // absent.
        builder.Host.UseOrleans(silo => silo
            .UseLocalhostClustering(builder.Configuration.GetValue("Orleans:SiloPort", 11111),
                builder.Configuration.GetValue("Orleans:GatewayPort", 30000))
            .ConfigureApplicationParts(parts =>
                parts.AddApplicationPart(typeof(IAggregateGrain).Assembly).WithReferences()));
        builder.Services.AddHostedService<WcsPolling>();

        var app = builder.Build();
        app.MapPost("/api/{side}/{service}/{method}", Route.Invoke);
        return app;
    }
}
