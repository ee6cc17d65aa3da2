/*
 * Carries the user id, the current password to check against the stored one, and its replacement.
 * The handler writes Replacement only after Current matches.
 */
namespace Mirodor.Domain.Identity.Commands
{
    /// <summary>
    /// 修改密码：原密码正确才改
    /// </summary>
    public class ModifyPasswordCommand : CommandValidator<ModifyPasswordCommand>, ICommand
    {
        /// <summary>
        /// 用户标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 原密码
        /// </summary>
        public string Current { get; set; }
        /// <summary>
        /// 新密码
        /// </summary>
        public string Replacement { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "用户")
                .NotEmpty();
            // An empty Current is refused here, before any lookup or comparison in the handler.
            RuleFor(r => r.Current, "原密码")
                .NotEmpty();
            RuleFor(r => r.Replacement, "新密码")
                .NotEmpty();
        }
    }
}
