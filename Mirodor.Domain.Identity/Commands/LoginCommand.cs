/*
 * Carries the account and password in; after a successful check, the handler writes the matching
 * user's id to the Id output.
 */
namespace Mirodor.Domain.Identity.Commands
{
    /// <summary>
    /// 登录
    /// </summary>
    public class LoginCommand : CommandValidator<LoginCommand>, ICommand
    {
        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Both rules must pass; otherwise the handler only sends the validation result and
            // runs no lookup.
            RuleFor(r => r.Account, "账号")
                .NotEmpty();
            RuleFor(r => r.Password, "密码")
                .NotEmpty();
        }

        /// <summary>
        /// 用户标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
