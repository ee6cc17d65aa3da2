using System.Collections.Generic;

namespace Mirodor.Domain.Message.Commands
{
    /// <summary>
    /// 发送消息
    /// </summary>
    public class SendMessageCommand : CommandValidator<SendMessageCommand>, ICommand
    {
        /// <summary>
        /// 主题
        /// </summary>
        public string Subject { get; set; }
        /// <summary>
        /// 内容
        /// </summary>
        public string Content { get; set; }
        /// <summary>
        /// 来源
        /// </summary>
        public int Source { get; set; }
        /// <summary>
        /// 推送给用户的标志
        /// </summary>
        public bool Flag { get; set; }
        /// <summary>
        /// 接收用户
        /// </summary>
        public IEnumerable<int> Targets { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Subject, "主题")
                .NotEmpty();
            RuleFor(r => r.Targets, "接收用户")
                .NotEmpty();
        }

        /// <summary>
        /// 消息标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
