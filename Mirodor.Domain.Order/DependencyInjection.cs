namespace Mirodor.Domain.Order;

/// <summary>
/// Registers the domain: its command handlers for order types, workflows and orders.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
    }
}
