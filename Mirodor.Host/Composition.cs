/*
 * Builds the whole service graph for one host: the default database connection and the barcode
 * helpers first, then every domain and both application sides, each by constructing its
 * DependencyInjection type with the service collection as the only constructor argument, so each
 * of those types needs a public constructor taking IServiceCollection.
 */
using Mirodor.Infrastructure.Configuration.IExtensions;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default;
using Mirodor.Infrastructure.Soap.IExtensions;

namespace Mirodor.Host;

/// <summary>
/// 注册各领域、两个应用层与基础设施。
/// </summary>
public static class Composition
{
    public static void AddMirodor(IServiceCollection services, IConfiguration configuration)
    {
        // The factory runs at each resolution, so the "Default" connection string is read per
        // scope, and a missing entry hands DefaultDb null.
        services.AddScoped<IDefaultDb>(_ => new DefaultDb(configuration.GetConnectionString("Default")));
        services.AddConfiguration();
        services.AddSoap();

        // 各层的 DependencyInjection 经反射创建：Register.AddDomain 以调用方程序集识别领域，构造函数不可被内联到这里。
        foreach (var type in new[]
        {
            typeof(Mirodor.Domain.Task.DependencyInjection), typeof(Mirodor.Domain.Stock.DependencyInjection),
            typeof(Mirodor.Domain.Wcs.DependencyInjection), typeof(Mirodor.Domain.Material.DependencyInjection),
            typeof(Mirodor.Domain.Order.DependencyInjection), typeof(Mirodor.Domain.Message.DependencyInjection),
            typeof(Mirodor.Domain.App.DependencyInjection), typeof(Mirodor.Domain.Identity.DependencyInjection),
            typeof(Mirodor.Domain.Basic.DependencyInjection),
            typeof(Mirodor.Application.Command.DependencyInjection), typeof(Mirodor.Application.Query.DependencyInjection),
        })
            Activator.CreateInstance(type, services);
    }
}
