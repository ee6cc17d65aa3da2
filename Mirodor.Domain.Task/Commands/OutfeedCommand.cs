/*
 * Holds an outbound request that moves a pallet barcode to a destination. Validation checks only
 * the barcode and the destination, so a Warehouse of 0 passes.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 出库
    /// </summary>
    public class OutfeedCommand : CommandValidator<OutfeedCommand>
    {
        public int Warehouse { get; set; }

        public string Barcode { get; set; }
        
        /// <summary>
        /// Typed as object so callers can pass different kinds of location.
        /// </summary>
        public object Destination { get; set; }
        public int? Priority { get; set; }
        public int Operator { get; set; }
        public bool Manual { get; set; }
        public string Tag { get; set; }
        public int? Previous { get; set; }
        internal DateTime? Timestamp { get; set; }

        protected override void Validation()
        {
            RuleFor(r => r.Barcode).NotEmpty().WithMessage("托盘条码不允许空");
            RuleFor(r => r.Destination).NotEmpty().WithMessage("目标位置不允许空");
        }
        /// <summary>
        /// Private setter, so callers outside the class can read Id but not set it.
        /// </summary>
        [Output]
        public int Id { get; private set; }
        public string RequestNo { get; set; }
    }
}
