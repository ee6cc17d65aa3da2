namespace Mirodor.Domain.Wcs.Commands
{
    /// <summary>
    /// 同步站台状态
    /// </summary>
    public class SyncStationCommand : CommandValidator<SyncStationCommand>, ICommand
    {
        /// <summary>
        /// 站台标识
        /// </summary>
        public int Id { get; set; }
        /// <summary>
        /// 仓库编码
        /// </summary>
        public string Warehouse { get; set; }
        /// <summary>
        /// 设备
        /// </summary>
        public string Device { get; set; }
        /// <summary>
        /// 满
        /// </summary>
        public bool Isfull { get; set; }
        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            RuleFor(r => r.Id, "标识")
                .NotEmpty();
            RuleFor(r => r.Device, "设备")
                .NotEmpty();
        }
    }
}
