namespace Mirodor.Domain.App;

/// <summary>
/// Registers the domain: the start-up loaders of the parameters and the blacklist.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
    }
}
