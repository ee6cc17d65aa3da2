namespace Mirodor.Domain.Stock.Commands
{
    /// <summary>
    /// 接口记录：追加一条外部接口调用记录（T_INTERFACE_RECORD）。
    /// The members keep the column names, so the view model maps onto them by name.
    /// </summary>
    public class InterfaceRecordCommand : CommandValidator<InterfaceRecordCommand>, ICommand
    {
        /// <summary>标识，新增时不用</summary>
        public int ID { get; set; }

        /// <summary>方向："1" 本系统调用外部系统，"0" 外部系统调用本系统</summary>
        public string DIRECTION { get; set; }

        /// <summary>接口</summary>
        public string METHOD { get; set; }

        /// <summary>条码</summary>
        public string BARCODE { get; set; }

        /// <summary>开始时间</summary>
        public DateTime START_TIME { get; set; }

        /// <summary>结束时间</summary>
        public DateTime END_TIME { get; set; }

        /// <summary>入参</summary>
        public string PARAM_IN { get; set; }

        /// <summary>出参</summary>
        public string PARAM_OUT { get; set; }

        /// <summary>结果</summary>
        public string RESULT { get; set; }

        /// <summary>创建时间</summary>
        public DateTime CREATE_TIME { get; set; }

        /// <summary>申请编号</summary>
        public string REQUEST_NO { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.METHOD, "接口")
                .NotEmpty();
        }
    }
}
