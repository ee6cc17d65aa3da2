/*
 * Pairs a material's current stock quantity with its lower and upper warning limits. Either limit
 * may be null, while Quantity is always a value.
 */
namespace Mirodor.Application.Query.ViewModels
{
    public sealed class Safety
    {
        public int Id { get; set; }

        public int Material { get; set; }

        public int? Category { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        /// <summary>
        /// 库存数量
        /// </summary>
        public decimal Quantity { get; set; }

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
