using System.Collections.Generic;

namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务类型修改
    /// </summary>
    public class ModifyTypeCommand : CommandValidator<ModifyTypeCommand>, ICommand
    {
        /// <summary>
        /// 类型标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 编码
        /// </summary>
        public string Code { get; set; }
        /// <summary>
        /// 名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// 单号
        /// </summary>
        public IEnumerable<string> No { get; set; }
        /// <summary>
        /// 菜单
        /// </summary>
        public IDictionary<string, object> Menu { get; set; }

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
