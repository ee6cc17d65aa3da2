/*
 * Holds an inbound request for a pallet barcode, moving from an Original location to an optional
 * Destination. Validation requires the warehouse, the barcode and the original location.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 入库
    /// </summary>
    public class InfeedCommand : CommandValidator<InfeedCommand>
    {
        public int Warehouse { get; set; }

        public string Barcode { get; set; }

        public int? Spec { get; set; }

        /// <summary>
        /// Typed as object so callers can pass locations of different kinds.
        /// </summary>
        public object Original { get; set; }
        public object Destination { get; set; }
        public int? Priority { get; set; }
        public int Operator { get; set; }
        public bool Manual { get; set; }
        public string Tag { get; set; }
        public int? Previous { get; set; }
        /// <summary>
        /// Internal, so code outside this assembly cannot set it.
        /// </summary>
        internal DateTime? Timestamp { get; set; }

        protected override void Validation()
        {
            // NotEmpty rejects the int default, so Warehouse 0 fails.
            RuleFor(r => r.Warehouse).NotEmpty().WithMessage("库房不允许空");
            RuleFor(r => r.Barcode).NotEmpty().WithMessage("托盘条码不允许空");
            RuleFor(r => r.Original).NotEmpty().WithMessage("操作位置不允许空");
        }
        [Output]
        public int Id { get; set; }

        public int? Material { get; set; }
        public string Parameters { get; set; }
    }
}
