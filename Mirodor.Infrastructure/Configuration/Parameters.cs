using Mirodor.Infrastructure.Database.Repository.Default.Entities;

namespace Mirodor.Infrastructure.Configuration
{
    /// <summary>
    /// 系统参数与黑名单。The start-up loaders (LoadParamCommand, LoadBlacklistCommand) fill them from
    /// T_SYS_PARAM and T_SYS_BLACKLIST; the rest of the program reads them here. A load replaces the
    /// whole set at once, so readers never see half of one.
    /// </summary>
    public static class Parameters
    {
        /// <summary>
        /// 系统参数：PARAM_CODE → PARAM_VALUE
        /// </summary>
        public static IReadOnlyDictionary<string, string> Values { get; private set; } = new Dictionary<string, string>();

        /// <summary>
        /// 黑名单：BLACKLIST_ADDRESS → 记录
        /// </summary>
        public static IReadOnlyDictionary<string, T_SYS_BLACKLIST> Blacklist { get; private set; } = new Dictionary<string, T_SYS_BLACKLIST>();

        /// <summary>
        /// 载入参数；同一代码出现多次时取最后一条
        /// </summary>
        public static void Load(IEnumerable<T_SYS_PARAM> parameters)
        {
            var values = new Dictionary<string, string>();
            foreach (var parameter in parameters.Where(p => p.PARAM_CODE != null)) values[parameter.PARAM_CODE] = parameter.PARAM_VALUE;
            Values = values;
        }

        /// <summary>
        /// 载入黑名单；同一地址出现多次时取最后一条
        /// </summary>
        public static void Load(IEnumerable<T_SYS_BLACKLIST> blacklist)
        {
            var entries = new Dictionary<string, T_SYS_BLACKLIST>();
            foreach (var entry in blacklist.Where(b => b.BLACKLIST_ADDRESS != null)) entries[entry.BLACKLIST_ADDRESS] = entry;
            Blacklist = entries;
        }
    }
}
