namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 同步WCS指令状态到任务
    /// </summary>
    public class SyncOutputCommand : CommandValidator<SyncOutputCommand>, ICommand
    {
        /// <summary>
        /// 指令标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// Manage任务
        /// </summary>
        public int Task { get; set; }
        /// <summary>
        /// 状态
        /// </summary>
        public int State { get; set; }
        /// <summary>
        /// 信息
        /// </summary>
        public string Message { get; set; }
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
