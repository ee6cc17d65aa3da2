namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 记录WCS申请的处理结果
    /// </summary>
    public class LogInputCommand : CommandValidator<LogInputCommand>, ICommand
    {
        /// <summary>
        /// 申请标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 回复
        /// </summary>
        public string Para02 { get; set; }
        /// <summary>
        /// 错误信息，null when the request was handled
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
        }
    }
}
