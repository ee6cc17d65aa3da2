/*
 * Holds an outbound request for an empty pallet by barcode. Validation requires the warehouse, the
 * barcode and the destination.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 出库申请
    /// </summary>
    public class PalletOutCommand : CommandValidator<PalletOutCommand>
    {
        public int Warehouse { get; set; }

        public string Barcode { get; set; }
        public object Destination { get; set; }
        public int? Priority { get; set; }
        public int Operator { get; set; }
        public bool Manual { get; set; }
        public string Tag { get; set; }
        public int? Previous { get; set; }
        internal DateTime? Timestamp { get; set; }

        protected override void Validation()
        {
            // NotEmpty rejects the int default, so Warehouse 0 fails.
            RuleFor(r => r.Warehouse).NotEmpty().WithMessage("库房不允许空");
            RuleFor(r => r.Barcode).NotEmpty().WithMessage("托盘条码不允许空");
            RuleFor(r => r.Destination).NotEmpty().WithMessage("目标位置不允许空");

        }
        /// <summary>
        /// Private setter, so callers outside the class can read Id but not set it.
        /// </summary>
        [Output]
        public int Id { get; private set; }         
    }
}
