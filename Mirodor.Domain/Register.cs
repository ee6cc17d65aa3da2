using System.Reflection;
using System.Runtime.CompilerServices;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;

namespace Mirodor.Domain;

/// <summary>
/// 注册领域
/// </summary>
public static class Register
{
    /// <summary>
    /// Registers the calling domain: its command and event handlers (transient) and its shared
    /// services for <see cref="IDomain"/>; and, once, the bus, the scoped notifications and the
    /// domain registry. A shared service is a class with a public <c>Handler</c> method in a
    /// <c>.SharedServices</c> namespace; the domain's name is the namespace part before it.
    /// </summary>
    [MethodImpl(MethodImplOptions.NoInlining)]
    public static IServiceCollection AddDomain(IServiceCollection services)
    {
        var assembly = Assembly.GetCallingAssembly();
        // A domain registered before is left as it is, so its event handlers are not added twice.
        if (services.Any(d => d.ImplementationInstance is DomainDescriptor domain && domain.Assembly == assembly)) return services;

        services.AddMediatR(configuration => configuration.RegisterServicesFromAssembly(assembly));
        var shared = assembly.GetTypes()
            .Where(t => t.IsClass && !t.IsAbstract && !t.IsNested && t.Namespace?.EndsWith(".SharedServices") == true && t.GetMethod("Handler") != null)
            .ToLookup(t => t.Namespace[..^".SharedServices".Length].Split('.').Last());
        // A domain without shared services is still known, by the last part of its assembly name.
        foreach (var name in shared.Select(g => g.Key).DefaultIfEmpty(assembly.GetName().Name.Split('.').Last()))
        {
            services.AddSingleton(new DomainDescriptor(name, assembly, shared[name].ToDictionary(t => t.Name)));
        }
        services.TryAddScoped<INotification, Notification>();
        services.TryAddScoped<ICommandBus, CommandBus>();
        services.TryAddScoped<IDomain, Domain>();
        return services;
    }
}
