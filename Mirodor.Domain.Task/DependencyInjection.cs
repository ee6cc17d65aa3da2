/*
 * Registers the task domain's services with the container when constructed: the shared domain
 * registration, AutoMapper profiles found from the AutoMapper type's assembly, the shared services
 * and proxies, the two repositories and the open generic strategy contexts. Every entry is
 * transient, so each resolution builds a new instance.
 */
namespace Mirodor.Domain.Task;

public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
        services.AddAutoMapper(typeof(AutoMapper));
        services.AddTransient<SharedServices.Block>();
        services.AddTransient<SharedServices.Cancel>();
        services.AddTransient<SharedServices.Complete>();
        services.AddTransient<SharedServices.Execute>();
        services.AddTransient<SharedServices.HasTask>();
        services.AddTransient<SharedServices.Infeed>();
        services.AddTransient<SharedServices.Proxies.StockProxy>();
        services.AddTransient<SharedServices.Proxies.WcsProxy>();
        services.AddTransient<SharedServices.Proxies.MaterialProxy>();
        services.AddTransient<SharedServices.ApplyOut>();
        services.AddTransient<SharedServices.TransferRelocate>();
        services.AddTransient<SharedServices.SetTaskState>();
        services.AddTransient<SharedServices.DeleteTask>();
        services.AddTransient<SharedServices.ScanError>();
        services.AddTransient<SharedServices.BypassMivelor>();
        services.AddTransient<SharedServices.InfeedCheck>();
        services.AddTransient<SharedServices.SetErrorStateForDir>();
        services.AddTransient<SharedServices.BypassEmpty>();
        services.AddTransient<Repositories.ITaskRepository, Repositories.TaskRepository>();
        services.AddTransient<Repositories.IWarehouseRepository, Repositories.WarehouseRepository>();
        // Open generic registrations let any closed form, such as
        // AvertContext<AvertStrategy_Simple>, be resolved without registering each strategy
        // separately.
        services.AddTransient(typeof(Strategies.AvertContext<>));
        services.AddTransient(typeof(Strategies.InfeedContext<>));

    }
}
