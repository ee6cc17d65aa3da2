namespace Mirodor.Domain.Identity;

/// <summary>
/// Registers the domain: its command handlers for login, avatar and passwords.
/// </summary>
public sealed class DependencyInjection
{
    public DependencyInjection(IServiceCollection services)
    {
        Register.AddDomain(services);
    }
}
