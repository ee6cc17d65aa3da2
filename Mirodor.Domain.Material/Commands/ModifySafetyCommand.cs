using System.Collections.Generic;

namespace Mirodor.Domain.Material.Commands
{
    /// <summary>
    /// 安全库存修改
    /// </summary>
    public class ModifySafetyCommand : CommandValidator<ModifySafetyCommand>, ICommand
    {
        /// <summary>
        /// 安全库存标识
        /// </summary>
        public int Id { get; set; }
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
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
            RuleFor(r => r.Material, "物料")
                .NotEmpty();
        }
    }
}
