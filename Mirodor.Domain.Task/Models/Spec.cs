/*
 * Wraps an optional size value with implicit conversions to and from int?, where a null Spec
 * converts to null.
 */
namespace Mirodor.Domain.Task.Models;

public class Spec
{
    private int? _spec;

    public static implicit operator Spec(int? spec) => new() { _spec = spec };
    public static implicit operator int?(Spec spec) => spec == null ? default : spec._spec;

    /// <summary>
    /// Returns null if either value is missing, else whether this spec is at least the given one: 3
    /// against 2 gives true.
    /// </summary>
    public bool? Adaptive(int? spec)
    {
        if (!_spec.HasValue || !spec.HasValue)
        {
            return default;
        }
        return _spec >= spec;
    }
}
