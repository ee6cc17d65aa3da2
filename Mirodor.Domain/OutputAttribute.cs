namespace Mirodor.Domain;

/// <summary>
/// 输出。Marks a command property that its handler fills in.
/// </summary>
[AttributeUsage(AttributeTargets.Property)]
public sealed class OutputAttribute : Attribute
{
}
