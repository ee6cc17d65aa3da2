using System.Reflection;
using Microsoft.Extensions.DependencyInjection;

namespace Mirodor.Domain;

/// <summary>
/// 领域。Reaches another domain by name without referencing it:
/// <c>_domain["Stock"].Item2["GetCell"].Invoke&lt;int?&gt;(barcode)</c>.
/// </summary>
public interface IDomain
{
    /// <summary>
    /// The domain whose namespace ends in <paramref name="name"/> ("Task", "Stock", ...): its
    /// assembly and its shared services.
    /// </summary>
    (Assembly, SharedServiceCollection) this[string name] { get; }
}

/// <summary>
/// 共享服务。The shared services of one domain, by class name.
/// </summary>
public sealed class SharedServiceCollection
{
    private readonly IReadOnlyDictionary<string, Type> _services;
    private readonly IServiceProvider _provider;

    internal SharedServiceCollection(IReadOnlyDictionary<string, Type> services, IServiceProvider provider)
    {
        _services = services;
        _provider = provider;
    }

    /// <summary>
    /// 共享服务
    /// </summary>
    public SharedService this[string name] => new SharedService(_services[name], _provider);
}

/// <summary>
/// 共享服务。Calls the <c>Handler</c> method of one shared service class, resolved from the
/// current scope; arguments are bound by position and missing trailing ones take their defaults.
/// </summary>
public sealed class SharedService
{
    private readonly Type _type;
    private readonly IServiceProvider _provider;

    internal SharedService(Type type, IServiceProvider provider)
    {
        _type = type;
        _provider = provider;
    }

    /// <summary>
    /// 调用
    /// </summary>
    public async Task Invoke(params object[] args)
    {
        await Call(args);
    }

    /// <summary>
    /// 调用，返回结果
    /// </summary>
    public async Task<T> Invoke<T>(params object[] args)
    {
        return (T)Conversion.To(await Call(args), typeof(T));
    }

    private async Task<object> Call(object[] args)
    {
        // Services not registered in the domain's DependencyInjection are still built from the scope.
        var service = ActivatorUtilities.GetServiceOrCreateInstance(_provider, _type);
        var method = _type.GetMethod("Handler");
        var parameters = method.GetParameters();
        args ??= new object[] { null };
        var values = parameters.Select((parameter, i) => i < args.Length
            ? Conversion.To(args[i], parameter.ParameterType)
            : Conversion.To(parameter.HasDefaultValue ? parameter.DefaultValue : null, parameter.ParameterType)).ToArray();
        var result = method.Invoke(service, values);
        if (result is not Task task) return result;
        await task;
        // A plain Task has no result; Task<X> gives X.
        return method.ReturnType.IsGenericType ? method.ReturnType.GetProperty("Result").GetValue(task) : null;
    }
}

/// <summary>
/// 领域。One registered domain: its name, assembly and shared service classes.
/// </summary>
internal sealed class DomainDescriptor
{
    public DomainDescriptor(string name, Assembly assembly, IReadOnlyDictionary<string, Type> services)
    {
        Name = name;
        Assembly = assembly;
        Services = services;
    }

    public string Name { get; }
    public Assembly Assembly { get; }
    public IReadOnlyDictionary<string, Type> Services { get; }
}

/// <summary>
/// 领域。Scoped, so shared services come from the caller's scope and share its notifications.
/// </summary>
internal sealed class Domain : IDomain
{
    private readonly IEnumerable<DomainDescriptor> _domains;
    private readonly IServiceProvider _provider;

    public Domain(IEnumerable<DomainDescriptor> domains, IServiceProvider provider)
    {
        _domains = domains;
        _provider = provider;
    }

    public (Assembly, SharedServiceCollection) this[string name]
    {
        get
        {
            var domain = _domains.First(d => d.Name == name);
            return (domain.Assembly, new SharedServiceCollection(domain.Services, _provider));
        }
    }
}
