namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 处理WCS申请
    /// </summary>
    public class AcceptInputCommand : CommandValidator<AcceptInputCommand>, ICommand
    {
        /// <summary>
        /// 申请标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 功能，a code of <see cref="Models.WcsFunction"/>
        /// </summary>
        public int Function { get; set; }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string Warehouse { get; set; }
        /// <summary>
        /// 设备
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// 条码
        /// </summary>
        public string Barcode { get; set; }
        /// <summary>
        /// 任务
        /// </summary>
        public int Task { get; set; }
        /// <summary>
        /// 参数
        /// </summary>
        public string Parameters { get; set; }
        /// <summary>
        /// 回复，what the request is answered with (a task id, "1"/"0")
        /// </summary>
        public string Para02 { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // Rejects function 0; an unknown function is refused by the handler.
            RuleFor(r => r.Function, "类型")
                .NotEmpty();
        }

        /// <summary>
        /// 降级。After a refusal: the same request as the function to retry it as. After a success:
        /// a copy that only carries Para02. Null when there is neither.
        /// </summary>
        [Output]
        public AcceptInputCommand Fallback { get; private set; }
    }
}
