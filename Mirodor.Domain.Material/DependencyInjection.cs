namespace Mirodor.Domain.Material;

/// <summary>
/// Registers the domain and its shared service. Every service is transient, so each resolution
/// gets a new instance.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
        services.AddTransient<SharedServices.GetMaterial>();
    }
}
