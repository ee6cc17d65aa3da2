using Mirodor.Domain.Stock.Models;

namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 修改库存属性：按批次（序列号）冻结或解冻库存
    /// </summary>
    public class ChangeStoragePropertyCommand : CommandValidator<ChangeStoragePropertyCommand>, ICommand
    {
        /// <summary>
        /// 申请编号
        /// </summary>
        public string RequestNo { get; set; }

        /// <summary>
        /// 序列号
        /// </summary>
        public string Serialno { get; set; }

        /// <summary>
        /// 冻结状态："1" 冻结，"0" 解冻
        /// </summary>
        public string FreezenStatus { get; set; }

        /// <summary>
        /// 批次
        /// </summary>
        public Batch Batch { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Serialno, "序列号")
                .NotEmpty();
            RuleFor(r => r.FreezenStatus, "冻结状态")
                .Must(s => s == "0" || s == "1")
                .WithMessage("冻结状态只能是0或1");
        }
    }
}
