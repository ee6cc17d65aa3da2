/*
 * Names a user and the messages whose copies that user wants removed. After handling, MessageId
 * holds only the ids whose list rows were deleted for that user.
 */
using System.Collections.Generic;

namespace Mirodor.Domain.Message.Commands
{
    /// <summary>
    /// 删除消息
    /// </summary>
    public class DeleteMessageCommand : CommandValidator<DeleteMessageCommand>, ICommand
    {
        /// <summary>
        /// 用户
        /// </summary>
        public int UserId { get; set; }
        /// <summary>
        /// 消息标识集合；处理后只留下实际删除的标识
        /// </summary>
        [Output]
        public IEnumerable<int> MessageId { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // UserId scopes the handler's delete to one user's rows.
            RuleFor(r => r.UserId, "用户")
                .NotEmpty();
            RuleFor(r => r.MessageId, "消息")
                .NotEmpty();
        }
    }
}
