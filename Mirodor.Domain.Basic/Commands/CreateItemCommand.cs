namespace Mirodor.Domain.Basic.Commands
{
    /// <summary>
    /// 字典项新增
    /// </summary>
    public class CreateItemCommand : CommandValidator<CreateItemCommand>, ICommand
    {
        /// <summary>
        /// 字典标识
        /// </summary>
        public int ItemId { get; set; }
        /// <summary>
        /// 字典编码（字典标识为0时按编码查找，没有则新建字典）
        /// </summary>
        public string ItemCode { get; set; }
        /// <summary>
        /// 字典名称
        /// </summary>
        public string ItemName { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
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
            RuleFor(r => r.Code, "编码")
                .NotEmpty();
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
        }

        /// <summary>
        /// 字典项标识
        /// </summary>
        [Output]
        public int ItemListId { get; private set; }
    }
}
