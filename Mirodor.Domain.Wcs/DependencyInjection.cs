namespace Mirodor.Domain.Wcs;

/// <summary>
/// Registers the domain, its AutoMapper profile, its repository and the shared services the Task
/// domain calls by name. Every service is transient.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
        services.AddAutoMapper(typeof(AutoMapper));
        services.AddTransient<Repositories.IWcsRepository, Repositories.WcsRepository>();
        services.AddTransient<SharedServices.SendOutput>();
        services.AddTransient<SharedServices.DeleteWcs>();
        services.AddTransient<SharedServices.SetOutputStatus>();
        services.AddTransient<SharedServices.SetPriority>();
    }
}
