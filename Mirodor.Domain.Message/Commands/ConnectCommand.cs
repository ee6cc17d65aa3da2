namespace Mirodor.Domain.Message.Commands
{
    /// <summary>
    /// 推送连接注册
    /// </summary>
    public class ConnectCommand : CommandValidator<ConnectCommand>, ICommand
    {
        /// <summary>
        /// 令牌
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 连接标识
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "连接标识")
                .NotEmpty();
        }
    }
}
