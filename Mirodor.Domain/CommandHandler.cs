using System.Reflection;

namespace Mirodor.Domain;

/// <summary>
/// 命令处理。Handlers are transient: each one handles a single command, which
/// <see cref="Output"/> writes its results to.
/// </summary>
/// <typeparam name="T">command</typeparam>
public abstract class CommandHandler<T> : MediatR.IRequestHandler<T> where T : ICommand
{
    private T _command;

    /// <summary>
    /// 处理
    /// </summary>
    public abstract Task Handle(T command, CancellationToken cancellationToken);

    Task MediatR.IRequestHandler<T>.Handle(T request, CancellationToken cancellationToken)
    {
        _command = request;
        return Handle(request, cancellationToken);
    }

    /// <summary>
    /// 输出。Sets the named property of the command being handled, private setters included.
    /// </summary>
    /// <param name="name">property name</param>
    /// <param name="value">value, converted to the property type</param>
    protected void Output(string name, object value)
    {
        var property = _command.GetType().GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        // A private setter declared on a base class is only seen from the declaring type.
        if (property.SetMethod == null) property = property.DeclaringType.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
        property.SetValue(_command, Conversion.To(value, property.PropertyType));
    }
}
