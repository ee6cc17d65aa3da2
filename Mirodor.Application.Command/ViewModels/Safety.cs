using System.Collections.Generic;

namespace Mirodor.Application.Command.ViewModels
{
    /// <summary>
    /// Input for the create and modify safety commands. It covers one material across a set of
    /// warehouse ids, and either limit may be absent.
    /// </summary>
    public sealed class Safety
    {
        public int Id { get; set; }

        public int Material { get; set; }

        public IEnumerable<int> Warehouse { get; set; }

        /// <summary>
        /// 库存预警 - 下限
        /// </summary>
        public decimal? LowerLimit { get; set; }

        /// <summary>
        /// 库存预警 - 上限
        /// </summary>
        public decimal? UpperLimit { get; set; }
    }
}
