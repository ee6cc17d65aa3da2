/*
 * Carries the user id and the new password for a reset that skips the current-password check. Both
 * must be non-empty before the handler reads or writes anything.
 */
namespace Mirodor.Domain.Identity.Commands
{
    /// <summary>
    /// 初始化密码：不核对原密码，直接设为新密码
    /// </summary>
    public class InitializePasswordCommand : CommandValidator<InitializePasswordCommand>, ICommand
    {
        /// <summary>
        /// 用户标识
        /// </summary>
        public int Id { get; set; }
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
            RuleFor(r => r.Replacement, "新密码")
                .NotEmpty();
        }
    }
}
