namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 清除记录：删除若干月以前的接口记录
    /// </summary>
    public class ClearRecordCommand : CommandValidator<ClearRecordCommand>, ICommand
    {
        /// <summary>
        /// 月份：保留最近几个月
        /// </summary>
        public int AddMonth { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Rejects 0, which would purge everything up to now.
            RuleFor(r => r.AddMonth, "月份")
                .NotEmpty();
        }
    }
}
