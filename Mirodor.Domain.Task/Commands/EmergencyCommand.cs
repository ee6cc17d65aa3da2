/*
 * Sets an emergency station's mode and status; StationCode and StationModel get not-empty rules,
 * while stationStatus, documented as 0 enable and 1 disable, is a string with no rule.
 */
namespace Mirodor.Domain.Task.Commands
{
    /// <summary>
    /// 设定应急站台指令
    /// </summary>
    public class EmergencyCommand:CommandValidator<EmergencyCommand>, ICommand
    {
        /// <summary>
        /// 应急站台id
        /// </summary>
        public string StationCode { get; set; }

        /// <summary>
        /// 应急站台模式
        /// </summary>
        public string StationModel { get; set; }

        /// <summary>
        /// 应急站台状态(0-启用，1-禁用)
        /// </summary>
        public string stationStatus { get; set; }

        /// <summary>
        /// 
        /// </summary>
        protected override void Validation()
        {
            // The label 应急站台 names the station code in rule messages.
            RuleFor(r => r.StationCode, "应急站台")
                .NotEmpty();
            // Mode is required; status is not checked.
            RuleFor(r => r.StationModel, "模式")
                .NotEmpty();
        }
    }
}
