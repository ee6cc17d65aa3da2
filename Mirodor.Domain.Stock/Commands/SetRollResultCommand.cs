namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 滚筒线结果回传（单据质检）：按批次设置库存的质检状态
    /// </summary>
    public class SetRollResultCommand : CommandValidator<SetRollResultCommand>, ICommand
    {
        /// <summary>
        /// 批次号
        /// </summary>
        public string BatchNo { get; set; }

        /// <summary>
        /// 结果编码："0" 合格
        /// </summary>
        public string Code { get; set; }

        /// <summary>
        /// 提示语
        /// </summary>
        public string Message { get; set; }

        /// <summary>
        /// 操作人
        /// </summary>
        public int Operator { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.BatchNo, "批次号")
                .NotEmpty();
            RuleFor(r => r.Code, "结果编码")
                .NotEmpty();
        }
    }
}
