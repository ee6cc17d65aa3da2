namespace Mirodor.Domain;

/// <summary>
/// 通知。One failure reported through <see cref="ICommandBus.Notify(FluentValidation.Results.ValidationResult, CancellationToken)"/>.
/// </summary>
public sealed class NotificationEvent
{
    /// <summary>
    /// 错误代码
    /// </summary>
    public object ErrorCode { get; set; }

    /// <summary>
    /// 错误信息
    /// </summary>
    public string ErrorMessage { get; set; }

    /// <summary>
    /// 字段名称
    /// </summary>
    public string PropertyName { get; set; }

    /// <summary>
    /// 值
    /// </summary>
    public object AttemptedValue { get; set; }
}
