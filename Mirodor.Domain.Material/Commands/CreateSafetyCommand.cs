using System.Collections.Generic;

namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 安全库存新增
    /// </summary>
    public class CreateSafetyCommand : CommandValidator<CreateSafetyCommand>, ICommand
    {
        /// <summary>
        /// 物料
        /// </summary>
        public int Material { get; set; }
        /// <summary>
        /// 适用库房
        /// </summary>
        public IEnumerable<int> Warehouse { get; set; }
        /// <summary>
        /// 库存预警 - 下限
        /// </summary>
        public decimal? LowerLimit { get; set; }
        /// <summary>
        /// 库存预警 - 上限
        /// </summary>
        public decimal? UpperLimit { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Material, "物料")
                .NotEmpty();
        }

        /// <summary>
        /// 安全库存标识
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
