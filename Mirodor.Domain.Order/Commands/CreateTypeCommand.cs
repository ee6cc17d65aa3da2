using System.Collections.Generic;

namespace Mirodor.Domain.Order.Commands
{
    /// <summary>
    /// 任务类型新增
    /// </summary>
    public class CreateTypeCommand : CommandValidator<CreateTypeCommand>, ICommand
    {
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
            RuleFor(r => r.Code, "编码")
                .NotEmpty();
            RuleFor(r => r.Name, "名称")
                .NotEmpty();
        }

        /// <summary>
        /// 类型标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
