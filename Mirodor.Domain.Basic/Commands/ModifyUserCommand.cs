using System.Collections.Generic;

namespace Mirodor.Domain.Basic.Commands
{
    /// <summary>
    /// 用户修改。头像与密码另由 Identity 的命令修改
    /// </summary>
    public class ModifyUserCommand : CommandValidator<ModifyUserCommand>, ICommand
    {
        /// <summary>
        /// 用户标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 姓名
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 账号
        /// </summary>
        public string Account { get; set; }
        /// <summary>
        /// 角色；为null时不变
        /// </summary>
        public IEnumerable<int> Role { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
            RuleFor(r => r.Name, "姓名")
                .NotEmpty();
            RuleFor(r => r.Account, "账号")
                .NotEmpty();
        }
    }
}
