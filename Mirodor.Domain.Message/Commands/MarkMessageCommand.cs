/*
 * Carries a request to mark one user's messages read or unread as Flag says; MessageId is also an
 * output, so after handling the caller reads the changed ids back from it.
 */
using System.Collections.Generic;

namespace Mirodor.Domain.Message.Commands
{
    /// <summary>
    /// 标记消息（已读/未读）
    /// </summary>
    public class MarkMessageCommand : CommandValidator<MarkMessageCommand>, ICommand
    {
        /// <summary>
        /// 用户
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 消息标识集合；处理后只留下实际改变的标识
        /// </summary>
        [Output]
        public IEnumerable<int> MessageId { get; set; }
        /// <summary>
        /// 已读标志
        /// </summary>
        public bool Flag { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // A user and a non-empty set of message ids are both required before the command is
            // handled.
            RuleFor(r => r.UserId, "用户")
                .NotEmpty();
            RuleFor(r => r.MessageId, "消息")
                .NotEmpty();
        }
    }
}
