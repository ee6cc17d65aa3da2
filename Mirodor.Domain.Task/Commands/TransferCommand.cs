/*
 * Holds a request to transfer a pallet barcode to a destination within a warehouse.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    public class TransferCommand : CommandValidator<TransferCommand>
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

        /// <summary>
        /// All three rules must pass; Warehouse 0 fails because NotEmpty rejects the int default.
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Destination).NotEmpty().WithMessage("目标位置不允许空");
            RuleFor(r => r.Warehouse).NotEmpty().WithMessage("库房不允许空");
            RuleFor(r => r.Barcode).NotEmpty().WithMessage("托盘条码不允许空");
        }
        /// <summary>
        /// Private setter, so callers outside the class can read Id but not set it.
        /// </summary>
        [Output]
        public int Id { get; private set; }
    }
}
