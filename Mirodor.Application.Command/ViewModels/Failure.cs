/*
 * The view form of a NotificationEvent, built by an implicit conversion that copies its error
 * code, message, property name and attempted value.
 */
using Mirodor.Domain;

namespace Mirodor.Application.Command.ViewModels
{
    public sealed class Failure
    {
        /// <summary>
        /// A null event converts to null instead of throwing, so callers can convert results
        /// without checking them first.
        /// </summary>
        public static implicit operator Failure(NotificationEvent @event)
        {
            return @event is null
                ? null
                : new Failure
                {
                    ErrorCode = @event.ErrorCode,
                    ErrorMessage = @event.ErrorMessage,
                    PropertyName = @event.PropertyName,
                    AttemptedValue = @event.AttemptedValue,
                };
        }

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

        public override string ToString()
        {
            // Uses full-width brackets and a full-width colon. For example, ErrorMessage
            // "Required" with PropertyName "Code" and a null AttemptedValue gives
            // "Required（Code：）", because null interpolates as empty text.
            return $"{ErrorMessage}（{PropertyName}：{AttemptedValue}）";
        }
    }
}
