namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 品类修改
    /// </summary>
    public class ModifyCategoryCommand : CommandValidator<ModifyCategoryCommand>, ICommand
    {
        /// <summary>
        /// 品类标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 上级品类，0为根
        /// </summary>
        public int Parent { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
            RuleFor(r => r.Code, "编码")
                .NotEmpty();
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
        }
    }
}
