/*
 * Carries the ids of safety-stock settings to delete. The handler rewrites Id to the ids it
 * actually removed, which is why the property is both input and [Output].
 */
using System.Collections.Generic;

namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 安全库存删除
    /// </summary>
    public class DeleteSafetyCommand : CommandValidator<DeleteSafetyCommand>, ICommand
    {
        /// <summary>
        /// 安全库存标识集合；处理后只留下实际删除的标识
        /// </summary>
        [Output]
        public IEnumerable<int> Id { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
