namespace Mirodor.Domain.Identity.Commands
{
    /// <summary>
    /// 修改头像
    /// </summary>
    public class ModifyAvatarCommand : CommandValidator<ModifyAvatarCommand>, ICommand
    {
        /// <summary>
        /// 用户标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 头像（Base64）
        /// </summary>
        public string Avatar { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "用户")
                .NotEmpty();
        }
    }
}
