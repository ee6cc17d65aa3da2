/*
 * Result shape of the emergency-station list, mapped from T_WH_EMERGENCY rows. StationModel,
 * StationStatus and Inout are strings, so the query filters compare them as text, not as numbers.
 */
using System;

namespace Mirodor.Application.Query.ViewModels
{
    public sealed class EmergencyStation
    {
        public int Id { get; set; }

        public string StationCode { get; set; }

        public string StationName { get; set; }

        /// <summary>
        /// 1 单号任务 / 2 单行多号任务 / 3 多行 / 4 单行
        /// </summary>
        public string StationModel { get; set; }

        /// <summary>
        /// 1 急停 / 0 正常
        /// </summary>
        public string StationStatus { get; set; }

        public string Inout { get; set; }

        public DateTime? UpdateTime { get; set; }
    }
}
