/*
 * Resolves the application interface named by the path, binds JSON body fields to its parameters
 * by name ignoring case, awaits the call and returns the result as JSON. Tuples become objects
 * keyed by their declared element names. An unknown side, interface or method gives 404 before the
 * body is read, and the call is written to T_API_RECORD only after it returns without throwing.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using Mirodor.Infrastructure.Database;
using Mirodor.Infrastructure.Database.Repository.Default.Entities;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Mirodor.Host;

/// <summary>
/// POST /api/{command|query}/{Service}/{Method}：从 DI 取应用服务接口 I{Service}Service，
/// 以 JSON 请求体按参数名传参，调用方法，把结果（含元组与 Failure）写成 JSON；每次调用记入 T_API_RECORD。
/// </summary>
public static class Route
{
    private static readonly Dictionary<string, Assembly> Sides = new(StringComparer.OrdinalIgnoreCase)
    {
        ["command"] = typeof(Mirodor.Application.Command.DependencyInjection).Assembly,
        ["query"] = typeof(Mirodor.Application.Query.DependencyInjection).Assembly,
    };

    public static async Task<IResult> Invoke(string side, string service, string method, HttpContext context)
    {
        if (!Sides.TryGetValue(side, out var assembly)) return Results.NotFound();
        var type = assembly.GetType($"{assembly.GetName().Name}.Interfaces.I{service}Service", false, true);
        // When several methods share the name, whichever GetMethods lists first is used.
        var target = type?.GetMethods().FirstOrDefault(m => m.Name.Equals(method, StringComparison.OrdinalIgnoreCase));
        if (target == null) return Results.NotFound();

        var requestTime = DateTime.Now;
        using var reader = new StreamReader(context.Request.Body);
        var text = await reader.ReadToEndAsync();
        // An empty or whitespace body binds every parameter from its fallback; a body that is not
        // a JSON object makes JObject.Parse throw.
        var body = string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);
        var arguments = target.GetParameters().Select(p =>
        {
            var token = body.GetValue(p.Name, StringComparison.OrdinalIgnoreCase);
            if (token != null) return token.ToObject(p.ParameterType);
            // Order of fallbacks: declared default, then the zero value for value types, then
            // null; an omitted int parameter with no default gets 0.
            return p.HasDefaultValue ? p.DefaultValue : p.ParameterType.IsValueType ? Activator.CreateInstance(p.ParameterType) : null;
        }).ToArray();

        var instance = context.RequestServices.GetRequiredService(type);
        var task = (Task)target.Invoke(instance, arguments);
        await task;
        // For Task<X> the result is read from Result on the finished task; a plain Task yields
        // null, which serializes as "null".
        var result = target.ReturnType.IsGenericType ? task.GetType().GetProperty("Result")!.GetValue(task) : null;
        var output = JsonConvert.SerializeObject(Named(result, target));
        await context.RequestServices.GetRequiredService<IDefaultDb>().Insert(new T_API_RECORD { CONTROLLER_NAME = service, METHOD = target.Name, PARAM_IN = text, PARAM_OUT = output, REQUEST_TIME = requestTime });
        return Results.Text(output, "application/json");
    }

    /// <summary>元组按接口声明的元素名写出。</summary>
    private static object Named(object result, MethodInfo method)
    {
        // Element names live only in the attribute on the return parameter; without it keys are
        // Item1, Item2, so (bool ok, string msg) gives {"ok":..,"msg":..} or
        // {"Item1":..,"Item2":..}.
        if (result is not ITuple tuple) return result;
        var names = method.ReturnParameter.GetCustomAttribute<TupleElementNamesAttribute>()?.TransformNames;
        var json = new JObject();
        for (var i = 0; i < tuple.Length; i++)
            json[names?[i] ?? $"Item{i + 1}"] = tuple[i] == null ? JValue.CreateNull() : JToken.FromObject(tuple[i]);
        return json;
    }
}
