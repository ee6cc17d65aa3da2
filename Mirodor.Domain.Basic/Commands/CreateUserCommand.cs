using System.Collections.Generic;

namespace Mirodor.Domain.Basic.Commands
{
    /// <summary>
    /// 用户新增
    /// </summary>
    public class CreateUserCommand : CommandValidator<CreateUserCommand>, ICommand
    {
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 密码
        /// </summary>
        public string Password { get; set; }
        /// <summary>
        /// 头像（Base64）
        /// </summary>
        public string Avatar { get; set; }
        /// <summary>
        /// 角色
        /// </summary>
        public IEnumerable<int> Role { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Name, "姓名")
                .NotEmpty();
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
