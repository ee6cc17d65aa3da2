namespace Mirodor.Domain.Basic;

/// <summary>
/// Registers the domain: its command handlers for roles, users and dictionary items.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
    }
}
