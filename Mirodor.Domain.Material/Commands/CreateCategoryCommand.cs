namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 品类新增
    /// </summary>
    public class CreateCategoryCommand : CommandValidator<CreateCategoryCommand>, ICommand
    {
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
            RuleFor(r => r.Code, "编码")
                .NotEmpty();
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
        }

        /// <summary>
        /// 品类标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
