namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 物料新增
    /// </summary>
    public class CreateMaterialCommand : CommandValidator<CreateMaterialCommand>, ICommand
    {
        /// <summary>
        /// 品类
        /// </summary>
        public int? Category { get; set; }
        /// <summary>
        /// 分组
        /// </summary>
        public string Group { get; set; }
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
        /// 物料标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
