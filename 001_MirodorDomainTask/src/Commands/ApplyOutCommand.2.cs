using FluentValidation;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 出库申请
    /// </summary>
    public sealed class ApplyOutCommand : CommandValidator<ApplyOutCommand>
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
            RuleFor(r => r.Warehouse).NotEmpty().WithMessage("库房不允许空");
            RuleFor(r => r.Barcode).NotEmpty().WithMessage("托盘条码不允许空");

        }
        [Output]
        public int Id { get; set; }

        public string RequestNo { get; set; }
        /// <summary>
        /// Each entry is matched to one storage cell, in order. The handler stops at the first
        /// entry for which no cell is found.
        /// </summary>
        public IEnumerable<int> Materials { get; set; }
        public int? Material { get; set; }
        public string Code { get; set; }
        /// <summary>
        /// Above zero, cells are taken until their line counts add up to this number. Zero or less
        /// means one cell per material entry.
        /// </summary>
        public int Qty { get; set; }
        public string Qc { get; set; }
        public bool enable { get; set; }
        public string IsLocal { get; set; }
        public string Transaction { get; set; }
        public Batch Batch { get; set; }
        public string Parameters { get; set; }
    }
}
