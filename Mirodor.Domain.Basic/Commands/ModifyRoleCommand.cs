namespace Mirodor.Domain.Basic.Commands
{
    /// <summary>
    /// 角色修改
    /// </summary>
    public class ModifyRoleCommand : CommandValidator<ModifyRoleCommand>, ICommand
    {
        /// <summary>
        /// 角色标识
        /// </summary>
        public int Id { get; set; }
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
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
        }
    }
}
