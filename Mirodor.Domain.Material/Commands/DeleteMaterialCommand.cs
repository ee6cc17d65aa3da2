/*
 * Carries the ids of materials to delete. The handler rewrites Id to the ids it actually disabled,
 * which is why the property is both input and [Output].
 */
using System.Collections.Generic;

namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 物料删除
    /// </summary>
    public class DeleteMaterialCommand : CommandValidator<DeleteMaterialCommand>, ICommand
    {
        /// <summary>
        /// 物料标识集合；处理后只留下实际删除的标识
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
