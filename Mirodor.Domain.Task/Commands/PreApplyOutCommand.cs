/*
 * Holds an outbound plan with a request number, a product code, a target and an optional batch
 * from the stock models. Validation requires the request number, the target and the code.
 */
using FluentValidation;
using Mirodor.Domain.Seedwork;
using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 出库计划
    /// </summary>
    public class PreApplyOutCommand : CommandValidator<PreApplyOutCommand>
    {
        public string RequestNo { get; set; }
        public Batch Batch { get; set; }
        public string Code { get; set; }
        public string Target { get; set; }
        public string Postuser { get; set; }
        protected override void Validation()
        {
            RuleFor(r => r.RequestNo).NotEmpty().WithMessage("申请编码不允许空");
            RuleFor(r => r.Target).NotEmpty().WithMessage("目标库位不允许空");
            RuleFor(r => r.Code).NotEmpty().WithMessage("成品编码不允许空");
        }
        public string Barcode { get; set; }
        /// <summary>
        /// Kept as a string and not checked by any validation rule.
        /// </summary>
        public string Qty { get; set; }
    }
}
