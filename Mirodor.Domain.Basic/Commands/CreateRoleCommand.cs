namespace Mirodor.Domain.Basic.Commands
{
    /// <summary>
    /// 角色新增
    /// </summary>
    public class CreateRoleCommand : CommandValidator<CreateRoleCommand>, ICommand
    {
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string Remark { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
        }

        /// <summary>
        /// 角色标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
