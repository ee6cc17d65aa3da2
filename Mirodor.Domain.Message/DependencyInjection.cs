namespace Mirodor.Domain.Message;

/// <summary>
/// Registers the domain: its command handlers for push connections and user messages.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
    }
}
